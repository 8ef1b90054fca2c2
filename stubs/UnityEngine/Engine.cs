// Stand-in for Unity's player loop (not a Unity type): object lists, lifecycle messages, frames, destroy, level loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Invocation> invokes = new List<Invocation>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Animation> animations = new List<Animation>();
		internal static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		internal static int suspend;
		internal static int pendingLevel = -1;

		internal class Invocation { public MonoBehaviour owner; public string method; public float at; public int frame; }

		// ---- lifecycle: Awake when first active, OnEnable/OnDisable as a script goes live or not ----
		internal static void Refresh(GameObject go)
		{
			if (suspend > 0 || go == null || go.destroyed) return;
			RefreshTree(go.transform);
		}
		static void RefreshTree(Transform t)
		{
			GameObject g = t.gameObject;
			if (g.destroyed) return;
			foreach (Component c in g.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed)
				{
					if (g.activeInHierarchy && !mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
					bool live = mb.enabled && !mb.destroyed && g.activeInHierarchy;
					if (live && !mb.live) { mb.live = true; Call(mb, "OnEnable", null); }
					else if (!live && mb.live) { mb.live = false; Call(mb, "OnDisable", null); }
					if (!g.activeInHierarchy) StopCoroutines(mb);
				}
			}
			foreach (Transform child in t.children.ToArray()) RefreshTree(child);
		}
		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines) if (co.owner == (object)mb) co.done = true;
		}

		// ---- messages by reflection (private methods too, the most derived first) ----
		static readonly Dictionary<(Type, string), MethodInfo[]> methodCache = new Dictionary<(Type, string), MethodInfo[]>();
		static MethodInfo[] Methods(Type type, string name)
		{
			(Type, string) key = (type, name);
			MethodInfo[] found;
			if (methodCache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
			found = list.ToArray();
			methodCache[key] = found;
			return found;
		}
		internal static MethodInfo FindMethod(Type type, string name, object value)
		{
			MethodInfo[] all = Methods(type, name);
			foreach (MethodInfo m in all)
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 ? value == null : value != null && ps[0].ParameterType.IsInstanceOfType(value)) return m;
			}
			return all.Length > 0 ? all[0] : null;
		}
		internal static object Invoke(object target, MethodInfo m, object value)
		{
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1)
				{
					Type t = ps[0].ParameterType;
					object v = value;
					if (v != null && !t.IsInstanceOfType(v)) v = Convert.ChangeType(v, t);
					if (v == null && t.IsValueType) v = Activator.CreateInstance(t);
					args = new object[] { v };
				}
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}
		// A message returning IEnumerator (e.g. IEnumerator Start) runs as a coroutine, as in Unity.
		internal static bool Call(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, value);
			if (m == null) return false;
			object r = Invoke(mb, m, value);
			if (r is IEnumerator && mb.go.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
			return true;
		}
		// SendMessage: every script on an active object, enabled or not (Unity skips inactive objects).
		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			if (go == null || !go.activeInHierarchy) return false;
			bool got = false;
			foreach (Component c in go.components.ToArray())
				if (c is MonoBehaviour && !c.destroyed) got |= Call((MonoBehaviour)c, name, value);
			return got;
		}
		internal static void SendToAll(string name, object value)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && mb.go.activeInHierarchy) Call(mb, name, value);
		}

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false) ?? a.GetType("UnityEngine." + name, false);
				if (t != null) return t;
			}
			return null;
		}
		internal static bool IsTypeNamed(Type t, string name)
		{
			for (; t != null; t = t.BaseType) if (t.Name == name) return true;
			return false;
		}
		// A name, or a path whose tail is a/b; a leading "/" anchors it at a root.
		internal static bool MatchesPath(GameObject go, string name)
		{
			if (name.IndexOf('/') < 0) return go.name == name;
			string[] parts = name.TrimStart('/').Split('/');
			Transform t = go.transform;
			for (int i = parts.Length - 1; i >= 0; i--)
			{
				if (t == null || t.gameObject.name != parts[i]) return false;
				t = t.parentT;
			}
			return !name.StartsWith("/") || t == null;
		}

		// ---- one frame of Time.deltaTime ----
		internal static void Frame()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start", null); }
			RunCoroutines(true);
			// Unlike Unity, no FixedUpdate message is ever sent to scripts. The fixed phase before
			// Update only resumes coroutines that yielded WaitForFixedUpdate.
			ForLive("Update");
			RunInvokes();
			RunCoroutines(false);
			foreach (Animation a in animations.ToArray()) a.Tick();
			ForLive("LateUpdate");
			while (destroyQueue.Count > 0)
			{
				Object o = destroyQueue[0];
				destroyQueue.RemoveAt(0);
				DestroyNow(o);
			}
			coroutines.RemoveAll(c => c.done);
			Input.EndFrame();
			if (pendingLevel >= 0) { int l = pendingLevel; pendingLevel = -1; LoadLevelNow(l); }
		}
		static void ForLive(string name)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.live && mb.started && !mb.destroyed && Methods(mb.GetType(), name).Length > 0) Call(mb, name, null);
		}
		static void RunCoroutines(bool fixedPhase)
		{
			foreach (Coroutine c in coroutines.ToArray()) if (c.Ready(fixedPhase)) c.Step();
		}
		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (!invokes.Contains(i) || i.frame >= Time.frameCount || i.at > Time.time + 0.0001f) continue;
				invokes.Remove(i);
				if (!i.owner) continue;
				if (!Call(i.owner, i.method, null)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}

		// ---- destroy: OnDisable, OnDestroy, children first ----
		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			// Destroying a Transform here destroys its whole GameObject. Unity instead refuses to
			// destroy a Transform component and logs an error.
			if (comp is Transform) go = comp.gameObject;
			if (go != null)
			{
				foreach (Transform c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.transform.SetParentRaw(null);
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			if (comp != null) { DestroyComponent(comp); comp.go.components.Remove(comp); return; }
			obj.destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.live) { mb.live = false; Call(mb, "OnDisable", null); }
				if (mb.awoken) Call(mb, "OnDestroy", null);
				StopCoroutines(mb);
				invokes.RemoveAll(i => i.owner == (object)mb);
				behaviours.Remove(mb);
			}
			if (c is Animation) animations.Remove((Animation)c);
			c.destroyed = true;
		}

		// ---- levels: destroy what is not kept, build the scene with messages held back, then Awake/OnEnable ----
		internal static void LoadLevelNow(int index)
		{
			KeyValuePair<string, Action> scene;
			if (!scenes.TryGetValue(index, out scene)) { Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings."); return; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parentT == null && !go.keepOnLoad && !go.isAsset) DestroyNow(go);
			destroyQueue.Clear();
			Application.loadedLevelIndex = index;
			Application.loadedLevelNameValue = scene.Key;
			Time.levelLoadTime = Time.time;
			suspend++;
			try { scene.Value(); }
			catch (Exception e) { Debug.LogException(e); }
			finally { suspend--; }
			foreach (GameObject go in objects.ToArray())
				if (!go.destroyed && go.transform.parentT == null) RefreshTree(go.transform);
		}
		internal static int LevelIndex(string name)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, Action>> s in scenes) if (s.Value.Key == name) return s.Key;
			return -1;
		}
	}
}
