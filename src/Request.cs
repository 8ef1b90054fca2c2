using UnityEngine;
using System.Collections.Generic;

// A request to the game's server: a name becomes urlPrefix + "/" + name + ".json", a full URL is used as it is.
public class Request {
	public enum Type { POST, GET }

	public static string context = "monstermanor";
	public static string urlPrefix = Config.url + "/" + context + "/game";

	public string requestUrl;
	public Dictionary<string, string> parameters = new Dictionary<string, string>();
	public Callback callback;
	public Type ReqType = Type.POST;
	public bool IsOnlineData = true;
	public bool showLoadingSpinner = false;
	public bool save;
	public JSObject data;

	public Request(string name, bool save = true) {
		this.save = save;
		requestUrl = name.Contains("://") ? name : urlPrefix + "/" + name + ".json";
	}

	public void Add(string key, string value) {
		parameters[key] = value;
	}

	// sends a request to path (under urlPrefix); handler gets it back with the answer's data in data, while owner lives
	public static Request New(string name, string path, GameObject owner, System.Action<Request> handler) {
		Request r = new Request(path.TrimEnd('/'));
		JSONClient.SendRequest(r, delegate(string response, JSObject answer) {
			r.data = answer["data"];
			if (owner != null) handler(r);
		});
		return r;
	}

	// the data sent with the request: each key becomes a parameter
	public Request setData(JSObject data) {
		this.data = data;
		foreach (string key in data.GetKeys()) {
			Add(key, data.Get<string>(key));
		}
		return this;
	}
}
