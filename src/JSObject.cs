/*
 * Holds JSON as a tree of nodes, each an object, an array or a value, with the key order in a list
 * beside a child dictionary. FromJSON builds the tree from MiniJSON's dictionaries and lists
 * through Wrap. Readers use the indexers and Get, which go through Find and Convert, and ToJSON
 * writes the tree back through Write. Every read and change of keys and children holds the one
 * static lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

// A JSON node: an object (ordered keys), an array (keys "0","1",...) or a single value.
// Reading a missing key gives an empty node that is stored in its parent only when something is Set on it or below it.
public class JSObject {
	protected enum Kind { Object, Array, Value }

	protected Kind kind = Kind.Object;
	protected object value;
	protected List<string> keys = new List<string>();
	protected Dictionary<string, JSObject> children = new Dictionary<string, JSObject>();

	/// <summary>
	/// These are set only on a node returned for a missing key: the parent and key that the node
	/// joins on its first Set.
	/// </summary>
	private JSObject pendingParent;
	private string pendingKey;

	// one lock for every tree: DataStorage saves the db on the thread pool while the game goes on changing it
	private static readonly object sync = new object();

	public JSObject() {
	}

	/// <summary>
	/// Shares the keys list and children dictionary, so a JSONNode reads and changes the same tree
	/// as the node it wraps.
	/// </summary>
	protected JSObject(JSObject other) {
		kind = other.kind;
		value = other.value;
		keys = other.keys;
		children = other.children;
	}

	public JSObject this[string key] {
		get {
			lock (sync) {
				JSObject child;
				if (children.TryGetValue(key, out child)) return child;
			}
			// Each read of a missing key makes a new detached node and does not follow dotted
			// paths. If two such nodes for one key are both Set, the later one replaces the first.
			JSObject empty = new JSObject();
			empty.pendingParent = this;
			empty.pendingKey = key;
			return empty;
		}
		set {
			Set(key, value);
		}
	}

	// the i-th child, named by its key
	public JSONNode this[int index] {
		get {
			lock (sync) {
				string key = keys[index];
				return new JSONNode(children[key], key);
			}
		}
	}

	public int length {
		get { lock (sync) { return keys.Count; } }
	}

	public int Length {
		get { return length; }
	}

	public ICollection Keys {
		get { return GetKeys(); }
	}

	public ICollection GetKeys() {
		lock (sync) {
			return keys.ToArray();
		}
	}

	public bool Has(string key) {
		return Find(key) != null;
	}

	/// <summary>
	/// A null val removes the key from both the dictionary and the order list. Any other val is
	/// wrapped, and a key is appended to keys only when it is new, so a replaced key keeps its
	/// place. A detached node then attaches itself, which can chain upward: on an empty db,
	/// db["x"]["y"].Set("z", 1) stores z in y, y under a new x, then x in db.
	/// </summary>
	public JSObject Set(string key, object val) {
		if (val == null) {
			lock (sync) {
				if (children.Remove(key)) keys.Remove(key);
			}
			return this;
		}
		JSObject node = Wrap(val);
		lock (sync) {
			node.pendingParent = null;
			if (kind == Kind.Value) {
				kind = Kind.Object;
				value = null;
			}
			if (!children.ContainsKey(key)) keys.Add(key);
			children[key] = node;
		}
		if (pendingParent != null) {
			JSObject parent = pendingParent;
			pendingParent = null;
			parent.Set(pendingKey, this);
		}
		return this;
	}

	public void Clear() {
		lock (sync) {
			keys.Clear();
			children.Clear();
		}
	}

	// the raw value of a key: a string, number, bool or DateTime, or the node itself for an object or array
	public object Get(string key) {
		JSObject node = Find(key);
		if (node == null) return null;
		return node.kind == Kind.Value ? node.value : node;
	}

	public T Get<T>(string key) {
		JSObject node = Find(key);
		if (node == null) return default(T);
		return node.Get<T>();
	}

	// this node's own value, converted to T
	public T Get<T>() {
		// A missing-key node has no value, so this gives default(T). The exception is T JSObject,
		// which returns the detached node itself so it can still be Set.
		if (pendingParent != null && typeof(T) != typeof(JSObject)) return default(T);
		object result = Convert(typeof(T));
		return result == null ? default(T) : (T)result;
	}

	public string ToJSON() {
		StringBuilder sb = new StringBuilder();
		lock (sync) {
			Write(sb);
		}
		return sb.ToString();
	}

	public override string ToString() {
		return ToJSON();
	}

	/// <summary>
	/// Null or empty text, text that MiniJSON throws on, and text that decodes to null all give
	/// null, not an empty node.
	/// </summary>
	public static JSObject FromJSON(string json) {
		if (string.IsNullOrEmpty(json)) return null;
		object decoded;
		try {
			decoded = MiniJSON.jsonDecode(json);
		} catch (Exception) {
			return null;
		}
		return decoded == null ? null : Wrap(decoded);
	}

	// a key, or a dotted path "a.b.c" when no key has that name
	private JSObject Find(string key) {
		// The whole key is tried first, so "a.b" matches a key with that exact name before it is
		// read as a, then b.
		lock (sync) {
			JSObject node;
			if (children.TryGetValue(key, out node)) return node;
			if (key == null || key.IndexOf('.') < 0) return null;
			node = this;
			foreach (string part in key.Split('.')) {
				if (!node.children.TryGetValue(part, out node)) return null;
			}
			return node;
		}
	}

	/// <summary>
	/// Dictionary entries with null values are skipped. A null list item becomes a Value node
	/// holding null, so positions stay in step with the keys "0", "1" and so on.
	/// </summary>
	private static JSObject Wrap(object val) {
		JSObject node = val as JSObject;
		if (node != null) return node;
		node = new JSObject();
		if (val is IDictionary) {
			foreach (DictionaryEntry entry in (IDictionary)val) {
				if (entry.Value != null) node.Set(entry.Key.ToString(), entry.Value);
			}
		} else if (val is IList) {
			node.kind = Kind.Array;
			IList list = (IList)val;
			for (int i = 0; i < list.Count; i++) {
				string key = i.ToString(CultureInfo.InvariantCulture);
				node.keys.Add(key);
				node.children[key] = list[i] == null ? new JSObject() { kind = Kind.Value } : Wrap(list[i]);
			}
		} else {
			node.kind = Kind.Value;
			node.value = val;
		}
		return node;
	}

	private object Convert(Type type) {
		// && binds tighter than ||, so a JSObject target always gives the node itself, and an
		// object target does so only for an object or an array.
		if (type == typeof(JSObject) || type == typeof(object) && kind != Kind.Value) return this;
		if (type == typeof(ArrayList)) {
			if (kind == Kind.Value) return null;
			ArrayList items = new ArrayList();
			lock (sync) {
				foreach (string key in keys) {
					JSObject child = children[key];
					items.Add(child.kind == Kind.Value ? child.value : child);
				}
			}
			return items;
		}
		if (type == typeof(string)) {
			if (kind != Kind.Value) return ToJSON();
			if (value is string) return value;
			if (value is bool) return (bool)value ? "true" : "false";
			if (value is DateTime) return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
			return value == null ? null : System.Convert.ToString(value, CultureInfo.InvariantCulture);
		}
		if (value == null || kind != Kind.Value) return null;
		if (type.IsInstanceOfType(value)) return value;
		try {
			if (type == typeof(bool)) {
				string s = value as string;
				if (s != null) {
					bool b;
					// "true" and "false" go through bool.TryParse. Other strings are read as
					// numbers, where anything but zero is true: "0" gives false and "2" gives
					// true. Unparseable text throws, which ends as null and then default false.
					if (bool.TryParse(s, out b)) return b;
					return double.Parse(s, CultureInfo.InvariantCulture) != 0;
				}
				return System.Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0;
			}
			if (type == typeof(DateTime)) {
				if (value is string) return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
				// A number here counts seconds since the Unix epoch in UTC, so 86400 gives one day
				// after it.
				return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(System.Convert.ToDouble(value, CultureInfo.InvariantCulture));
			}
			// A numeric string is parsed as a double, then ChangeType rounds it to the target
			// type: "3.7" read as int gives 4. An overflowing value throws, which ends as null and
			// then the type's default.
			object number = value is string ? double.Parse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture) : value;
			return System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
		} catch (Exception) {
			return null;
		}
	}

	private void Write(StringBuilder sb) {
		if (kind == Kind.Value) {
			WriteValue(sb, value);
			return;
		}
		sb.Append(kind == Kind.Array ? '[' : '{');
		for (int i = 0; i < keys.Count; i++) {
			if (i > 0) sb.Append(',');
			if (kind == Kind.Object) {
				WriteString(sb, keys[i]);
				sb.Append(':');
			}
			children[keys[i]].Write(sb);
		}
		sb.Append(kind == Kind.Array ? ']' : '}');
	}

	private static void WriteValue(StringBuilder sb, object val) {
		if (val == null) sb.Append("null");
		else if (val is string) WriteString(sb, (string)val);
		else if (val is bool) sb.Append((bool)val ? "true" : "false");
		else if (val is DateTime) WriteString(sb, ((DateTime)val).ToString("o", CultureInfo.InvariantCulture));
		else if (val is double || val is float || val is int || val is long || val is decimal || val is short || val is uint || val is ulong || val is byte) sb.Append(((IFormattable)val).ToString(null, CultureInfo.InvariantCulture));
		else WriteString(sb, val.ToString());
	}

	private static void WriteString(StringBuilder sb, string s) {
		sb.Append('"');
		foreach (char c in s) {
			switch (c) {
			case '"': sb.Append("\\\""); break;
			case '\\': sb.Append("\\\\"); break;
			case '\n': sb.Append("\\n"); break;
			case '\r': sb.Append("\\r"); break;
			case '\t': sb.Append("\\t"); break;
			case '\b': sb.Append("\\b"); break;
			case '\f': sb.Append("\\f"); break;
			default:
				if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
				break;
			}
		}
		sb.Append('"');
	}
}
