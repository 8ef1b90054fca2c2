/*
 * Debug menu that lists every public static method of this class as a button and runs the chosen
 * one. Start uses reflection to find those methods, sorts them by name, and fills two-button list
 * items left then right. Each button calls its method with no arguments and then dismisses the
 * menu. Update opens the menu on a four-finger touch or the D key unless Config.production is set.
 * The static methods send cheat requests, reset local state or set CheatMode.
 */
using UnityEngine;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.IO;

/**
 * LantabexDebugTool - A central place to put all your cheats and tools!
 * --
 * 1. Open Menu with a four finger tap (touch on 4 fingers should show the menu)
 * 2. Click in the Menu to close
 * 3. All functions are static -> you can get your stuff by Inspector Link or System.Reflection Trickz! 
 */
public sealed class LantabexDebugTool : MonoBehaviour 
{
	/// <summary>
	/// Set only by ShopCheat; nothing in this class clears it.
	/// </summary>
	public static bool CheatMode = false;

	public UITransitionPanel debugMenu;
	public UIScrollList debugScroller;
	public GameObject debugListItemPrefab;

	public void Show()
	{
		if(!Config.production)
			debugMenu.BringIn();
	}
	
	void Start()
	{
		UIEventListener.Get(debugMenu.transform.Find("[Button] Close").gameObject).onClick += delegate { debugMenu.Dismiss(); };
		
		MethodInfo[] meths = typeof(LantabexDebugTool).GetMethods(BindingFlags.Public | BindingFlags.Static);
		List<MethodInfo> meth = new List<MethodInfo>(meths);
		
		// Compares names character by character over the length of the shorter name.
		meth.Sort(delegate(MethodInfo x, MethodInfo y){
			
			int len = Mathf.Min(x.Name.Length, y.Name.Length);
			for(int i = 0; i < len; i++){
				if(x.Name[i] < y.Name[i])
					return -1;
				if(x.Name[i] > y.Name[i])
					return 1;
			}
			return 0;
		});
		
		GameObject pair = null;
		for(int i = 0; i < meth.Count; i++)
		{
			// An even index creates a new list item and fills its left button, and the next odd
			// index fills the right button of the same item. With 5 methods, the last item has
			// only its left button set.
			if(i % 2 == 0)
				pair = (GameObject)Instantiate(debugListItemPrefab);
			
			UIButton btn = pair.transform.Find("[Button] "+(i % 2 == 0 ? "left" : "right")).GetComponent<UIButton>();
			btn.name = "[Button] "+meth[i].Name;
			btn.transform.Find("[Text] Name").GetComponent<UILabel>().text = meth[i].Name;
			// Copies the index so each click handler captures its own value and not the shared
			// loop variable.
			int localInt = i;
			UIEventListener.Get(btn.gameObject).onClick += delegate(GameObject go){
				
				meth[localInt].Invoke(null, null);
				debugMenu.Dismiss();
			};
			
			if(i % 2 == 0)
				debugScroller.AddItem(pair);
		}
		
		// The menu starts hidden once all the buttons are built.
		debugMenu.Dismiss();
	}
	
	void Update () 
	{
		if(Input.touchCount >= 4 || Input.GetKeyDown(KeyCode.D))
			Show();
	}
	
	public static void TestAnalytics()
	{
		ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.TRACKING, ZALBELIXAnalytics.AnalyticType.BLOOD_GLUCOSE, "234");
	}
	public static void Give_Gold()
	{
		Admin_GiveCurrency("Zoom");
	}
	public static void Give_Beanz()
	{
		Admin_GiveCurrency("Beanz");
	}
	/// <summary>
	/// Being private keeps this method off the button list, and the same holds for Log and
	/// ToggleStage.
	/// </summary>
	private static void Admin_GiveCurrency(string name)
	{
		Log ("adding currency: " + name);
		
		Request request	= new Request("cheat_currency", true);
		request.Add("currency", name);
		
		JSONClient.SendRequest(
			request,
			delegate(string response, JSObject obj)
			{
				Log ("> received response for adding " + name + " :: " + obj["currencies"][name].Get("balance"));
			},
			false
		);
		
	}
	public static void ResetAccount()
	{
		Log ("resetting account..");
		// Clears all saved preferences, the local database and the local JSON file, then loads the
		// Init scene.
		PlayerPrefs.DeleteAll();
		
		Request request	= new Request("reset_account", true);
		
		DataStorage.ResetDB();
		File.Delete(Application.persistentDataPath + "/SmallThings.json");
		Application.LoadLevel("Init");
	}
	private static void Log(string msg)
	{
		LantabexLogger.Log(msg);
	}
	public static void SkipTutorial()
	{
		PlayerPrefs.SetInt("finishedTutorial", 1);
		// Reloads the current scene after setting the flag.
		Application.LoadLevel(Application.loadedLevel);
	}
	
	public static void FakeAdherence()
	{
		Request request			= new Request(Config.url + "/oauth/adherence/award_child.json", true);
		request.Add("signed_request", DataStorage.db["user"].Get<string>("signed_request")); // get signed request from user
		JSONClient.SendRequest(request);
	}
	public static void ViewLogs()
	{
		Logs.Ins.PanelManager.BringIn("[Panel] Logs", UIPanelManager.MENU_DIRECTION.Auto);
	}

	public static void ShopCheat() {
		CheatMode = true;
	}

	public static void ToggleStage2() {
		ToggleStage("2");
	}

	public static void ToggleStage3() {
		ToggleStage("3");
	}

	private static void ToggleStage(string stage) {
		Request request = new Request("cheat_toggle_stage", true);
		request.Add("stage_to_toggle", stage);
		JSONClient.SendRequest(request);
	}

}
