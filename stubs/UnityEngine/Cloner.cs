// Stand-in for Unity's Instantiate copy (not a Unity type): clones a hierarchy, copies component fields, re-points inner references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject root = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (root == null)
			{
				Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, map, true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject clone;
			Engine.suspend++;
			try
			{
				List<Component> originals = new List<Component>();
				clone = CopyTree(root, null, map, originals);
				clone.name = root.name + "(Clone)";
				foreach (Component c in originals) CopyComponent(c, (Component)map[c], map);
				if (position.HasValue) clone.transform.localPosition = position.Value;
				if (rotation.HasValue) clone.transform.localRotation = rotation.Value;
			}
			finally { Engine.suspend--; }
			Engine.Refresh(clone);
			return original is GameObject ? clone : (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> originals)
		{
			GameObject dst = new GameObject(src.name, true);
			map[src] = dst;
			dst.tag = src.tag;
			dst.layer = src.layer;
			dst.activeSelfFlag = src.activeSelfFlag;
			foreach (Component c in src.components)
			{
				if (c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				dst.Attach(n);
				map[c] = n;
				originals.Add(c);
			}
			dst.transform.SetParentRaw(parent);
			foreach (Transform child in src.transform.children) CopyTree(child.gameObject, dst.transform, map, originals);
			return dst;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Transform)
			{
				Transform s = (Transform)src, d = (Transform)dst;
				d.localPosition = s.localPosition; d.localScale = s.localScale; d.localRotation = s.localRotation;
				return;
			}
			if (src is Behaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
			CopyFields(src, dst, map, false);
			if (dst is Animation) ((Animation)dst).Cloned((Animation)src);
		}

		// The engine's own components copy every field (their hidden state is Unity's serialized state);
		// scripts copy what Unity serializes: public or [SerializeField] fields of serializable types.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all)
		{
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool stand = all || IsStandIn(t.Assembly);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					if (!stand && ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || !Serializable(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
		}

		static bool IsStandIn(Assembly a) { return a == typeof(Object).Assembly; }

		static bool Serializable(Type t)
		{
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return UserClass(t);
		}
		static bool UserClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			if (v is Array)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return v;
				Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) n.Add(CopyValue(o, map, depth + 1));
				return n;
			}
			if (UserClass(t) && depth < 7)
			{
				object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
						f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
