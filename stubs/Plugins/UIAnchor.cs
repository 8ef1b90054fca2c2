// Stand-in for NGUI 2.x UIAnchor: keeps its object at a point of a widget, the widget's position plus
// relativeOffset times the widget's size (its scale, as NGUI 2 widgets are sized by scale).
using UnityEngine;

public class UIAnchor : MonoBehaviour {
	public UIWidget widgetContainer;
	public Vector2 relativeOffset = Vector2.zero;

	void Update() {
		if (widgetContainer == null) return;
		Transform w = widgetContainer.transform;
		Vector3 size = w.localScale;
		Vector3 pos = w.position;
		transform.position = new Vector3(pos.x + relativeOffset.x * size.x, pos.y + relativeOffset.y * size.y, transform.position.z);
	}
}
