// Stand-in for Unity 4's assets: Material, Shader, Texture(2D), TextAsset, AudioClip, Font, Resources, AssetBundle (placeholder text format).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
		public Material(string contents) { }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset, mainTextureScale = Vector2.one;
		public int renderQueue;
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public Color GetColor(string propertyName) { object v; return props.TryGetValue(propertyName, out v) && v is Color ? (Color)v : Color.white; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { object v; return props.TryGetValue(propertyName, out v) ? v as Texture : null; }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public float GetFloat(string propertyName) { object v; return props.TryGetValue(propertyName, out v) && v is float ? (float)v : 0f; }
		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }
		public void CopyPropertiesFromMaterial(Material mat) { foreach (KeyValuePair<string, object> p in mat.props) props[p.Key] = p.Value; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s)) { s = new Shader(); s.name = name; shaders[name] = s; }
			return s;
		}
	}

	public class Texture : Object
	{
		internal int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
		public TextureWrapMode wrapMode;
		public int anisoLevel = 1;
	}

	public sealed class Texture2D : Texture
	{
		byte[] data;
		public TextureFormat format = TextureFormat.RGBA32;
		public Texture2D(int width, int height) { w = width; h = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { w = width; h = height; this.format = format; }
		public bool LoadImage(byte[] bytes)
		{
			data = bytes;
			// PNG header: width and height are big-endian ints at bytes 16 and 20.
			if (bytes != null && bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
			{
				w = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
				h = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
			}
			return bytes != null && bytes.Length > 0;
		}
		public byte[] EncodeToPNG() { return data ?? BlankPng; }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public bool Resize(int width, int height) { w = width; h = height; return true; }
		public void SetPixel(int x, int y, Color color) { }
		public Color GetPixel(int x, int y) { return Color.clear; }
		public Color[] GetPixels() { return new Color[w * h]; }
		public void SetPixels(Color[] colors) { }
		public void ReadPixels(Rect source, int destX, int destY) { }
		internal static readonly byte[] BlankPng = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");
	}

	public class TextAsset : Object
	{
		internal byte[] content = new byte[0];
		public TextAsset() { }
		public TextAsset(string text) { content = Encoding.UTF8.GetBytes(text); }
		public string text { get { return Encoding.UTF8.GetString(content); } }
		public byte[] bytes { get { return content; } }
		public override string ToString() { return text; }
	}

	public sealed class AudioClip : Object
	{
		public float length = 1f;
		public bool isReadyToPlay { get { return true; } }
		internal static void Played(AudioClip clip) { Debug.Log("AUDIO: " + (!clip ? "null" : clip.name.Length > 0 ? clip.name : "AudioClip")); }
	}

	public sealed class Font : Object
	{
		public Material material;
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static Object Load(string path, Type systemTypeInstance) { return null; }
		public static T Load<T>(string path) where T : Object { return null; }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static void UnloadAsset(Object assetToUnload) { }
	}

	// Placeholder bundle format (the art is blank): a text file, one asset a line "name: Type[, Type...]", the first line the main asset.
	// Load gives a blank prefab GameObject with those components (types found by name), or a blank Texture2D/TextAsset/AudioClip/Material.
	public sealed class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, string[]>> entries = new List<KeyValuePair<string, string[]>>();
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static AssetBundle Parse(byte[] data, string name)
		{
			if (data == null) return null;
			AssetBundle b = new AssetBundle();
			b.name = name;
			foreach (string raw in Encoding.UTF8.GetString(data).Split('\n'))
			{
				string line = raw.Trim();
				int colon = line.IndexOf(':');
				if (line.Length == 0 || line.StartsWith("#") || colon <= 0) continue;
				string[] types = line.Substring(colon + 1).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < types.Length; i++) types[i] = types[i].Trim();
				b.entries.Add(new KeyValuePair<string, string[]>(line.Substring(0, colon).Trim(), types));
			}
			return b.entries.Count > 0 ? b : null;
		}

		public static AssetBundle CreateFromFile(string path) { return File.Exists(path) ? Parse(File.ReadAllBytes(path), Path.GetFileNameWithoutExtension(path)) : null; }
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) { return new AssetBundleCreateRequest { assetBundle = Parse(binary, "") }; }

		public Object mainAsset { get { return entries.Count == 0 ? null : Load(entries[0].Key); } }
		public bool Contains(string name) { return entries.Exists(e => e.Key == name); }
		public Object Load(string name) { return Load(name, typeof(Object)); }
		public Object Load(string name, Type type)
		{
			if (destroyed) return null;
			foreach (KeyValuePair<string, string[]> e in entries)
			{
				if (e.Key != name) continue;
				string key = name + "|" + type.Name;
				Object o;
				if (!loaded.TryGetValue(key, out o)) { o = Make(name, e.Value, type); loaded[key] = o; }
				return o;
			}
			return null;
		}
		public AssetBundleRequest LoadAsync(string name, Type type) { return new AssetBundleRequest { asset = Load(name, type) }; }
		public Object[] LoadAll() { return LoadAll(typeof(Object)); }
		public Object[] LoadAll(Type type)
		{
			List<Object> all = new List<Object>();
			foreach (KeyValuePair<string, string[]> e in entries) { Object o = Load(e.Key, type); if (o != null) all.Add(o); }
			return all.ToArray();
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) DestroyImmediate(o);
			loaded.Clear();
			entries.Clear();
		}

		static Object Make(string name, string[] types, Type wanted)
		{
			foreach (Type plain in new Type[] { typeof(Texture2D), typeof(TextAsset), typeof(AudioClip), typeof(Material) })
			{
				if (Array.IndexOf(types, plain.Name) < 0 || (wanted != typeof(Object) && !wanted.IsAssignableFrom(plain))) continue;
				Object o = plain == typeof(Texture2D) ? new Texture2D(128, 128) : plain == typeof(Material) ? new Material((Shader)null) : (Object)Activator.CreateInstance(plain, true);
				o.name = name;
				return o;
			}
			if (wanted != typeof(Object) && wanted != typeof(GameObject) && !typeof(Component).IsAssignableFrom(wanted)) return null;
			GameObject go = Host.MakePrefab(new GameObject(name), types);
			if (typeof(Component).IsAssignableFrom(wanted)) return go.GetComponent(wanted);
			return go;
		}
	}

	public class AssetBundleRequest : AsyncOperation { public Object asset; }
	public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle; }
}
