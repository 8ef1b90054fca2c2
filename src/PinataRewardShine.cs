/*
 * Pulses the height of each child ray between 0.5 and 1.0 of its scale, with alternate rays in
 * opposite phase, and wraps the phase angle after each full cycle.
 */
using UnityEngine;

public class PinataRewardShine : MonoBehaviour {
	
	Transform[] rays;
	float angle;
	
	void Awake () {
		rays = new Transform[transform.childCount];

		int i = 0;
		foreach(Transform child in transform) {
			rays[i++] = child;
		}
	}
	
	void Update () {
		bool inverse = true;
		foreach(Transform ray in rays) {
			ray.localScale = new Vector3(1f, 0.75f + 0.25f * Mathf.Sin(angle + (inverse ? 0 : Mathf.PI)), 1f);
			inverse = !inverse;
		}
		
		angle += Time.deltaTime * 5f;
		
		if (angle >= Mathf.PI * 2f) {
			angle -= Mathf.PI * 2f;
		}
	}
	
}
