// Stand-in for NGUI 2.x UILabel: a widget holding a line of text. The start's `show` prints the text
// of every enabled, active UILabel, so this is what is "on screen".
using UnityEngine;

public class UILabel : UIWidget {
	[SerializeField] string mText = "";
	public int lineWidth = 0;

	public string text {
		get { return mText; }
		set { if (value != null) mText = value; }   // NGUI ignores null
	}
}
