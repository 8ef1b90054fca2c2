/*
 * Drives the first scene from splash to the main level. Start shows the splash, wires the EULA and
 * sign-up buttons, and either sends a new install to registration or restores the stored session
 * and asks for timestamps. Sign-in and an existing session both lead to CheckTimestamps. When
 * onUserReady fires, userLoaded checks the version, and WaitForGameReady waits for timestamp
 * fetches and startup screens before loading level 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Init : MonoBehaviour {
	public UIPanelManager pm;
	public MenuManager mm;
	public UIInput EmailField;
	public UIButton SignupButton;
	public UIButton SkipButton;

	private bool isNewUser = false;
	private bool imagesReady = false;
	private bool usernameFieldFocus = false;
	private bool passwordFieldFocus = false;
	private bool skipStudy = true;
	
	public TextAsset DatabaseTemplate;
	public UITransitionPanel EULAPanel;
	public UITransitionPanel SplashPanel;
	public UITransitionPanel LoadingPanel;
	public UIButton ConfirmEULA;
	public UIButton CloseEULA;
	public UICheckbox CheckboxEULA;
	public UIButton TermsLink;

	/// <summary>
	/// Request-error handler while this scene is active; it hides the spinner and shows one fixed
	/// login message whatever the error.
	/// </summary>
	void LoginProblems(RequestErrorType type, string msg, bool fatal)
	{
		MenuManager.Ins.HideSpinner();
		
		MenuManager.Ins.ShowMessage("Login Problem!", "Please try again or use a different E-Mail address!", null, false);
		
	}

	/// <summary>
	/// Removes both handlers so later events do not call into this disabled object.
	/// </summary>
	void OnDisable() {
		Processor.OnRequestError -= LoginProblems;
		BelvaviaClient.onUserReady -= userLoaded;
	}

	private bool pnError = false;
	private BelvaviaClient.UserReady updateToken = null; // one handler waits for the user, not one a frame
	
	IEnumerator Start()
	{
		UIEventListener.Get(TermsLink.gameObject).onClick += (GameObject go) => {
			Application.OpenURL("http://legal.example/eula.html");
		};

		LoadingPanel.Dismiss();
		SplashPanel.BringIn();
		yield return new WaitForSeconds(2);

		UIEventListener.Get(ConfirmEULA.gameObject).onClick += (GameObject go) => {
			SignIn();
		};

		UIEventListener.Get(CloseEULA.gameObject).onClick += (GameObject go) => {
			EULAPanel.Dismiss();
		};

		Processor.OnRequestError += LoginProblems;
		BelvaviaClient.InitApp();
		Processor.showResponse = true; 
		yield return null;
		BelvaviaClient.onUserReady += userLoaded;
		
		// Check if Database Exists without checking memory cache
		if(!File.Exists(Application.persistentDataPath + "/" + DatabaseTemplate.name)) {
			// A missing database file counts as a new install: every PlayerPrefs key is wiped,
			// including LoggedIn and any pending invoke URL, before registration is shown.
			PlayerPrefs.DeleteAll();
			pm.BringIn("[Panel] Register");
			SplashPanel.Dismiss();
			isNewUser = true;
			UIEventListener.Get(SignupButton.gameObject).onClick += (GameObject go) => {
				ShowEula(false);
			};
			UIEventListener.Get(SkipButton.gameObject).onClick += (GameObject go) => {
				ShowEula(true);
			};

		} else {
			JSONClient.signedRequest = DataStorage.db["user"].Get<string>("signed_request");
			PlayerPrefs.SetString("signed_request", JSONClient.signedRequest); // Should be able to load from DataStorage.db["user"], but for now here just in case
			
			Processor.OnUpdateTimestamps += BelvaviaClient.UpdateTimestamps;
			
			// Copies each stored harvestable flag into its _cl field, the same fields
			// CheckAdherence sets.
			foreach (string key in DataStorage.db["user_game_world_characters"].GetKeys()) {
				bool harv = DataStorage.db["user_game_world_characters"][key].Get<bool>("harvestable");
				DataStorage.db["user_game_world_characters"][key].Set("harvestable_cl", harv);
				harv = DataStorage.db["user_game_world_characters"][key].Get<bool>("harvestable_pet");
				DataStorage.db["user_game_world_characters"][key].Set("harvestable_pet_cl", harv);
			}
			foreach (string key in DataStorage.db["user_game_world_placeables"].GetKeys()) {
				bool harv = DataStorage.db["user_game_world_placeables"][key].Get<bool>("harvestable");
				DataStorage.db["user_game_world_placeables"][key].Set("harvestable_cl", harv);
			}
			BelvaviaClient.CheckTimestamps();
		}
	}
	
	void ShowEula(bool skipStudy) {
		this.skipStudy = skipStudy;
		// The email is checked only on the sign-up path; skipping goes straight to the EULA.
		if (!skipStudy && (string.IsNullOrEmpty (EmailField.text.Trim ()) || !RegexUtilities.IsValidEmail(EmailField.text.Trim ()))) {
			MenuManager.Ins.ShowMessage("Login Problem!", "Please enter an email address!", null, false);
		} else {
			EULAPanel.BringIn();
		}
	}
	
	void SignIn() {
		Request req = new Request(Config.login_url, false); // HACK: don't want to allow offline login for now, so don't save
		if(!skipStudy) {
			req.Add("email", EmailField.text.Trim());
			req.Add("allowed_to_contact_via_email", (!CheckboxEULA.isChecked).ToString().ToLower()); // reversed
			req.Add("allowed_to_contact_via_email_about_beta", "true");
		}
		req.Add("game", "true");
		
		MenuManager.Ins.SendMessage("OnDisable");
		
		MenuManager.Ins.ForceShowSpinner();
		
		// Reset to 0 so UpdateTimestamps fetches every outdated key for this session;
		// WaitForGameReady sets it back to 1.
		PlayerPrefs.SetInt("LoggedIn", 0);
		
		bool success = JSONClient.SendRequest(req, (response, obj) => {
			if(obj.Has("error")) {
				MenuManager.Ins.HideSpinner();
				MenuManager.Ins.ShowMessage("Login Problem!", "Could not register email address!", null, false);
				MenuManager.Ins.SendMessage("Awake");
			} else {
				// save the signed request
				DataStorage.db["user"].Set("signed_request", obj["data"].Get<string>("signed_request"));
				JSONClient.signedRequest = obj["data"].Get<string>("signed_request");
				PlayerPrefs.SetString("signed_request", JSONClient.signedRequest); // Should be able to load from DataStorage.db["user"], but for now here 
				
				Processor.OnUpdateTimestamps += BelvaviaClient.UpdateTimestamps;							
				BelvaviaClient.CheckTimestamps();
			}
		});
		if(!success) { // No internet connection, give a warning that they must be connected
			MenuManager.Ins.ShowMessage("Login Problem!", "Make sure you are connected to the internet!", null, false);
			MenuManager.Ins.SendMessage("Awake");
		}

		// The EULA panel is dismissed whatever the outcome; the reply is handled later.
		EULAPanel.Dismiss();
	}
	
	/// <summary>
	/// Unsubscribes itself so it runs once even though onUserReady may fire repeatedly.
	/// </summary>
	public void userLoaded()
	{	
		BelvaviaClient.userLoaded = true;
		BelvaviaClient.onUserReady -= userLoaded;
		BelvaviaClient.CheckVersion();

		StartCoroutine(WaitForGameReady());
	}
	
	public IEnumerator WaitForGameReady()
	{
		// Waits frame by frame until no timestamp fetch is in flight, so the level loads with
		// updated data.
		while(BelvaviaClient.updateInProgress) 
			yield return null;
		
		// Process Invoke URLs and trigger any screens that should appear from the current state of the database/startup screens
		BelvaviaClient.HandleStartup();

		// Existing startup screens turn off the video; with none, the welcome panel is added with
		// newUser set from isNewUser.
		if(BelvaviaClient.StartupScreens.Count > 0)
		{
			BelvaviaClient.showVideo = false;
		}

		else
		{
			Dictionary<string, string> newDict = new Dictionary<string, string>();
			newDict.Add("newUser",isNewUser.ToString());
			AyLog.Log(newDict["newUser"]);
			BelvaviaClient.AddStartupScreen(0,true,"[Panel] Welcome Back",newDict);
		}

		// Start more data creation here so that the loading panel gets some time to be seen
		StartCoroutine(PreloadMapImages());
		
		while (!imagesReady) {
			yield return null;
		}

		SmashPinataMenu.CountPinatas();
		
		PlayerPrefs.SetInt("LoggedIn", 1);
		
		Application.LoadLevel(1);
	}
	
	public void Register()
	{
		pm.BringIn("[Panel] Loading");
		
		JSObject registerRequestParams = new JSObject();
		registerRequestParams.Set("username", SystemInfo.deviceName);
		
		BelvaviaClient.InitializeDevice(registerRequestParams, (resp, data) => {
			if(!data.Has("error")) {
				BelvaviaClient.CheckTimestamps();
			}
		});
	}
	
	// In case the app restarts for some reason, just restart
	void OnApplicationResume() {
		// Reloads the current level, which restarts this startup flow; InitApp does nothing on the
		// second run.
		Application.LoadLevel(Application.loadedLevel);
	}
	
	void OnApplicationPause(bool pause) {
		if(pause) { // leaving app
			if(pm && pm.CurrentPanel) {
				JSObject logParams = new JSObject();
				logParams.Set("object_type", "view");
				logParams.Set("object_name", pm.CurrentPanel.name);
				logParams.Set("time", System.DateTime.UtcNow);
			}
		}
	}

	void log(string message) {
		LantabexLogger.Log("[Init] " + message);
	}
	
	void Update()
	{
		// While no device token is known, UpdateToken is called each frame once the user is
		// loaded; before that, the updateToken handler is registered only once.
		if( BelvaviaClient.deviceToken == null )
		{
			if(BelvaviaClient.userLoaded) 
			{
				BelvaviaClient.UpdateToken();
			}
			else if(updateToken == null)
			{
				updateToken = delegate(){
					BelvaviaClient.onUserReady -= updateToken;
					BelvaviaClient.UpdateToken();
				};
				BelvaviaClient.onUserReady += updateToken;
			}
		}
	}
	
	public static void OnNoInternet()
	{
		GenericDialog.ins.BringIn();
		GenericDialog.ins.SetTitle("Connection Lost");
		GenericDialog.ins.SetDescriptionAndImage(LDB.Text("NoInternetConnection", string.Empty, true, 30));
		GenericDialog.ins.SetButtonText("OK", "Cancel");
	}
	
	/// <summary>
	/// Waits one frame and then marks images ready, which WaitForGameReady polls.
	/// </summary>
	IEnumerator PreloadMapImages()
	{
		yield return null;
		imagesReady = true;
	}
}
