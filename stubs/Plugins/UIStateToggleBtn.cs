// Stand-in for EZ GUI UIStateToggleBtn: a button with named states; a tap (OnClick) moves it to the
// next state; SetState picks one; SetVisible shows or hides it.
using UnityEngine;

public class UIStateToggleBtn : MonoBehaviour {
	public string[] states = { "On", "Off" };

	[SerializeField] int curStateIndex;

	public string StateName {
		get { return curStateIndex >= 0 && curStateIndex < states.Length ? states[curStateIndex] : string.Empty; }
	}

	public void SetState(int s) {
		curStateIndex = states.Length > 0 ? s % states.Length : 0;
	}

	public void SetVisible(bool v) {
		if (renderer != null) renderer.enabled = v;
	}

	void OnClick() {
		if (enabled) SetState(curStateIndex + 1);
	}
}
