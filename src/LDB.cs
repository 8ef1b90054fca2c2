using System.IO;
using UnityEngine;

//the game's strings, read from the strings file shipped beside the game (Resources/LDB.json)
public static class LDB {
	const string FILE_NAME = "Resources/LDB.json";
	
	static JSObject strings;
	
	static JSObject Strings{
		get{
			if(strings == null){
				string path = Path.Combine(Path.GetDirectoryName(typeof(LDB).Assembly.Location), FILE_NAME);
				strings = (File.Exists(path) ? JSObject.FromJSON(File.ReadAllText(path)) : null) ?? new JSObject();
			}
			return strings;
		}
	}
	
	public static string Text(string key){
		return Text(key, key);
	}
	
	public static string Text(string key, string defaultText){
		return Strings.Has(key) ? Strings.Get<string>(key) : defaultText;
	}
	
	public static string Text(string key, string defaultText, bool format, int lineWidth){
		string text = Text(key, defaultText);
		return format ? BelvaviaUtil.FormatMessage(text, lineWidth) : text;
	}
	
	//each value replaces its name in the text, or {i} where no name is given
	public static string Text(string key, string[] names, string[] values, string defaultText, int lineWidth){
		string text = Text(key, defaultText);
		for(int i=0; i<values.Length; i++){
			text = text.Replace(i < names.Length ? names[i] : "{" + i + "}", values[i]);
		}
		return BelvaviaUtil.FormatMessage(text, lineWidth);
	}
}
