// Stand-in for Unity 4's assets: Material, Shader, Texture(2D), TextAsset, AudioClip, Resources, and AssetBundle in a
// placeholder text format (the art is blank): one asset a line "name: Type[, Type...]", the first line the main asset.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) { shader = source.shader; name = source.name; props = new Dictionary<string, object>(source.props); }
		public Texture mainTexture { get { object v; return props.TryGetValue("_MainTex", out v) ? v as Texture : null; } set { SetTexture("_MainTex", value); } }
		public void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
	}

	public sealed class Shader : Object
	{
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public sealed class Texture2D : Texture
	{
		byte[] data;
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		// PNG: the size is read from the header; nothing is decoded.
		public bool LoadImage(byte[] bytes)
		{
			data = bytes;
			if (bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
			{
				width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
				height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
			}
			return bytes.Length > 0;
		}
		// The loaded image, else a blank 1x1 PNG.
		public byte[] EncodeToPNG() { return data ?? Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="); }
	}

	public class TextAsset : Object
	{
		readonly string content;
		public TextAsset(string text) { content = text; }
		public string text { get { return content; } }
		public byte[] bytes { get { return Encoding.UTF8.GetBytes(content); } }
	}

	public sealed class AudioClip : Object { }

	public static class Resources
	{
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	// Load gives a prefab GameObject with the listed components (types found by name in the loaded assemblies),
	// or a blank Texture2D where the type is Texture2D; loaded assets are kept per bundle.
	public sealed class AssetBundle : Object
	{
		readonly List<KeyValuePair<string, string[]>> entries = new List<KeyValuePair<string, string[]>>();
		readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		internal static AssetBundle Parse(byte[] data, string name)
		{
			AssetBundle b = new AssetBundle { name = name };
			foreach (string raw in Encoding.UTF8.GetString(data).Split('\n'))
			{
				string line = raw.Trim();
				int colon = line.IndexOf(':');
				if (colon <= 0) continue;
				string[] types = line.Substring(colon + 1).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < types.Length; i++) types[i] = types[i].Trim();
				b.entries.Add(new KeyValuePair<string, string[]>(line.Substring(0, colon).Trim(), types));
			}
			return b.entries.Count > 0 ? b : null;
		}

		public Object mainAsset { get { return entries.Count == 0 ? null : Load(entries[0].Key); } }
		public Object Load(string name)
		{
			Object o;
			if (loaded.TryGetValue(name, out o)) return o;
			foreach (KeyValuePair<string, string[]> e in entries)
			{
				if (e.Key != name) continue;
				if (Array.IndexOf(e.Value, "Texture2D") >= 0) o = new Texture2D(128, 128) { name = name };
				else o = Host.MakePrefab(new GameObject(name), e.Value);
				loaded[name] = o;
				return o;
			}
			return null;
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in loaded.Values) DestroyImmediate(o);
			loaded.Clear();
			entries.Clear();
		}
	}
}
