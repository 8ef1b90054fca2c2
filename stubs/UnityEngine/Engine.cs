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
		internal static readonly List<KeyValuePair<float, Object>> delayedDestroys = new List<KeyValuePair<float, Object>>();
		internal static readonly List<Animation> animations = new List<Animation>();
		internal static readonly Dictionary<int, KeyValuePair<string, Action>> scenes = new Dictionary<int, KeyValuePair<string, Action>>();
		internal static int suspend;
		internal static int pendingLevel = -1;

		internal class Invocation { public MonoBehaviour owner; public string method; public float at, rate; public int frame; }

		// ---- lifecycle ----
		internal static void Refresh(GameObject go)
		{
			if (suspend > 0 || go == null || go.destroyed) return;
			RefreshTree(go.transform);
		}
		static void RefreshTree(Transform t)
		{
			if (t == null) return;
			GameObject g = t.gameObject;
			if (g.destroyed) return;
			bool act = g.activeInHierarchy;
			foreach (Component c in g.components.ToArray())
			{
				if (c.destroyed) continue;
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
				{
					if (act && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
					bool live = act && mb.enabled && !mb.destroyed && g.activeInHierarchy;
					if (live && !mb.live) { mb.live = true; Call(mb, "OnEnable"); }
					else if (!live && mb.live) { mb.live = false; Call(mb, "OnDisable"); }
					if (!g.activeInHierarchy) StopCoroutines(mb);
				}
				else if (c is Animation) ((Animation)c).AutoPlay(act);
			}
			foreach (Transform child in t.children.ToArray()) RefreshTree(child);
		}
		static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines) if (co.owner == (object)mb) co.done = true;
		}

		// ---- reflection messages ----
		static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo[]> methodCache = new Dictionary<KeyValuePair<Type, string>, MethodInfo[]>();
		static MethodInfo[] Methods(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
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
			MethodInfo zero = null;
			foreach (MethodInfo m in Methods(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0) { if (zero == null) zero = m; if (value == null) return m; continue; }
				if (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)) return m;
			}
			if (zero != null) return zero;
			foreach (MethodInfo m in Methods(type, name)) return m;
			return null;
		}
		internal static object Invoke(object target, MethodInfo m, object value)
		{
			try
			{
				ParameterInfo[] ps = m.GetParameters();
				object[] args = null;
				if (ps.Length == 1)
				{
					object v = value;
					if (v != null && !ps[0].ParameterType.IsInstanceOfType(v)) v = Convert.ChangeType(v, ps[0].ParameterType);
					if (v == null && ps[0].ParameterType.IsValueType) v = Activator.CreateInstance(ps[0].ParameterType);
					args = new object[] { v };
				}
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (Exception e) { Debug.LogException(e); }
			return null;
		}
		internal static bool Call(MonoBehaviour mb, string name) { return Call(mb, name, null); }
		internal static bool Call(MonoBehaviour mb, string name, object value)
		{
			MethodInfo m = FindMethod(mb.GetType(), name, value);
			if (m == null) return false;
			object r = Invoke(mb, m, value);
			if (name == "Start" && r is IEnumerator) mb.StartCoroutine((IEnumerator)r);
			return true;
		}
		internal static bool SendMessageTo(GameObject go, string name, object value)
		{
			if (go == null || go.destroyed || !go.activeInHierarchy) return false;
			bool got = false;
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed) continue;
				MethodInfo m = FindMethod(mb.GetType(), name, value);
				if (m == null) continue;
				got = true;
				object r = Invoke(mb, m, value);
				if (r is IEnumerator && go.activeInHierarchy) mb.StartCoroutine((IEnumerator)r);
			}
			return got;
		}
		static void Broadcast(string name, object value, bool liveOnly)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (!mb.destroyed && (liveOnly ? mb.live : mb.go.activeInHierarchy)) Call(mb, name, value);
		}
		internal static void SendToAll(string name, object value) { Broadcast(name, value, false); }

		// ---- types by name ----
		internal static bool IsTypeNamed(Type t, string name)
		{
			for (; t != null; t = t.BaseType) if (t.Name == name || t.FullName == name) return true;
			return false;
		}
		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null) return t;
				t = a.GetType("UnityEngine." + name, false);
				if (t != null) return t;
			}
			return null;
		}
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

		// ---- frames ----
		internal static void Frame()
		{
			Time.Advance();
			Input.BeginFrame();
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.live && !mb.started && !mb.destroyed) { mb.started = true; Call(mb, "Start"); }
			ForLive("FixedUpdate");
			RunCoroutines(true);
			ForLive("Update");
			RunInvokes();
			RunCoroutines(false);
			foreach (Animation a in animations.ToArray()) a.Tick();
			ForLive("LateUpdate");
			for (int i = 0; i < delayedDestroys.Count; i++)
				if (delayedDestroys[i].Key <= Time.time + 0.0001f) { destroyQueue.Add(delayedDestroys[i].Value); delayedDestroys.RemoveAt(i--); }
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
			{
				if (!mb.live || !mb.started || mb.destroyed) continue;
				if (Methods(mb.GetType(), name).Length == 0) continue;
				Call(mb, name);
			}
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
				if (!i.owner) { invokes.Remove(i); continue; }
				if (i.rate >= 0f) i.at += Math.Max(i.rate, Time.deltaTime); else invokes.Remove(i);
				MethodInfo m = FindMethod(i.owner.GetType(), i.method, null);
				if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
				else Invoke(i.owner, m, null);
			}
		}

		// ---- destroy ----
		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform c in go.transform.children.ToArray()) DestroyNow(c.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyComponent(c);
				go.transform.SetParentRaw(null);
				go.destroyed = true;
				objects.Remove(go);
				return;
			}
			Component comp = obj as Component;
			if (comp is Transform) { DestroyNow(comp.gameObject); return; }
			if (comp != null) { DestroyComponent(comp); if (comp.go != null) comp.go.components.Remove(comp); return; }
			obj.destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				if (mb.live) { mb.live = false; Call(mb, "OnDisable"); }
				if (mb.awoken) Call(mb, "OnDestroy");
				StopCoroutines(mb);
				invokes.RemoveAll(i => i.owner == (object)mb);
				behaviours.Remove(mb);
			}
			if (c is Animation) animations.Remove((Animation)c);
			c.destroyed = true;
		}

		// ---- levels ----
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
			Broadcast("OnLevelWasLoaded", index, false);
		}
		internal static int LevelIndex(string name)
		{
			foreach (KeyValuePair<int, KeyValuePair<string, Action>> s in scenes) if (s.Value.Key == name) return s.Key;
			return -1;
		}
	}
}
