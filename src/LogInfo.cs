/*
 * Holds one log record and turns it into JSON in three forms. The first is a flat object under
 * hyphenated keys, which SaveToFile and PopulateFromFile write to and read back from a file. The
 * second is a one-line text message. The third is an analytics object with a UTC timestamp that
 * nests the message and callstack under "metadata".
 */
using UnityEngine;
using System;

public class LogInfo
{
	public string type;
	public string message;
	public string callstack;
	public string instanceId;

	public static LogInfo Build(string instanceId_, string type_, string message_, string callstack_)
	{
		return new LogInfo()
		{
			type = type_,
			message = message_,
			callstack = callstack_,
			instanceId = instanceId_,
		};
	}

	public JSObject ToJSObject()
	{
		var o = new JSObject();
		o.Set("instance-id", instanceId);
		o.Set("message", message);
		o.Set("callstack", callstack);
		o.Set("type", type);

		return o;
	}

	public void PopulateFromFile(string fileName)
	{
		var content = AyIO.StringFromFile(fileName);
		// These keys must match the ones written by ToJSObject, or the fields read back wrong.
		var js = JSObject.FromJSON(content);
		type = js.Get<string>("type");
		message = js.Get<string>("message");
		callstack = js.Get<string>("callstack");
		instanceId = js.Get<string>("instance-id");
	}

	public void SaveToFile(string fileName)
	{
		var content = ToJSObject().ToJSON();
		AyIO.StringToFile(content, fileName);
	}

	public string ToLogMessage()
	{
		return "During instance " + instanceId + " [" + type + "]: '" + message + "' @" + callstack;
	}

	public JSObject ToAnalyticsObject()
	{
		var js = new JSObject();
		js.Set("object_type", type);
		js.Set("object_name", instanceId);
		js.Set("time", DateTime.UtcNow);

		var md = new JSObject();
		md.Set("callstack", callstack);
		md.Set("message", message);

		js["metadata"] = md;

		return js;
	}
}
