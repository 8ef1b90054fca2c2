// Stand-in for Unity 4's GameObject: components, active state, find by name, messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Registers itself and each attached MonoBehaviour with Engine, and reports activation changes
	/// and added components through Engine.Refresh.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool keepOnLoad;
		internal bool isAsset;
		Transform trans;

		/// <summary>
		/// Any string is accepted, whereas Unity rejects a tag missing from its tag list.
		/// </summary>
		public string tag = "Untagged";
		/// <summary>
		/// A plain field with no range check, whereas Unity allows only layers 0 to 31.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			trans = new Transform();
			Attach(trans);
			Engine.objects.Add(this);
		}
		/// <summary>
		/// Leaves transform null until a Transform is attached, so activeInHierarchy throws
		/// meanwhile.
		/// </summary>
		internal GameObject(string name, bool bare)
		{
			this.name = name;
			Engine.objects.Add(this);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			if (c is Transform) trans = (Transform)c;
			components.Add(c);
			if (c is MonoBehaviour) Engine.behaviours.Add((MonoBehaviour)c);
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return trans; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get
			{
				if (!activeSelfFlag || destroyed) return false;
				Transform p = trans.parentT;
				return p == null ? !isAsset : p.gameObject.activeInHierarchy;
			}
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			Engine.Refresh(this);
		}
		public void SetActiveRecursively(bool state)
		{
			SetFlagRecursively(trans, state);
			Engine.Refresh(this);
		}
		static void SetFlagRecursively(Transform t, bool state)
		{
			t.gameObject.activeSelfFlag = state;
			foreach (Transform c in t.children) SetFlagRecursively(c, state);
		}

		public Component AddComponent(Type type)
		{
			// As in Unity: the base MonoBehaviour (or any abstract type) can't be added.
			if (type.IsAbstract || type == typeof(MonoBehaviour)) { Debug.LogError("AddComponent with " + type.Name + " is not allowed. Create a class that derives from MonoBehaviour and add it instead."); return null; }
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			Engine.Refresh(this);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() where T : Component { return GetComponent(typeof(T)) as T; }
		// Only active objects, as in Unity 4.
		public T GetComponentInChildren<T>() where T : Component
		{
			T c = activeInHierarchy ? GetComponent<T>() : null;
			foreach (Transform t in trans.children) if (c == null) c = t.gameObject.GetComponentInChildren<T>();
			return c;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Engine.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// Also a path "a/b" (a leading "/" anchors it at a root), as in Unity.
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.objects)
				if (go.activeInHierarchy && Engine.MatchesPath(go, name)) return go;
			return null;
		}
	}
}
