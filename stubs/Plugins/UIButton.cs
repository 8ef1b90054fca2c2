// Stand-in for NGUI 2.x UIButton: isEnabled is the state of the button's collider, so a disabled
// button takes no tap (the start's `click` only finds objects whose collider is enabled).
using UnityEngine;

public class UIButton : MonoBehaviour {
	public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

	public bool isEnabled {
		get {
			Collider col = collider;
			return col != null && col.enabled;
		}
		set {
			Collider col = collider;
			if (col == null) return;
			col.enabled = value;
		}
	}
}
