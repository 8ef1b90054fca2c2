/*
 * Letterboxes or pillarboxes a camera once at startup, so its viewport keeps the target
 * resolution's aspect ratio; the main camera is used when none is assigned.
 */
using UnityEngine;


//fairly simple script to scale the camera while maintaining aspect ratio
public class ScaleCamera : MonoBehaviour {

	public Camera CameraTarget;
	public Vector2 TargetResolution;

	private void Awake(){
		if(CameraTarget==null)
			CameraTarget = Camera.main;
		Scale();
	}

	private void Scale(){
		// Ratios are height over width. A 1024x768 target (0.75) on a 1280x1024 screen (0.8) gives
		// 0.9375: a full-width viewport with 3.125% bars top and bottom.
		float targetRatio = TargetResolution.y/TargetResolution.x;
		float aspectRatio = (float)Screen.height/(float)Screen.width;

		float newValue = 1f;
		if(aspectRatio>targetRatio){
			newValue = targetRatio/aspectRatio;
			CameraTarget.rect = new Rect(0f, (1-newValue)/2, 1f, newValue);
		}else {
			newValue = aspectRatio/targetRatio;

			CameraTarget.rect = new Rect((1-newValue)/2, 0, newValue, 1f);
		}
	}
}
