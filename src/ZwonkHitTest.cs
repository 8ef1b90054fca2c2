using UnityEngine;

/// <summary>
/// Hands an object of this panel that a touch lands on to onHitDelegate.
/// </summary>
public class ZwonkHitTest : MonoBehaviour {
	
	public delegate void OnHitDelegate(Transform hit);
	public OnHitDelegate onHitDelegate;
	
	void Update() {
		if (onHitDelegate == null || Input.touchCount == 0 || Input.touches[0].phase != TouchPhase.Began) return;
		
		Ray ray = Camera.main.ScreenPointToRay(Input.touches[0].position);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 1000f) && hit.transform.IsChildOf(transform)) {
			onHitDelegate(hit.transform);
		}
	}
}
