/*
 * Shows a header's text by writing it into the assigned UILabel.
 */
using UnityEngine;

public class HeaderItem : MonoBehaviour {
	public UILabel Label;
	
	public void SetText(string text){
		Label.text = text;
	}
}
