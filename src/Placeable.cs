/*
 * Lets the user drag this object sideways with one finger. A touch that begins over its collider
 * starts the drag, moves shift the object along x, and lifting or cancelling the touch ends it. A
 * GUIText created in Start shows the position and touch delta during the drag.
 */
using UnityEngine;

public class Placeable : MonoBehaviour {
	
    bool dragging = false;
    GUIText gui;
	
	void Start() {
        GameObject g = new GameObject("[placertext]");
        gui = g.AddComponent<GUIText>();
        g.transform.position = new Vector3(0.01f, 0.75f);
    }
	
	void Update() {
		if (Input.touchCount > 0) {
            // Only the first touch is read.
            switch (Input.touches[0].phase) {
                case TouchPhase.Began:
                    OnTouchStart(Input.touches[0]);
                    break;
                case TouchPhase.Moved:
                    if (dragging) {
                        OnTouchMove(Input.touches[0]);
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    OnTouchEnd(Input.touches[0]);
                    break;
            }
        }
	}
	
	void OnTouchStart(Touch t) {
	
        Ray r = Camera.main.ScreenPointToRay(t.position);

        RaycastHit[] hitTest = Physics.RaycastAll(r);
        foreach(RaycastHit rh in hitTest) {
            if (rh.collider == this.collider) {
                dragging = true;
                gui.enabled = true;
                break;
            }
        }
    }

    void OnTouchMove(Touch t) {
        // 2 * orthographicSize / Screen.height is world units per pixel for an orthographic main
        // camera, so the object tracks the finger along x only.
        transform.position += new Vector3(t.deltaPosition.x * 2f, 0)* (Camera.main.orthographicSize / Screen.height);
        gui.text = "obj pos = " + transform.position.ToString() + "\n" + t.deltaPosition.ToString();
    }

    void OnTouchEnd(Touch t) {
        dragging = false;
        gui.enabled = false;
    }
}
