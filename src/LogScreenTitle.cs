/*
 * Header bar with a background, a title label, and left and right buttons whose icons are set
 * elsewhere. SetTitle changes the title text.
 */
using UnityEngine;

public class LogScreenTitle: MonoBehaviour{
	public UISprite BG;
	public UIButton TopLeftButton;
	public UISprite TopLeftButtonIcon;
	public UIButton TopRightButton;
	public UISprite TopRightButtonIcon;
	public UILabel Title;
	
	public void SetTitle(string title){
		Title.text = title;	
	}
}
