/*
 * Keeps analytics events in a local queue file, one JSON object per line, and posts them to the
 * server in batches. QueueRequest builds each event with CreateAnalyticsPayload and appends it.
 * SendQueuedRequests reads the file, sends the leading events up to about 200 KB as one analytics
 * request, and on success rewrites the file without the lines it sent. _numOfQueuedEvents tracks
 * the line count, and the first counting pass runs lazily on first use.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public static class Analytics {

	public static string appName = "collector";

	private static string _storageFileName = "AnalyticsQueue.dat";
	public static string storageFileName {
		get {
			return _storageFileName;
		}
		// Null or empty values are ignored, so the queue file name stays non-empty.
		set {
			if (value != null && value.Length > 0) {
				Analytics._storageFileName = value;
			}
		}
	}

	/// <summary>
	/// Above this many queued lines, the first counting pass deletes the queue file instead of
	/// keeping it.
	/// </summary>
	public static int maximumNumberOfRequestsInStorageAtInitialization = 1000;

	/// <summary>
	/// Batch cap in characters: 200 * 1024 = 204800.
	/// </summary>
	private const int payloadSize = 200 * 1024;

	private static int _numOfQueuedEvents;

	private static bool _initialized;

	// ANALYTICS
	public static void Initialize(bool send) {
		if (send) {
			Analytics.SendQueuedRequests();
		} else {
			Analytics.InitializeWithNoSend();
		}
	}

	private static void InitializeWithNoSend() {
		if (_initialized) {
			return;
		}

		_numOfQueuedEvents = 0;

		Action<String> f = delegate(string line) {
			Analytics._numOfQueuedEvents++;
		};
		AyIO.ProcessEachLineFromFile(f, _storageFileName);

		// With the default limit of 1000, a file of 1001 lines is deleted and the count reset to
		// 0, while a file of 1000 lines is kept.
		if (_numOfQueuedEvents > Analytics.maximumNumberOfRequestsInStorageAtInitialization) {
			File.Delete(AyIO.FullPath(_storageFileName));
			_numOfQueuedEvents =0;
		}

		_initialized = true;
	}



	public static int QueuedRequestCount() {
		if (!Analytics._initialized) {
			Analytics.InitializeWithNoSend ();
		}
		return Analytics._numOfQueuedEvents;
	}

	public static void QueueRequest(string action, JSObject data) {
		if (!Analytics._initialized) {
			Analytics.InitializeWithNoSend ();
		}
		
		JSObject analytic = CreateAnalyticsPayload(action, data);
		AyIO.AppendLineToFile(analytic.ToJSON(), Analytics._storageFileName);

		Analytics._numOfQueuedEvents++;
	}

	public static void SendRequest(string action, JSObject data) {
		Analytics.QueueRequest(action, data);
		Analytics.SendQueuedRequests();
	}

	public static void SendQueuedRequests() {
		Queue<JSObject> unsentAnalytics = new Queue<JSObject>();
		Int32 totalAnalyticsLength = 0;

		// Every line in the file is parsed here, though only the leading events that fit the batch
		// are sent in this pass.
		Action<String> f = delegate(string json) {
			totalAnalyticsLength += json.Length;
			unsentAnalytics.Enqueue(JSObject.FromJSON(json));
		};
		AyIO.ProcessEachLineFromFile(f, Analytics._storageFileName);

		if (unsentAnalytics.Count > 0) {
			List<string> requestPayloads = new List<string>();

			int batchLength = 0;
			// The size is checked before each payload is added, so a batch can pass the cap by one
			// payload. Two payloads of 150 KB give 153600 after the first, still under 204800, so
			// the second is added too.
			while (unsentAnalytics.Count > 0 && batchLength < Analytics.payloadSize) {
				JSObject analytic = unsentAnalytics.Dequeue();
				// Each event is sent as a two-element array of its baseData and metadata objects.
				string payload = "[" + analytic.Get<JSObject>("baseData").ToJSON() + "," + analytic.Get<JSObject>("metadata").ToJSON() + "]";
				requestPayloads.Add(payload);
				batchLength += payload.Length;
			}

			Request analyticsRequest = new Request("analytics", false);

			if (requestPayloads.Count == 1) { // no need to include [] if we don't send batched
				analyticsRequest.Add("payload", requestPayloads[0]);
			} else {
				// batched requests are joined with a comma
				string requestPayload = "[" + string.Join(",", requestPayloads.ToArray()) + "]";
				analyticsRequest.Add("payload", requestPayload);
			}
			
			JSONClient.SendRequest(analyticsRequest, delegate(string s, JSObject obj) {
				if (obj.Has("error")) {
					AyLog.LogError(obj.Get<string>("error"));
				} 
				else {
					// keep what was not sent: the lines past those sent, with any queued while the request was out
					List<String> queued = Analytics.GetQueuedRequestsAsStrings();
					unsentAnalytics.Clear();
					// Skips as many lines as were batched, since the sent events were the first
					// lines of the file when it was read.
					for (int line = requestPayloads.Count; line < queued.Count; line++) unsentAnalytics.Enqueue(JSObject.FromJSON(queued[line]));
					Analytics.WriteObjectQueueToFile(unsentAnalytics, Analytics._storageFileName);
				}
			}, true);

			// recalculate for unsentAnalytics that didn't fit on this paylod
			Analytics._numOfQueuedEvents = unsentAnalytics.Count;
		}

		_initialized = true;
	}

	/// <summary>
	/// Dequeues every object, so the queue passed in is empty on return.
	/// </summary>
	private static void WriteObjectQueueToFile(Queue<JSObject> objectQueue, string filename) {
		String remainingEntries = String.Empty;
		while (objectQueue.Count > 0) {
			remainingEntries += objectQueue.Dequeue().ToString() + Environment.NewLine;
		}
		AyIO.StringToFile(remainingEntries, filename);
	}

	public static List<String> GetQueuedRequestsAsStrings() {
		List<String> entries = new List<String>(10);
		Action<String> f = delegate(string json) {
			entries.Add(json);
		};
		AyIO.ProcessEachLineFromFile(f, Analytics._storageFileName);
		return entries;
	}

	#region Payload Format
	/* Example Payload
	[{
		"api_version":   "1.0",
		"app_name":      "mars_rover",
		"context":       "gameplay",
		"action":        "connect_log_in",
		"time":          "2012-10-20 18:11:39Z",
		"object_type":   "game_start",
		"object_name":   "path1",
		"level":         "10",
	}];
	*/
	#endregion

	/// <summary>
	/// creates the data packet we send over to the server, so we can batch multiple requests
	/// </summary>
	private static JSObject CreateAnalyticsPayload(string action, JSObject data) {
		JSObject baseData = new JSObject();
		baseData.Set("api_version", "1.0");
		baseData.Set("app_name", Analytics.appName);
		baseData.Set("context", Request.context);
		baseData.Set("action", action);

		if (data.Has("object_type")) {
			baseData.Set("object_type", data.Get<string>("object_type"));
		}
		if (data.Has("object_name")) {
			baseData.Set("object_name", data.Get<string>("object_name"));
		}

		// data must hold a DateTime under time. Format u gives a universal sortable string of the
		// form yyyy-MM-dd HH:mm:ssZ.
		baseData.Set("time", data.Get<DateTime>("time").ToString("u"));
		// Reads the balance of the Level currency, falling back to 0 while DataStorage.db is null.
		int level = DataStorage.db != null ? DataStorage.db["currencies"]["Level"].Get<int>("balance") : 0;
		baseData.Set("level", level.ToString());
		Debug.Log ("DATA: " + baseData);

		JSObject event_data = new JSObject();
		event_data.Set("baseData", baseData);
		// An event without metadata still gets an empty object, so SendQueuedRequests can read
		// both keys.
		event_data.Set("metadata", data.Has("metadata") ? data.Get("metadata") : new JSObject());

		return event_data;
	}

}
