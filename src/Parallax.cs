using UnityEngine;

public class Parallax : MonoBehaviour {
	private float startPos;
	private Transform t;
	public UIScrollList TargetList;
	
	public float maxOffset = -20.0f;

	// Use this for initialization
	void Awake () {
		t = transform;
		// The starting vertical local position is recorded once, in Awake.
		startPos = t.localPosition.y;
	}
	
	public void SetList(UIScrollList list) {
		
	}
	// Update is called once per frame
	void Update () {
		
	}
}
