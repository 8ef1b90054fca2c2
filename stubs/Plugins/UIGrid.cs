// Stand-in for NGUI 2.x UIGrid: Reposition lays the active children out in a row (Horizontal) or a
// column (Vertical), one cell apart; it also does so at Start, as NGUI does.
using UnityEngine;

public class UIGrid : MonoBehaviour {
	public enum Arrangement {
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	void Start() {
		Reposition();
	}

	public void Reposition() {
		int i = 0;
		foreach (Transform t in transform) {
			if (!t.gameObject.active) continue;
			t.localPosition = CellPosition(i++, t.localPosition.z);
		}
	}

	// Local position of the i-th cell (used by UIScrollList for its items too).
	public Vector3 CellPosition(int i, float z) {
		return arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * i, 0f, z) : new Vector3(0f, -cellHeight * i, z);
	}
}
