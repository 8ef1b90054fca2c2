// Stand-in for the animated sprite the pinatas use: a strip of frames, shown one at a time. The
// placeholder art has no strip, so a pinata counts three frames (three taps to burst it) unless set.
using UnityEngine;

public class UIAnimatedSprite : MonoBehaviour {
	public int frames = 3;

	// nothing is drawn, so neither the frame shown nor playing is kept
	public void SetCurFrame(int frame) {
	}

	public void Stop() {
	}
}
