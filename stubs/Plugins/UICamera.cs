// Stand-in for NGUI 2.x UICamera: the camera's event system. Taps come from the start's commands,
// and physics hits nothing, so the last hit stays empty.
using UnityEngine;

public class UICamera : MonoBehaviour {
	public static RaycastHit lastHit;
}
