// Stand-in for Unity 4's PlayerPrefs: kept in playerprefs.json under Application.persistentDataPath (read at first use, written on each change).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Keeps each value as a type tag plus its invariant-culture text, so a getter returns its
	/// default when the key is missing or was stored under another type, and every public access
	/// holds one shared lock.
	/// </summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string[]> prefs;
		static string loadedFrom;
		static readonly object gate = new object();

		// Read again when SMALLTHINGS_DATA names another folder (in-process tests).
		static Dictionary<string, string[]> Prefs()
		{
			string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
			if (prefs == null || loadedFrom != file)
			{
				loadedFrom = file;
				prefs = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(file)) : new Dictionary<string, string[]>();
			}
			return prefs;
		}
		static void Set(string key, string type, string value)
		{
			lock (gate) { Prefs()[key] = new string[] { type, value }; Save(); }
		}
		static string Get(string key, string type)
		{
			lock (gate)
			{
				string[] v;
				return Prefs().TryGetValue(key, out v) && v[0] == type ? v[1] : null;
			}
		}

		public static void SetInt(string key, int value) { Set(key, "int", value.ToString(CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "string", value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, "int"); return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, "float"); return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture); }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }
		public static bool HasKey(string key) { lock (gate) return Prefs().ContainsKey(key); }
		public static void DeleteKey(string key) { lock (gate) { Prefs().Remove(key); Save(); } }
		public static void DeleteAll() { lock (gate) { Prefs().Clear(); Save(); } }
		public static void Save()
		{
			lock (gate) { string json = JsonSerializer.Serialize(Prefs()); File.WriteAllText(loadedFrom, json); }
		}
	}
}
