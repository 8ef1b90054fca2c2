using UnityEngine;

public class PinataRewardShine : MonoBehaviour {
	
	Transform[] rays;
	float f;
	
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
			ray.localScale = new Vector3(1f, 0.75f + 0.25f * Mathf.Sin(f + (inverse ? 0 : Mathf.PI)), 1f);
			inverse = !inverse;
		}
		
		f += Time.deltaTime * 5f;
		
		if (f >= Mathf.PI * 2f) {
			f -= Mathf.PI * 2f;
		}
	}
	
}
