/*
 * Holds the app-wide client state and the startup flow that talks to the game server. InitApp runs
 * once to set the request URL prefix and open local storage. CheckTimestamps then asks the server
 * for timestamps. UpdateTimestamps, which Init subscribes to Processor.OnUpdateTimestamps, fetches
 * each data set whose server timestamp is newer than the local one and tracks in-flight fetches in
 * tsReqsInProgress. When no fetch is left in flight, onUserReady is raised, and startup screens,
 * invoke URLs and bonus pinata popups are handled after that. The popup helpers use queued flags
 * so the same popup cannot be queued twice before it closes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class BelvaviaClient {
	
	public delegate void UserReady();
	/// <summary>
	/// Raised directly by CheckTimestamps when stages are already stored or after a user_timestamps
	/// reply, and by CheckProgress once no timestamp fetch is in flight; it can fire more than
	/// once, so Init's handlers unsubscribe themselves.
	/// </summary>
	public static event UserReady onUserReady = null;

	/// <summary>
	/// One panel to open at startup; entries are kept sorted by ascending sortValue, so index 0 is
	/// the entry logged as the highest panel.
	/// </summary>
	public class StartupScreen {
		public int sortValue = 0;
		public bool showMenu;
		public string panelToLoad = string.Empty;
		public Dictionary<string, string> parameters = new Dictionary<string, string>();
	}
	
	public enum NotificationType
	{
		GENERIC = 0,
		RETURN,
		RETURN24H,
	}
	
	/// <summary>
	/// Set true by Init.userLoaded; Init.Update reads it to decide whether to call UpdateToken now
	/// or wait for onUserReady.
	/// </summary>
	public static bool userLoaded = false;
	public static List<StartupScreen> StartupScreens = new List<StartupScreen>();
	
	public static string panelToLoad = "[Panel] Welcome Back";
	public static bool showMenu = true;
	public static bool showVideo = true;
	
	public static bool initialized = false;
	
	/// <summary>
	/// True while any timestamp-driven fetch is in flight; Init.WaitForGameReady waits for it to
	/// turn false before loading the next level.
	/// </summary>
	public static bool updateInProgress = false;
	
	public static bool launchedFromBlueLoop = false;
	
	public static string deviceToken = null;

	/// <summary>
	/// Per timestamp key, whether a fetch for it is in flight; after its reply a key stays in the
	/// map with false, and a key set to true blocks a second fetch of the same key.
	/// </summary>
	static Dictionary<string, bool> tsReqsInProgress = new Dictionary<string,bool>();
	
	/// <summary>
	/// Set while a popup of that kind sits in the AnimBox queue and cleared by the popup's
	/// callback.
	/// </summary>
	static bool adherencePopupQueued = false;
	static bool giftedPopupQueued = false;
	static bool justAdhered = false;
	
	public static void InitApp() {
		// Guarded by initialized, so calls after the first do nothing, e.g. when the Init scene is
		// reloaded.
		if(!initialized) {
			
			initialized = true;
			
			AyLog.isDebugMode = !Config.production;
			AyLog.Log("Initialize App");
			
			// Clear the badge & alerts forever!
			BelvaviaUtil.clearBadge();
			
			// With url U and context C, requests go under U/C/game; this has to be set before any
			// request is sent.
			Request.urlPrefix = Config.url + "/" + Request.context + "/game";
			JSONClient.version = BelvaviaUtil.getVersion();
			
			DataStorage.initialize("SmallThings.json");
		}
	}
	
	/// <summary>
	/// Copies every key of options into the request as a string value and sends it, passing the
	/// reply straight to cb.
	/// </summary>
	public static void InitializeDevice(JSObject options, Callback cb) {
		Request req = new Request("initialize_device", true);
		foreach(string key in options.GetKeys())
		{
			req.Add(key, options.Get<string>(key));
		}
		JSONClient.SendRequest(req, cb);
	}
	
	/// <summary>
	/// Returns the stored invoke URL at most once: the key is deleted and saved right after
	/// reading, so the next call returns null until something stores it again.
	/// </summary>
	public static string GetInvokeURL()
	{
		
		string url = null;
		
		if(PlayerPrefs.HasKey("InvokeURL"))
		{
			url = PlayerPrefs.GetString("InvokeURL");
			
			PlayerPrefs.DeleteKey("InvokeURL");
			PlayerPrefs.Save();
		}
		
		return url;
	}
	
	public static void UpdateToken()
	{
		if(BelvaviaClient.deviceToken != null)
		{
			Request req = new Request("set_device_token", true);
			
			req.Add("device_token", BelvaviaClient.deviceToken);
			req.Add("game_context", "monstermanor");
			req.Add("device_os", "android");
		}
	}
	
	/// <summary>
	/// Appends a screen, re-sorts by ascending sortValue and then drops the default welcome panel
	/// if it sorted to the end while other screens exist. A null parameter map becomes empty so
	/// readers can index it without a null check.
	/// </summary>
	public static void AddStartupScreen(int _sortValue, bool _showMenu, string _panelName, Dictionary<string,string> _parameters)
	{
		if (_parameters == null)
			_parameters = new Dictionary<string, string>();

		StartupScreens.Add(new BelvaviaClient.StartupScreen(){
			sortValue = _sortValue,
			showMenu = _showMenu,
			panelToLoad = _panelName,
			parameters = _parameters
		});
		
		// List.Sort is not stable, so screens with equal sortValue can come out in either order.
		StartupScreens.Sort((StartupScreen s1, StartupScreen s2) => {
			return s1.sortValue.CompareTo(s2.sortValue);
		});
		
		// Only the last position is checked: with Welcome Back at sortValue 10 and another screen
		// at 2, the list becomes [2, 10] and Welcome Back is removed, but at sortValue 0 it sorts
		// first and stays.
		if(StartupScreens.Count > 1 && StartupScreens[StartupScreens.Count - 1].panelToLoad=="[Panel] Welcome Back") //HACK make sure of "sortValue" rank
		{
			AyLog.Log("Remove Welcome Back screen since we have other startup screens");
			StartupScreens.RemoveAt(StartupScreens.Count - 1);
		}
		
		if(StartupScreens.Count > 0) {
			AyLog.Log("Highest panel: " + StartupScreens[0].panelToLoad);
		}
	}
	
	public static Dictionary<string, object> ParseInvokeURL(string url) {
		System.Uri uri = new System.Uri(url);
		Dictionary<string, object> info = new Dictionary<string, object>();

		info["scheme"] = uri.Scheme;
		
		List<string> segs = new List<string>();
		
		// put the first segment of the host into the list as well if it exists
		if (uri.Host != string.Empty)
			segs.Add(uri.Host);

		// add remaining URI path segments........
		foreach (string seg in uri.Segments)
		{	
			// For a rooted path Uri.Segments begins with a bare "/", which is skipped here.
			if (seg.StartsWith("/"))
				continue;
			
			// The last segment may have a "/" postfix
			if (seg.EndsWith("/"))
			{
				segs.Add(seg.Substring(0, seg.Length - 1));
				continue;
			}
			
			segs.Add(seg);
		}

		// screens list = uri segment + uri host
		info["segments"] = segs;

		// Query parameters. Given "a=b&c=d", this will produce { 'a': 'b', 'c': 'd' }
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		string query = uri.Query;
		
		AyLog.Log("### QUERY: " + query);
		if(query.StartsWith("?"))
			query = query.Substring(1, query.Length - 1);
		
		string[] keyvals = query.Split(new char[] {'&'});
		foreach (string keyval in keyvals)
		{
			// A part without '=' is dropped, a repeated key keeps its last value, and "k=a=b"
			// keeps only "a" since just pair[1] is read.
			string[] pair = keyval.Split (new char[] {'='});
			if (pair.Length > 1)
			{
				string key = pair[0];
				string val = pair[1];
				parameters[key] = val;
			}
		}

		info["query"] = parameters;

		// fragment..
		string frag = uri.Fragment;
		if(frag.StartsWith("#"))
			frag = frag.Substring(1, frag.Length - 1);
		
		info["fragment"] = frag;

		return info;
	}
	
	/// <summary>
	/// Consumes the pending invoke URL, logs its parts and sets launchedFromBlueLoop only when the
	/// raw string equals the adherence URL exactly. A string that fails to parse is logged and
	/// ignored, and because GetInvokeURL already deleted it, it is not retried.
	/// </summary>
	public static void HandleStartup()
	{
		string invokeURLString = GetInvokeURL();
		
		//last invoked url that hasn't reached server
		if(invokeURLString != null)
		{
			AyLog.Log("invoked url: " + invokeURLString);
			
			Dictionary<string, object> invokeURL;
			
			try {
				invokeURL = ParseInvokeURL(invokeURLString);
			} catch (System.Exception ex) {
				AyLog.LogError("Malformed uri (\"" + invokeURLString + "\"):\n" + ex.Message);
				return;
			}
			
			AyLog.Log("invoke info: scheme=" + invokeURL["scheme"]  +
				", segments=" + invokeURL["segments"] + ", query=" + invokeURL["query"] + 
				", fragment=" + invokeURL["fragment"]);
			
			if(invokeURLString == "monstermanor://adherence")
			{
				launchedFromBlueLoop = true;
			}
			else {
				AyLog.Log("unknown invoke? " + invokeURL["scheme"]);
			}
		}

	}
	
	/// <summary>
	/// When stages are already stored it only raises onUserReady and returns without calling cb.
	/// Otherwise a stored user with an id gets user_timestamps with timezone and locale, and
	/// onUserReady is raised in that reply; the game-only timestamps reply does not raise it here.
	/// cb runs after either reply.
	/// </summary>
	public static void CheckTimestamps(Callback cb = null) {

		// Do not check for timestamps if we've all loaded what we need
		if(DataStorage.db.Has("user_game_world_stages")) {
			if(BelvaviaClient.onUserReady != null)
				BelvaviaClient.onUserReady();
			
			return;
		}
		
		MenuManager.Ins.CloseMessage();

		bool userTimestamps = true;
		Request req;
		if(DataStorage.db.Has("user") && DataStorage.db["user"].Has("id")) { // user timestamps
			req = new Request("user_timestamps", true);
			req.Add("timezone", BelvaviaUtil.TimeZoneOffset().ToString());
			req.Add("locale", BelvaviaUtil.Locale());
		} else { // user is not logged in, only get game timestamps
			userTimestamps = false;
			req = new Request("timestamps", true);
		}
		
		JSONClient.SendRequest(req, delegate(string response, JSObject data) {
			if(userTimestamps && BelvaviaClient.onUserReady != null)
				BelvaviaClient.onUserReady();
			
			if(cb != null)
				cb(response, data);
		});
	}
	
	/// <summary>
	/// In production builds an update dialog appears when the server's latest_version is not the
	/// string "true" in any case. A forced update is shown every time. Otherwise the reported
	/// version is saved in PlayerPrefs and the notice appears only when that value changes, e.g.
	/// once for 2.0 and again for 2.1.
	/// </summary>
	public static void CheckVersion()
	{
		Request req = new Request("version_check", true);
		JSONClient.SendRequest(req, (res, data) => {
			if(data.Has("error"))
				LantabexLogger.LogWarning(data["error"].Get<string>("message"));
			
			if(data.Has("data")) {
				data = data.Get<JSObject>("data");
				
				string latest_version = data.Get("latest_version").ToString();
			
				if (latest_version.ToLower() != "true" && Config.production) {
					bool force_update = data.Get<bool>("force_update");
					if (force_update || PlayerPrefs.GetString("latest_version_check", string.Empty) != latest_version) {
						PlayerPrefs.SetString("latest_version_check", latest_version);
						
						GenericDialog gd = GenericDialog.ins;
						gd.BringIn();
						gd.SetTitle("Update Available");
						gd.SetDescriptionAndImage(LDB.Text((force_update ? "ForceUpdate" : "NotifyUpdate"), new string[0], new string[] { latest_version }, string.Empty, 30), null, false);
						gd.SetBeanz(-1);
						gd.SetTime(string.Empty);
						
						// For a forced update the OK label is emptied and SetButtonScale gets 0,
						// 0, against 1, 1 for the optional notice.
						if (force_update) {
							gd.SetButtonText(string.Empty, "Cancel");
							gd.SetButtonScale(0, 0);
						} else {
							gd.SetButtonText("OK", "Cancel");
							gd.SetButtonScale(1, 1);
						}
					}
				}
			}
		});
	}
	
	public static void RequestError(RequestErrorType errortype, string ldbText, bool fatal) {
		
		MenuManager.MessageCallback onClose = delegate() { };
		// A fatal error quits the application when its message is closed; otherwise closing does
		// nothing.
		if(fatal) {
			onClose = delegate() {
				Application.Quit();
			};
		}
		
		MenuManager.Ins.ShowMessage("Error", LDB.Text(ldbText), onClose);
	}
	
	/// <summary>
	/// For each key in data's timestamps, compares the server's previous timestamp (or the new one
	/// when no previous is given) with the local one from orig_timestamps, which counts as 0 when
	/// absent. With previous 120 and local 100 the key is fetched; with 100 and 100 the new server
	/// value is written to the local timestamps store instead.
	/// </summary>
	public static void UpdateTimestamps(JSObject data, JSObject orig_timestamps)
	{
		// In the nav scene a pending caregiver gift is consumed first; its popup opens the pinata
		// screen only if that screen is not already current.
		if(Application.loadedLevelName == "smallthings_nav" && CheckParentPinataGift())
			QueueGiftedPopup(MenuManager.Ins.GetCurrentPanel().name != "[Panel] Smash Pinata");

		JSObject	orig_flags = (data.Has("previous_timestamps") ? data["previous_timestamps"] : new JSObject()),
					new_flags = data["timestamps"];
		JSObject	timestamps = new_flags;
		
		foreach (string key in timestamps.GetKeys()) {
			// flag_key is declared inside the loop, so each reply callback captures its own key.
			string flag_key = key;
			int new_time = new_flags.Get<int>(flag_key);
			int orig_time = (orig_flags.Has(flag_key) ? orig_flags.Get<int>(flag_key) : new_time);
			int local_time = (orig_timestamps.Has(flag_key) ? orig_timestamps.Get<int>(flag_key) : 0);
			
			if(orig_time > local_time) {
				// A key already marked in flight is skipped, so overlapping timestamp replies do
				// not start a second fetch of the same data.
				if (!tsReqsInProgress.ContainsKey(flag_key) || !tsReqsInProgress[flag_key]) {
					tsReqsInProgress[flag_key] = true;
					updateInProgress = true;
					switch (flag_key)
					{
						case "game_world":
							// The game world is a GET of a static JSON file under cf_url,
							// addressed by the game_world timestamp value.
							string gw_url = Config.cf_url + "/game_world/" + timestamps.Get("game_world") + "/game_world.json";
							JSONClient.SendRequest(new Request(gw_url, true) { ReqType = Request.Type.GET, showLoadingSpinner = true}, delegate(string res, JSObject data2) {
								tsReqsInProgress[flag_key] = false;
								bool anyInProgress = false;
								foreach(string flag in tsReqsInProgress.Keys)
								{
									if(tsReqsInProgress[flag])
									{
										anyInProgress = true;
										break;
									}
								}
								// CheckProgress raises onUserReady only when no key is still in
								// flight; updateInProgress is assigned after it, so a handler
								// running inside CheckProgress can still see it true.
								CheckProgress();

								updateInProgress = anyInProgress;
							});
							break;
						default:
							// Once LoggedIn is 1, which Init sets after the first full load, other
							// keys are not fetched: the key is cleared, updateInProgress is
							// recomputed, and continue moves on to the next key of the foreach.
							if(PlayerPrefs.GetInt("LoggedIn",0) == 1) { tsReqsInProgress[flag_key] = false; updateInProgress = tsReqsInProgress.ContainsValue(true); continue; }
							Request req = new Request(flag_key, true);
							req.IsOnlineData = false;
							req.showLoadingSpinner = true;
							JSONClient.SendRequest(req, delegate(string res, JSObject data2) {
								tsReqsInProgress[flag_key] = false;
								bool anyInProgress = false;
								foreach(string flag in tsReqsInProgress.Keys)
								{
									if(tsReqsInProgress[flag])
									{
										anyInProgress = true;
										break;
									}
								}
								CheckProgress();

								updateInProgress = anyInProgress;

								// Check for bonus pinatas when adherence comes back
								CheckAdherence(); // Check if there's an adherence point awarded from PhoneApp (Server-side)
								

								if(Application.loadedLevelName == "smallthings_nav" && justAdhered && SmashPinataMenu.CountPinatas() > 0)
								{
									QueueAdheredPopup(true);
									justAdhered = false;
								}
								
							});
							
							break;
					}
				}
			} else {
				DataStorage.db["timestamps"].Set(flag_key, timestamps.Get(flag_key));
			}
		}
	}
	
	/// <summary>
	/// Returns while any key is in flight; with none, including an empty map, it raises
	/// onUserReady.
	/// </summary>
	static void CheckProgress()
	{
		foreach(KeyValuePair<string, bool> flag in tsReqsInProgress)
		{
			if(flag.Value) return;
		}
		
		if(BelvaviaClient.onUserReady != null)
			BelvaviaClient.onUserReady();
	}

	/// <summary>
	/// Both checks run before branching because each consumes its state, the gift flag and the
	/// adherence balance. When both apply, only the gifted popup carries takeAction, so the pinata
	/// screen is launched at most once. Nothing happens unless CountPinatas reports pinatas.
	/// </summary>
	public static void CheckForBonusPinatas(bool takeAction)
	{
		if(SmashPinataMenu.CountPinatas() > 0)
		{
			bool adhered = CheckAdherence();
			bool gift = CheckParentPinataGift();
			
			if(adhered)
			{
				if(gift) {
					QueueAdheredPopup(false);
					QueueGiftedPopup(takeAction);
				} else {
					QueueAdheredPopup(takeAction);
				}
			} else if(gift) {
				QueueGiftedPopup(takeAction);
			}
		}
	}

	/// <summary>
	/// Returns true at most once per flag: it clears pinata_flag locally and asks the server to
	/// unset it without waiting for the reply.
	/// </summary>
	public static bool CheckParentPinataGift()
	{
		if(DataStorage.db["user"]["metadata"].Has("pinata_flag") && DataStorage.db["user"]["metadata"].Get<bool>("pinata_flag"))
		{
			DataStorage.db["user"]["metadata"].Set("pinata_flag", false);
			
			Request req = new Request("unset_pinata_flag", true);
			JSONClient.SendRequest(req, (response, obj) => {
				AyLog.Log("unset_pinata_flag response:\n" + response);
			}, false);
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// A positive Adherence balance marks every placeable and character harvestable, including the
	/// _cl copies, then resets the balance to 0, so a second call returns false until the balance
	/// rises again.
	/// </summary>
	public static bool CheckAdherence()
	{
		if(DataStorage.db["currencies"]["Adherence"].Get<int>("balance") > 0)
		{
			foreach(string key in DataStorage.db["user_game_world_placeables"].GetKeys()) 
			{
				DataStorage.db["user_game_world_placeables"][key].Set("harvestable", true);
				DataStorage.db["user_game_world_placeables"][key].Set("harvestable_cl", true);
			}
			
			foreach(string key in DataStorage.db["user_game_world_characters"].GetKeys()) 
			{
				DataStorage.db["user_game_world_characters"][key].Set("harvestable", true);
				DataStorage.db["user_game_world_characters"][key].Set("harvestable_pet", true);
				DataStorage.db["user_game_world_characters"][key].Set("harvestable_cl", true);
				DataStorage.db["user_game_world_characters"][key].Set("harvestable_pet_cl", true);
			}
			
			DataStorage.db["currencies"]["Adherence"].Set("balance", 0); // Unity-side fail safe if the ajax service fails
			
			// The popup here is limited to the smallthings_nav2 scene with at least one pinata.
			if(Application.loadedLevelName == "smallthings_nav2" && SmashPinataMenu.CountPinatas() > 0)
			{
				QueueAdheredPopup(true);
			}
	
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// The flag blocks a second copy until the queued box's callback runs; action then opens the
	/// pinata screen with the gift pinata.
	/// </summary>
	public static void QueueAdheredPopup(bool action = false)
	{
		if(adherencePopupQueued)
			return;
		
		adherencePopupQueued = true;
		
		AnimBox.ins.Queue("You have been awarded with\na pinata for tracking!", delegate() {
			adherencePopupQueued = false;
			
			if(action)
				SmashPinataMenu.ins.launchWithGiftPinata();
		});
	}
	
	/// <summary>
	/// Uses the same guard as QueueAdheredPopup but its own flag, so one popup of each kind can be
	/// queued at once.
	/// </summary>
	public static void QueueGiftedPopup(bool action = false)
	{
		if(giftedPopupQueued)
			return;
		
		giftedPopupQueued = true;
		
		AnimBox.ins.Queue("You have received a bonus\npinata from a caregiver!", delegate() {
			giftedPopupQueued = false;
			
			if(action)
				SmashPinataMenu.ins.launchWithGiftPinata();
		});
	}
}
