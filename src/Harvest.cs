/*
 * Groups harvest actions into one batch_harvest server request. AddHarvestTarget queues an id with
 * its type and amount and restarts a one-second timer, so a burst of taps goes out together once
 * tapping stops. Initialise must run first, to create the object that hosts that timer. While a
 * request is out, requestSent blocks new sends. The response callback clears the sent keys,
 * updates local harvestable flags, rolls back the displayed zoom on error, and sends again if more
 * targets were queued meanwhile.
 */
using UnityEngine;
using System.Collections;

public static class Harvest {

    static MonoBehaviour mb;
    static bool requestSent = false;
    /// <summary>
    /// Pending targets keyed by id; an entry is removed by setting it to null once its request is
    /// answered.
    /// </summary>
    static JSObject param = new JSObject();

    public static void Initialise() {
        mb = new GameObject("[batch_harvest]").AddComponent<AyUtil.DummyBehaviour>();
    }

    static IEnumerator RequestDelay() {
        yield return new WaitForSeconds(1f);
        SendRequest();
    }
    
    public static void AddHarvestTarget(string id, string type, int amount) {
        // Each call cancels the previous delay. For example, adds at 0.0 s, 0.5 s and 0.9 s are
        // sent together at about 1.9 s.
        mb.StopAllCoroutines();
        mb.StartCoroutine(RequestDelay());

        if (param == null) param = new JSObject();
        // A duplicate id is ignored, but the timer has already been restarted.
        if (param.Has(id)) {
            AyLog.LogWarning("batch harvest already contains key \"" + id + "\"! ignoring duplicate");
            return;
        }

        param[id].Set("type", type);
        param[id].Set("amount", amount);
    }

    public delegate void OnResponseReceived(JSObject obj);

    public static void SendRequest(OnResponseReceived orr = null) {
        if (requestSent || param == null || param.length == 0) return;

        ICollection sent = param.GetKeys();
        Request r = new Request("batch_harvest", true);
        r.Add("items_json", param.ToJSON());

        bool callbackSuccess = JSONClient.SendRequest(r, new Callback(delegate(string response, JSObject obj) {
            AyLog.Log("[batch_harvest] " + response);
            requestSent = false;

            int newzoom = 0;
            foreach (string key in sent) {

                // The amounts are totalled so an error can subtract them from the displayed zoom.
                newzoom += param[key].Get<int>("amount");
                string typePath = "user_game_world_" + param[key].Get<string>("type").ToLower() + "s";
                // Ids containing pet use the pet flag names. Only the part before the first comma
                // is the database key; for example, key "7,x" maps to record "7".
                string harvestType = (key.Contains("pet")) ? "harvestable_pet" : "harvestable";

                if (obj.Has("error")) {
                    // On error the item keeps its harvestable flag and gets the _cl flag set; on
                    // success both are cleared.
                    DataStorage.db[typePath][key.Split(',')[0]].Set(harvestType + "_cl", true);
                } else {
                    DataStorage.db[typePath][key.Split(',')[0]].Set(harvestType, false);
                    DataStorage.db[typePath][key.Split(',')[0]].Set(harvestType + "_cl", false);
                }
            }

            if (obj.Has("error")) {
                AyLog.LogError("batch_harvest error: " + obj["error"].ToJSON());
                MenuManager.Ins.ShowMessage("Server Error", LDB.Text("NoInternetConnection", "", true, 30));
                CurrencyHeader.ins.UpdateManually(CurrencyHeader.ins.DisplayBeanz, CurrencyHeader.ins.DisplayZoom - newzoom);
            }

            foreach (string key in sent) param[key] = null;

            CurrencyHeader.ins.Refresh(false);
            // AutoUpdate resumes only when nothing else is queued.
            if (param.length == 0) CurrencyHeader.ins.AutoUpdate = true;
            if (orr != null) orr(obj);
            if (param.length > 0) SendRequest();
        }));        

        // When JSONClient.SendRequest returns true, the items are marked not harvestable at once,
        // without waiting for the reply.
        if (callbackSuccess) {
            foreach (string key in sent) {
                string typePath = "user_game_world_" + param[key].Get<string>("type").ToLower() + "s";
                string harvestType = (key.Contains("pet")) ? "harvestable_pet" : "harvestable";
                DataStorage.db[typePath][key.Split(',')[0]].Set(harvestType, false);
            }
        }
        requestSent = true;
    }
}
