/// <summary>
/// Extension methods that forward to MiniJSON. They encode a Hashtable, a string dictionary or a
/// string array (wrapped in an ArrayList) to JSON. They also decode a JSON string as an ArrayList
/// or Hashtable, giving null when the decoded value is of another type.
/// </summary>
public static class MiniJsonExtensions {

	public static string toJson(this System.Collections.Hashtable obj) {
		return MiniJSON.jsonEncode(obj);
	}

	public static string toJson(this System.Collections.Generic.Dictionary<string, string> obj) {
		return MiniJSON.jsonEncode(obj);
	}

	public static System.Collections.ArrayList arrayListFromJson(this string json) {
		return MiniJSON.jsonDecode(json) as System.Collections.ArrayList;
	}

	public static System.Collections.Hashtable hashtableFromJson(this string json) {
		return MiniJSON.jsonDecode(json) as System.Collections.Hashtable;
	}

	public static string Serialize(this string[] arr) {
		return MiniJSON.jsonEncode(new System.Collections.ArrayList(arr));
	}

}
