// Stand-in for the rope script the pinata hangs from (a chain of physics joints between this object
// and target). Physics is not rebuilt: BuildRope makes the chain's joint objects (one per 1/resolution
// of distance, as the original counts them) and DestroyRope removes them; the settings are kept.
using System.Collections.Generic;
using UnityEngine;

public class RopeScript : MonoBehaviour {
	public Transform target;
	public float resolution = 0.5f;
	public float ropeDrag = 0.1f;
	public float ropeMass = 0.1f;
	public float ropeColRadius = 0.5f;
	public float swing1Limit = 0f;

	List<GameObject> joints = new List<GameObject>();

	public void BuildRope() {
		DestroyRope();
		if (target == null) return;
		int segments = (int)(Vector3.Distance(transform.position, target.position) * resolution);
		for (int i = 0; i < segments; i++) {
			GameObject joint = new GameObject("Joint_" + i);
			joint.transform.parent = transform;
			joint.transform.position = Vector3.Lerp(transform.position, target.position, (i + 1f) / (segments + 1f));
			joints.Add(joint);
		}
	}

	public void DestroyRope() {
		foreach (GameObject joint in joints)
			if (joint != null) Destroy(joint);
		joints.Clear();
	}
}
