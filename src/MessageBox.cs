/*
 * Fills in and lays out the reusable message box shown by MenuManager: the text, an optional close
 * button, and up to two buttons placed according to which labels are non-empty. Each click first
 * closes the box through MenuManager.CloseMessage and then runs that button's callback.
 */
using UnityEngine;

public class MessageBox : MonoBehaviour {
	public LabelStroke MessageText;
	public Transform CloseButton;
	public Transform Button1;
	public Transform Button2;
	public LabelStroke Button1Text;
	public LabelStroke Button2Text;

	public void SetMessage( string msg, bool hasCancelButton = true, MenuManager.MessageCallback closeCallback = null, string leftButtonText = "Okay", 
							MenuManager.MessageCallback leftButtonCallback = null, string rightButtonText = "", MenuManager.MessageCallback rightButtonCallback = null, 
							string leftButtonStyle = "", string rightButtonStyle = "" ){
		MessageText.text = BelvaviaUtil.FormatMessage(msg, 25);
		// Turning off both renderer and collider means a hidden close button cannot be clicked;
		// the other two buttons only have their renderer switched and are moved aside instead.
		CloseButton.renderer.enabled = hasCancelButton;
		CloseButton.collider.enabled = hasCancelButton;
		
		Button1.renderer.enabled = !string.IsNullOrEmpty(leftButtonText);
		Button2.renderer.enabled = !string.IsNullOrEmpty(rightButtonText);

		// With both buttons shown, the left one sits at x -12 and the right at 12; the left one
		// alone sits at 0; a hidden button is parked at x 999.
		Button1.transform.localPosition = new Vector3( Button2.renderer.enabled ? Button1.renderer.enabled ? -12 : 999 : Button1.renderer.enabled ? 0f : 999, Button1.transform.localPosition.y, Button1.transform.localPosition.z );
		Button2.transform.localPosition = new Vector3( Button2.renderer.enabled ? 12 : 999, Button2.transform.localPosition.y, Button2.transform.localPosition.z );
		Button1Text.text = leftButtonText;
		Button2Text.text = rightButtonText;

		// Handlers are assigned rather than added, so each call replaces the previous message's
		// callbacks on the reused buttons.
		UIEventListener.Get( CloseButton.gameObject ).onClick = delegate { Cancel(); if ( closeCallback != null ) closeCallback(); };
		UIEventListener.Get( Button1.gameObject ).onClick = delegate { Cancel(); if ( leftButtonCallback != null ) leftButtonCallback(); };
		UIEventListener.Get( Button2.gameObject ).onClick = delegate { Cancel(); if ( rightButtonCallback != null ) rightButtonCallback(); };
	}

	public void Cancel() {
		cancelCB();
	}

	private void cancelCB() {
		MenuManager.Ins.CloseMessage();
	}
}
