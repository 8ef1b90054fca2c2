// Stand-in for Unity 4's built-in components (colliders, renderer, rigidbody, particles, camera, text, audio) and
// physics: nothing is drawn, simulated or heard; a played clip is logged and a raycast hits nothing.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled = true;
	}
	public class BoxCollider : Collider { }

	public class Renderer : Component
	{
		public bool enabled = true;
		Material mat;
		bool ownMaterial;
		// As in Unity, reading `material` gives this renderer its own copy of a shared material.
		public Material material
		{
			get { if (!ownMaterial && mat != null) { mat = new Material(mat); ownMaterial = true; } return mat; }
			set { mat = value; ownMaterial = true; }
		}
	}
	public class MeshRenderer : Renderer { }

	public class Rigidbody : Component
	{
		public Vector3 velocity, angularVelocity;
		public float mass = 1f, drag;
		public RigidbodyConstraints constraints;
		public void AddForce(Vector3 force, ForceMode mode) { }
		public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
	}

	public class ParticleSystem : Component
	{
		public void Play() { }
		public void Clear() { }
		public void Emit(int count) { }
	}

	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0, 0, 1, 1);
		// The first active camera tagged "MainCamera" (else the first active camera).
		public static Camera main
		{
			get
			{
				Camera first = null;
				foreach (GameObject go in Engine.objects)
				{
					Camera c = go.activeInHierarchy ? go.GetComponent<Camera>() : null;
					if (c == null || !c.enabled) continue;
					if (go.tag == "MainCamera") return c;
					if (first == null) first = c;
				}
				// Unity gives null when no enabled camera is tagged MainCamera. Here the first
				// active, enabled camera found is returned instead.
				return first;
			}
		}
		/// <summary>
		/// Unity casts the ray through the camera's view. This instead adds the screen position to
		/// the camera's world position and always points along world forward.
		/// </summary>
		public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position + position, Vector3.forward); }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public float characterSize = 1f;
	}

	public class GUIText : Behaviour
	{
		public string text = "";
	}

	public class AudioSource : Behaviour
	{
		public bool mute;
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { Debug.Log("AUDIO: " + (!clip ? "null" : clip.name.Length > 0 ? clip.name : "AudioClip")); }
	}

	public struct RaycastHit
	{
		public Vector3 point;
		public Collider collider;
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask) { hitInfo = new RaycastHit(); return false; }
		public static RaycastHit[] RaycastAll(Ray ray) { return new RaycastHit[0]; }
	}

	public static class LayerMask
	{
		public static int NameToLayer(string layerName) { return layerName == "Default" ? 0 : -1; }
	}

	public static class Gizmos
	{
		public static Color color;
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}

	public static class GUI
	{
		public static void DrawTexture(Rect position, Texture image) { }
	}
}
