/*
 * Binds the options screen's music and sound checkboxes to PlayerPrefs and Audio, and runs the
 * account-reset prompt. The background and dialog start hidden in Start and again in OnEnable.
 * They are shown by the reset button and hidden again by cancel.
 */
using UnityEngine;

/// <summary>
/// Class to control the interaction with the options.
/// </summary>
public class OptionsMenu : BaseMenu {
	public UICheckbox musicToggle;
	public UICheckbox sfxToggle;
	
	public GameObject ResetBackground;

	public Animation resetDialog;
	
	public UIButton reset;
	public UIButton confirmReset;
	public UIButton cancelReset;

	public override void Start () {
		base.Start();
		
		ResetBackground.SetActiveRecursively(false);
		
		// A missing key reads as 1, so music and sound start on for a new install. The stored
		// values are then pushed to Audio once, before the change handlers exist.
		musicToggle.isChecked = (PlayerPrefs.GetInt("PlayMusic", 1) == 1);
		sfxToggle.isChecked = (PlayerPrefs.GetInt("PlaySound", 1) == 1);
		
		Audio.ToggleMusic(musicToggle.isChecked);
		Audio.ToggleSound(sfxToggle.isChecked);
		
		// Plain assignment replaces any earlier handler, so a second Start would not double-toggle
		// audio.
		musicToggle.onStateChange = delegate(bool state) {
			Audio.ToggleMusic(state);
		};
		sfxToggle.onStateChange = delegate(bool state) {
			Audio.ToggleSound(state);
		};
		
		UIEventListener.Get(reset.gameObject).onClick += delegate(GameObject go) {
			ResetBackground.SetActiveRecursively(true);
			
			// The message box gets ResetAccount as its callback. The confirmReset button below
			// calls the same method directly, so either path resets.
			MenuManager.Ins.ShowMessage("Reset Account", "Do you want to reset your account?", LantabexDebugTool.ResetAccount, true);
		};
		
		UIEventListener.Get(confirmReset.gameObject).onClick += delegate(GameObject go) {
			LantabexDebugTool.ResetAccount();
		};
		
		UIEventListener.Get(cancelReset.gameObject).onClick += delegate(GameObject go) {
			ResetBackground.SetActiveRecursively(false);
			resetDialog.transform.position = BelvaviaUtil.NIRVANA;
		};
	}

	/// <summary>
	/// Runs each time the menu is enabled. It parks the reset dialog at BelvaviaUtil.NIRVANA so
	/// reopening options never shows a half-finished reset prompt.
	/// </summary>
	void OnEnable() {
		ResetBackground.SetActiveRecursively(false);
		resetDialog.transform.position = BelvaviaUtil.NIRVANA;
	}
}
