// Stand-in for NGUI 2.x UIDragPanelContents: lets a drag on this object move its panel's contents.
// There is no dragging without a touch screen, so it only exists to be found, added, removed and enabled.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour {
}
