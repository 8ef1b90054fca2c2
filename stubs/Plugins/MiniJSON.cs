// Stand-in for MiniJSON (the Prime31 flavour the game's MiniJsonExtensions call): jsonDecode and
// jsonEncode hand on to .NET's System.Text.Json. jsonDecode gives Hashtable (keys in the text's order),
// ArrayList, double, string, bool or null, and null for text that is not JSON. jsonEncode writes those,
// any IDictionary / IList and numbers, and gives null for a value it cannot write, as MiniJSON does.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

/// <summary>
/// Decoding parses the text once into a JsonDocument, and ToObject walks it recursively, building
/// each object as an OrderedHashtable whose side list of keys drives enumeration, Keys, Values and
/// Clone. Encoding has Write recurse through the value into a Utf8JsonWriter over a memory stream.
/// A false from Write anywhere, even deep in a nested list or dictionary, abandons the whole
/// output, so a single NaN or unwritable type yields null.
/// </summary>
public class MiniJSON {
	public static object jsonDecode(string json) {
		if (json == null) return null;
		try {
			using (JsonDocument doc = JsonDocument.Parse(json)) {
				return ToObject(doc.RootElement);
			}
		} catch (JsonException) {
			return null;
		}
	}

	public static string jsonEncode(object json) {
		using (MemoryStream ms = new MemoryStream()) {
			using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping })) {
				if (!Write(w, json)) return null;
			}
			return Encoding.UTF8.GetString(ms.ToArray());
		}
	}

	static object ToObject(JsonElement e) {
		switch (e.ValueKind) {
		case JsonValueKind.Object:
			Hashtable table = new OrderedHashtable();
			foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = ToObject(p.Value);
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
			return list;
		case JsonValueKind.String:
			return e.GetString();
		case JsonValueKind.Number:
			return e.GetDouble();
		case JsonValueKind.True:
			return true;
		case JsonValueKind.False:
			return false;
		default:
			return null;
		}
	}

	static bool Write(Utf8JsonWriter w, object value) {
		if (value == null) w.WriteNullValue();
		else if (value is string) w.WriteStringValue((string)value);
		else if (value is char) w.WriteStringValue(value.ToString());
		else if (value is bool) w.WriteBooleanValue((bool)value);
		else if (value is IDictionary) {
			w.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value) {
				w.WritePropertyName(entry.Key.ToString());
				if (!Write(w, entry.Value)) return false;
			}
			w.WriteEndObject();
		} else if (value is IList) {
			w.WriteStartArray();
			foreach (object item in (IList)value)
				if (!Write(w, item)) return false;
			w.WriteEndArray();
		} else if (value is double || value is float) {
			double d = Convert.ToDouble(value);
			if (double.IsNaN(d) || double.IsInfinity(d)) return false;
			w.WriteNumberValue(d);
		} else if (value is decimal) w.WriteNumberValue((decimal)value);
		else if (value is ulong) w.WriteNumberValue((ulong)value);
		else if (value.GetType().IsPrimitive) w.WriteNumberValue(Convert.ToInt64(value));
		else return false;
		return true;
	}

	// A Hashtable that enumerates its keys in the order they were first added.
	class OrderedHashtable : Hashtable, IEnumerable {
		readonly ArrayList order = new ArrayList();

		public override void Add(object key, object value) {
			base.Add(key, value);
			order.Add(key);
		}

		public override object this[object key] {
			get { return base[key]; }
			set {
				if (!base.ContainsKey(key)) order.Add(key);
				base[key] = value;
			}
		}

		public override void Remove(object key) {
			if (base.ContainsKey(key)) order.Remove(key);
			base.Remove(key);
		}

		public override void Clear() {
			base.Clear();
			order.Clear();
		}

		public override ICollection Keys {
			get { return new ArrayList(order); }
		}

		public override ICollection Values {
			get {
				ArrayList values = new ArrayList();
				foreach (object key in order) values.Add(base[key]);
				return values;
			}
		}

		public override IDictionaryEnumerator GetEnumerator() {
			ArrayList entries = new ArrayList();
			foreach (object key in order) entries.Add(new DictionaryEntry(key, base[key]));
			return new Enumerator(entries);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public override object Clone() {
			OrderedHashtable copy = new OrderedHashtable();
			foreach (object key in order) copy[key] = base[key];
			return copy;
		}

		class Enumerator : IDictionaryEnumerator {
			readonly ArrayList entries;
			int index = -1;

			public Enumerator(ArrayList entries) { this.entries = entries; }
			public DictionaryEntry Entry { get { return (DictionaryEntry)entries[index]; } }
			public object Key { get { return Entry.Key; } }
			public object Value { get { return Entry.Value; } }
			public object Current { get { return Entry; } }
			public bool MoveNext() { return ++index < entries.Count; }
			public void Reset() { index = -1; }
		}
	}
}
