/*
 * Builds the scrolling house map. There is one MapItem per user stage, alternating left and right,
 * then a final locked house that carries the moon. Each time the panel finishes entering,
 * UpdateMap clears the panel history, appends any newly known stages in sort order, marks every
 * item locked or unlocked, and scrolls to the last revealed house. While MapItem images are still
 * loading, LateUpdate keeps input blocked and shows the spinner.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Map : MonoBehaviour {

    public GameObject mapItemPrefab;

    public UIScrollList scroller;

    List<string> loadedstages = new List<string>();

    float hiddenTintMod = 0.55f;
    /// <summary>
    /// Side for the next item, flipped after each added stage so the houses zigzag.
    /// </summary>
    bool left = true;

    public Transform moon;

    void Start() {
        if (DataStorage.db == null) DataStorage.onDatabaseReady += InitialiseMap;
        else InitialiseMap();

        UITransitionPanel panel = GetComponent<UITransitionPanel>();
        panel.AddEnterCompletedDelegate(delegate(UITransitionPanel thispanel) {
            panel.panelManager.ClearHistory();
            UpdateMap();
        });
    }

    void InitialiseMap() {
        foreach (string id in DataStorage.db["user_game_world_stages"].GetKeys()) {
            MapItem item = scroller.AddPrefab(mapItemPrefab).GetComponent<MapItem>();
            item.Setup(id, left, 1f);
            loadedstages.Add(id);
            left = !left;
        }

        MapItem lockedHouse = scroller.AddPrefab(mapItemPrefab).GetComponent<MapItem>();
        lockedHouse.Setup("locked", left, 1f);
        // The locked house was just added, so it is the last item in the scroller.
        Transform lockedHouseT = scroller.GetItem(scroller.Count - 1).transform;

        moon.parent = lockedHouseT;
        // The moon follows the locked house's side: x -140 when it is on the left, 140 otherwise.
        moon.localPosition = new Vector3(left ? -140f : 140f, 90f, 10f);
        UpdateMap();
    }

    private void LateUpdate() {
        if (MapItem.pendingMapItems > 0) {
            UIManager.instance.blockInput = true;
            MenuManager.Ins.ForceShowSpinner();
        }
    }

    void UpdateMap() {
        FakeServer.ins.ValidateData();

        List<string> userstages = new List<string>();
        foreach (string stageid in DataStorage.db["game_world_stages"].GetKeys()) {
            userstages.Add(stageid);
        }

        // Sorts by sort_value parsed as an integer, so 10 comes after 9; a non-numeric value
        // throws.
        userstages = userstages.OrderBy(delegate(string stage) {
            return int.Parse(DataStorage.db["game_world_stages"][stage].Get<string>("sort_value"));
        }).ToList();

        foreach (string stageid in userstages) {
            if (!loadedstages.Contains(stageid)) {
                AyLog.Log("[Map] Found new stage: " + stageid);
                MapItem item = scroller.AddPrefab(mapItemPrefab).GetComponent<MapItem>();
                item.Setup(stageid, left, 1f);
                loadedstages.Add(stageid);
                left = !left;
            }
        }

        int hiddenStages = 0;
        for (int i = 0; i < scroller.Count; i++) {
            MapItem mapitem = scroller.GetItem(i).gameObject.GetComponent<MapItem>();
            string currentStage = mapitem.Stageid;

            // A stage counts as revealed when the user has it and its progress is not hidden.
            if (DataStorage.db["user_game_world_stages"].Has(currentStage) && DataStorage.db["user_game_world_stages"][currentStage].Get<string>("progress") != "hidden") {
                mapitem.SetUnlocked();
            } else {
                mapitem.SetUnlocked(false);
                hiddenStages++;
            }

            // Each hidden stage counted so far scales visibility by 0.55. After two hidden stages
            // the mod is 0.55^2 = 0.3025; the last item always gets 1.
            mapitem.SetVisibilityMod((i == scroller.Count - 1) ? 1f : Mathf.Pow(hiddenTintMod, hiddenStages));
        }
        // Skips the hidden items and the last one. For example, 6 items with 2 hidden scroll to
        // index 3.
        scroller.ScrollListToIndex(scroller.Count - (hiddenStages + 1), 1f);
    }
}
