// Stand-in for Unity's Instantiate copy (not a Unity type): clones a hierarchy, copies component fields as Unity
// serializes them and re-points references into the cloned hierarchy to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject root = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<Component> originals = new List<Component>();
			GameObject clone;
			Engine.suspend++;
			try
			{
				clone = CopyTree(root, null, map, originals);
				clone.name = root.name + "(Clone)";
				foreach (Component c in originals) CopyComponent(c, (Component)map[c], map);
			}
			finally { Engine.suspend--; }
			Engine.Refresh(clone);
			return (Object)map[original];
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
			CopyFields(src, dst, map);
			if (dst is Animation) ((Animation)dst).Cloned((Animation)src);
		}

		// The engine's own components copy every field; scripts copy what Unity serializes: public or [SerializeField]
		// fields of serializable types. Other fields keep their initial values, as in Unity.
		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (Copied(f, engine)) f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
			}
		}
		static bool Copied(FieldInfo f, bool all)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) return false;
			return all || ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType));
		}

		static bool Serializable(Type t)
		{
			// Every value type counts as serializable here. So a public struct field that Unity
			// skips for lacking [Serializable] is still copied, and any references inside a struct
			// are not re-pointed to the clones.
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
			return UserClass(t);
		}
		static bool UserClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
		}

		// Objects inside the clone are re-pointed; arrays, lists and [Serializable] classes are copied.
		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || v is string || v.GetType().IsValueType) return v;
			object mapped;
			if (v is Object) return map.TryGetValue(v, out mapped) ? mapped : v;
			Type t = v.GetType();
			if (v is Array)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return v;
				Array n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object o in (IList)v) n.Add(CopyValue(o, map, depth + 1));
				return n;
			}
			if (UserClass(t) && depth < 7)
			{
				object n = RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (Copied(f, true)) f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
