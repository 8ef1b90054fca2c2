// Stand-in for NGUI 2.x UISprite: a widget showing a named sprite of an atlas (the name is kept).
using UnityEngine;

public class UISprite : UIWidget {
	public string spriteName = "";
}
