/*
 * Shows a dialog when the player lacks beanz, with a close button and a route into the pinata
 * minigame. The pinata route blocks input and closes the craft menu, the pet system and this
 * dialog. It waits for the craft menu's transition to finish before launching the game.
 */
using UnityEngine;

public class OutOfBeanzDialog : MonoBehaviour {
	public static OutOfBeanzDialog ins;
	
	public UITransitionPanel panel;
	
	public UIButton close;
	public UIButton pinata;
	
	public AudioClip Clip;
	
	void Awake() {
		// Static handle so other menus can call BringIn without a reference.
		ins = this;
	}
	
	void Start () {
		UIEventListener.Get(close.gameObject).onClick += delegate(GameObject go) {
			Dismiss();
		};
		
		UIEventListener.Get(pinata.gameObject).onClick += delegate(GameObject go) {
			UIManager.instance.blockInput = true;
			CraftMenu.ins.onTransitionComplete += TriggerPinataGame;
			CraftMenu.ins.Dismiss(false);
			PetSystem.ins.Close();
			Dismiss();
		};
	}
	
	private void TriggerPinataGame(UIPanelManager.SHOW_MODE TransitionType) {
		MinigameManager.ins.LaunchGame("pinata", null);
		UIManager.instance.blockInput = false;
		// Unsubscribing here makes the launch fire once per pinata click, not on every later craft
		// menu transition.
		CraftMenu.ins.onTransitionComplete -= TriggerPinataGame;
	}
	
	public void BringIn() {
		Audio.PlayAudio(Clip);
		panel.BringIn();
	}
	
	public void Dismiss() {
		panel.Dismiss();
	}
}
