// Sends requests: to FakeServer in the offline build while it runs (game scene), else to the game's server through Processor.
public static class JSONClient {
	public static string version = string.Empty;
	public static string signedRequest = string.Empty;

	// online: to the game's server even while FakeServer runs (Analytics sends that way)
	public static bool SendRequest(Request request, Callback callback = null, bool online = false) {
		if (request == null) return false;
		if (request.callback == null && callback != null) {
			request.callback = callback;
		}
		if (Config.isOfflineBuild && FakeServer.ins != null && !online) {
			FakeServer.SendRequest(request);
		} else {
			Processor.SendRequest(request);
		}
		return true;
	}
}
