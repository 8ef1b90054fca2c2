using UnityEngine;

/// <summary>
/// Class to control displaying overlay over the game
/// </summary>
public class OverlayManager : MonoBehaviour {
	public UIPanelManager panelManager;
	public static OverlayManager ins;
	
	public GameObject blackBG;
	
	public delegate void ClickButtonDelegate();
	public static event ClickButtonDelegate OnClickButton;
	
	void Awake() {
		ins = this;
		
		if (blackBG == null) {
			AyLog.LogWarning("OverlayManager's blackBG is null! Assign in inspector");
		}
	}
	
	/// <summary>
	/// Shows the overlay with specified name
	/// </summary>
	/// <returns>The overlay screen.</returns>
	/// <param name="name">Name of the overlay screen</param>
	public Overlay Show(string name) {
		// Adds the tag unless the name already contains it, e.g. "Goal" becomes "[Overlay] Goal".
		if (!name.Contains("[Overlay]")) {
			name = "[Overlay] " + name;
		}
		
		panelManager.BringInImmediate(name);
		return null;
	}
	
	public void Hide() {
		// If an event exists, trigger it here
		if (OnClickButton != null) {
			AyLog.LogWarning("Show Next Goal");
			OnClickButton();
			// The event is cleared after it fires, so each subscriber runs once per Hide.
			OnClickButton = null;
		}
		
		panelManager.DismissImmediate();
		blackBG.active = false;
	}
}
