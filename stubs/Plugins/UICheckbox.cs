// Stand-in for NGUI 2.x UICheckbox: a tap (OnClick) flips isChecked; a change of state calls onStateChange.
using UnityEngine;

public class UICheckbox : MonoBehaviour {
	public delegate void OnStateChange(bool state);

	public OnStateChange onStateChange;

	[SerializeField] bool mChecked = true;

	public bool isChecked {
		get { return mChecked; }
		set {
			if (mChecked == value) return;
			mChecked = value;
			if (onStateChange != null) onStateChange(mChecked);
		}
	}

	void OnClick() {
		if (enabled) isChecked = !isChecked;
	}
}
