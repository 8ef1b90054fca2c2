// Stand-in for NGUI 2.x UIPanel: the component that groups widgets for drawing. The start's `show`
// lists every active object holding a UIPanel (or a UITransitionPanel, which derives from it).
using UnityEngine;

public class UIPanel : MonoBehaviour {
}
