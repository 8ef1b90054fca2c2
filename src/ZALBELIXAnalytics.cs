/// <summary>
/// Sends one analytics event. The type name, value and current UTC time go into a JSObject,
/// together with metadata that always gets a timeZoneOffset and is created if null.
/// Analytics.SendRequest then sends it under the action's name, TRACKING or UNLOCKING. Metadata
/// passed in by the caller is changed in place.
/// </summary>
public static class ZALBELIXAnalytics {

    public enum AnalyticAction { TRACKING, UNLOCKING };
    public enum AnalyticType { BLOOD_GLUCOSE, FURNITURE, MONSTER, PET };

    public static void SubmitAnalytic(AnalyticAction Action,  AnalyticType Type, string Value, JSObject metadata = null) {
        JSObject outboundReq = new JSObject();

        outboundReq.Set("object_type", Type.ToString());
        outboundReq.Set("object_name", Value);
        outboundReq.Set("time", System.DateTime.UtcNow);
        if (metadata == null) metadata = new JSObject();
        metadata.Set("timeZoneOffset", BelvaviaUtil.TimeZoneOffset());
        outboundReq.Set("metadata", metadata);

        Analytics.SendRequest(Action.ToString(), outboundReq);
    }
}
