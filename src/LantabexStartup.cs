/*
 * Startup controller that restores the saved signed request, finds the panel manager and, after a
 * short delay, shows or hides the bottom menu. ShowNextScreen takes the queued startup screens
 * from BelvaviaClient one at a time, last first, and falls back to the buy panel. On resume it
 * clears the badge and checks timestamps before showing the next screen. Update and pause send
 * view analytics that include the time spent on each panel.
 */
using UnityEngine;
using System.Collections;
using System;

public class LantabexStartup : MonoBehaviour {

    /// <summary>
    /// Static so that ShowNextScreen can use it; it stays null until Start runs.
    /// </summary>
    public static UIPanelManager pm;
    public MenuManager mm;
    public Camera SnapshotCam;

    private DateTime pageLoadedTime = DateTime.Now;
    private string currentPage;

    // Use this for initialization
	void Start () {
        if (PlayerPrefs.HasKey("signed_request"))
            JSONClient.signedRequest = PlayerPrefs.GetString("signed_request");

        pm = GameObject.Find("[PanelManager] SmallThings").GetComponent<UIPanelManager>();
        Invoke("Startup", 0.1f);
	}

    void Startup() {
        // A zero rect gives the snapshot camera no screen area.
        SnapshotCam.rect = new Rect(0, 0, 0, 0);

        if (BelvaviaClient.showMenu) {
            mm.ShowBottomMenu();
        } else {
            mm.HideBottomMenu();
        }
    }

    public static void ShowNextScreen(bool moveIfNone = false) {
        if (BelvaviaClient.StartupScreens.Count > 0) {
            AyLog.Log("Show next startup panel!");
            // Takes the last entry so RemoveAt does not shift the list, which means screens appear
            // in the reverse of the order they were added.
            int index = BelvaviaClient.StartupScreens.Count - 1;
            pm.BringInImmediate(BelvaviaClient.StartupScreens[index].panelToLoad);
            AyLog.LogWarning("" + BelvaviaClient.StartupScreens[index].parameters.Count);
            // Passes the screen's parameters to the new panel's InvokeStartup, if the panel has
            // one.
            pm.CurrentPanel.SendMessage("InvokeStartup", BelvaviaClient.StartupScreens[index].parameters, SendMessageOptions.DontRequireReceiver);
            BelvaviaClient.StartupScreens.RemoveAt(index);
        } else if (pm.CurrentPanel == null || moveIfNone) {
            MenuManager.Ins.ShowBottomMenu();
            MenuManager.Ins.ShowPanel("[Panel] Buy Zwonk");
        }
    }

    void OnApplicationPause(bool pause) {

        Debug.Log("*** Pause App ***");
    
        // Resume work needs a loaded user, so resuming before that does nothing.
        if (!pause && BelvaviaClient.userLoaded) { // App is resuming from sleep

            BelvaviaUtil.clearBadge();
            AyLog.Log("Application Resume");

            // Get notifications
            BelvaviaClient.CheckTimestamps(
                delegate(string res, JSObject data) {
                    BelvaviaClient.HandleStartup();
                    ShowNextScreen();
                }
            );

        } else if (pause) { // Func pauses app

            AyLog.Log("Application Pause");

            // note, close for current page
            if(currentPage != null){
                    JSObject obj    = new JSObject();
                        obj.Set("object_type", "view");
                        obj.Set("object_name", currentPage);
                        obj.Set("time", DateTime.UtcNow);
                if(!Config.isOfflineBuild)
                    Analytics.SendRequest("close", obj);
            }
        }
    }

    void Update() {
        if(!Config.isOfflineBuild && pm && pm.CurrentPanel)
        if(currentPage == null || currentPage != pm.CurrentPanel.name){
            if(currentPage != null){
                AyLog.Log("Queue analytics request for pageview");
                int timeOnPage      = (int)(DateTime.Now - pageLoadedTime).TotalSeconds;
                JSObject obj        = new JSObject();
                JSObject data       = new JSObject();
                    obj.Set("object_type", "view");
                    obj.Set("object_name", currentPage);
                    obj.Set("time", DateTime.UtcNow);
                    data.Set("timeOnPage", timeOnPage);
                        obj.Set("metadata", data);
                    Analytics.QueueRequest("page_view", obj);
            }
            currentPage = pm.CurrentPanel.name;
            pageLoadedTime = DateTime.Now;
        }
    }

    public void playVideo() {
    
    }
    
    void log(string message) {
        LantabexLogger.Log("[LantabexStartup] "+message);
    }
}
