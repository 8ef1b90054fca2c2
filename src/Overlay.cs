using UnityEngine;

/// <summary>
/// Class to display an overlay over the game.
/// </summary>
public class Overlay : MonoBehaviour {
	public UIButton leftBtn;
	public UIButton rightBtn;
	public UILabel text;
	
	public GameObject spinner;

	/// <summary>
	/// Changes the text on the overlay screen.
	/// </summary>
	/// <param name="text">Text.</param>
	public void SetText(string text) {
		this.text.text = text;
	}
	
	public void ShowSpinner() {
		// active toggles this object only, not its children.
		spinner.active = true;
	}
	
	public void HideSpinner() {
		spinner.active = false;
	}
}
