/*
 * Sends requests one at a time through a static FIFO queue served by a single component, created
 * on first use and kept across scene loads. Update takes the next request when idle, posts it,
 * polls it each frame until done, and then hands the answer to HandleResult. A valid JSON answer
 * is merged into DataStorage, reported with the earlier timestamps, and then passed to the
 * request's callback. A failed or non-JSON answer raises OnRequestError, and the callback is
 * skipped.
 */
using UnityEngine;
using System.Collections.Generic;

// Posts requests to the game's server one at a time, then does with each answer what FakeServer.HandleResult does.
public class Processor : MonoBehaviour {
	public delegate void ProcessEvent();
	public delegate void UpdateTimestamps(JSObject data, JSObject orig_timestamps);
	public delegate void RequestError(RequestErrorType type, string ldbText, bool fatal);
	public static event ProcessEvent OnProcessStarted;
	public static event ProcessEvent OnProcessFinished;
	public static event ProcessEvent OnAllProcessesFinished;
	public static event UpdateTimestamps OnUpdateTimestamps;
	public static event RequestError OnRequestError;

	// log every answer
	public static bool showResponse = false;

	private static Processor ins;
	private static Queue<Request> queuedRequests = new Queue<Request>();
	private Request current;
	/// <summary>
	/// Non-null only while a request is in flight; Update uses it as the busy flag.
	/// </summary>
	private WWW www;

	public static void SendRequest(Request r) {
		queuedRequests.Enqueue(r);
		if (ins == null) {
			GameObject go = new GameObject("[processor]");
			DontDestroyOnLoad(go);
			ins = go.AddComponent<Processor>();
		}
	}

	void Update() {
		if (www == null) {
			if (queuedRequests.Count == 0) return;
			current = queuedRequests.Dequeue();
			if (current.showLoadingSpinner && OnProcessStarted != null) {
				OnProcessStarted();
			}
			www = Post(current);
		}
		if (!www.isDone) return;

		Request req = current;
		WWW done = www;
		// Cleared before handling, so the next frame can start the next request even if
		// HandleResult throws; the finally block still disposes the answer and raises the events.
		current = null;
		www = null;
		try {
			HandleResult(req, done);
		} finally {
			done.Dispose();
			if (OnProcessFinished != null) {
				OnProcessFinished();
			}
			// Three queued requests give three OnProcessFinished events but only one
			// OnAllProcessesFinished event, unless more requests are queued meanwhile.
			if (queuedRequests.Count == 0 && OnAllProcessesFinished != null) {
				OnAllProcessesFinished();
			}
		}
	}

	private static WWW Post(Request req) {
		if (req.ReqType == Request.Type.GET) {
			// A GET request sends none of its parameters, and no version or signed_request either.
			return new WWW(req.requestUrl);
		}
		WWWForm form = new WWWForm();
		foreach (KeyValuePair<string, string> p in req.parameters) {
			form.AddField(p.Key, p.Value);
		}
		// A parameter the request sets itself takes precedence over the global version or
		// signed_request.
		if (!req.parameters.ContainsKey("version")) form.AddField("version", JSONClient.version ?? string.Empty);
		if (!req.parameters.ContainsKey("signed_request")) form.AddField("signed_request", JSONClient.signedRequest ?? string.Empty);
		return new WWW(req.requestUrl, form);
	}

	private static void HandleResult(Request req, WWW done) {
		if (showResponse) {
			Debug.Log("[processor] " + req.requestUrl + " -> " + (string.IsNullOrEmpty(done.error) ? done.text : done.error));
		}
		JSObject js = string.IsNullOrEmpty(done.error) ? JSObject.FromJSON(done.text) : null;
		if (js == null) {
			AyLog.LogError("[processor] " + req.requestUrl + ": " + (string.IsNullOrEmpty(done.error) ? "not JSON: " + done.text : done.error));
			if (OnRequestError != null) {
				OnRequestError(string.IsNullOrEmpty(done.error) ? RequestErrorType.InvalidResponse : RequestErrorType.ConnectionError, "NoInternetConnection", false);
			}
			return;
		}
		// With no DataStorage.db, a valid answer is dropped and the callback never runs.
		if (DataStorage.db != null) {
			// Copied before parseData, so OnUpdateTimestamps listeners can compare the old
			// timestamps with the new ones.
			JSObject orig_timestamps = new JSObject();
			foreach (string key in DataStorage.db["timestamps"].GetKeys()) {
				orig_timestamps.Set(key, DataStorage.db["timestamps"].Get<int>(key));
			}
			DataStorage.parseData(js, req.IsOnlineData);
			if (OnUpdateTimestamps != null) {
				OnUpdateTimestamps(js, orig_timestamps);
			}
			if (req.callback != null) {
				req.callback(done.text, js);
			}
		}
	}
}
