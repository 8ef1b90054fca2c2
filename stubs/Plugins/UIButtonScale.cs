// Stand-in for NGUI 2.x UIButtonScale: scales a button while it is pressed or hovered. Nothing is
// drawn here, so it only exists to be found, added, removed and enabled by the scripts.
using UnityEngine;

public class UIButtonScale : MonoBehaviour {
}
