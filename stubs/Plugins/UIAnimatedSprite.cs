// Stand-in for the animated sprite the pinatas use: a strip of frames, shown one at a time. The
// placeholder art has no strip, so a pinata counts three frames (three taps to burst it) unless set.
using UnityEngine;

public class UIAnimatedSprite : MonoBehaviour {
	public int frames = 3;

	int curFrame;
	bool playing;

	public void SetCurFrame(int frame) {
		curFrame = Mathf.Clamp(frame, 0, frames > 0 ? frames - 1 : 0);
	}

	public void Stop() {
		playing = false;
	}
}
