/*
 * Launches minigame panels by ID and returns to the panel shown before. LaunchGame finds the panel
 * name in MinigameList, remembers the current panel in lastPanel and shows the game panel. An
 * optional method name is sent to that panel once it has come in. QuitGame shows lastPanel again,
 * and SetLastPanelToHouse redirects that return to the most advanced unlocked house.
 */
using UnityEngine;
using System.Collections.Generic;

public class MinigameManager : MonoBehaviour
{
    public static MinigameManager ins;

    #region highlights lists

    public List<Minigame> MinigameList = new List<Minigame>();


    [System.Serializable]
    public class Minigame
    {
        public string ID;
        public UIPanel GamePanel;
    }

    #endregion

    string lastPanel;

    /// <summary>
    /// Method name waiting for the panel's bring-in callback; it is cleared after one use.
    /// </summary>
    string lastMethodToCall = string.Empty;
    string lastGamePanel = string.Empty;

	// Use this for initialization
	void Awake() {
        ins = this;
    }

    public void LaunchGame(string game, string startMethod = null) {

        string panel = string.Empty;

        foreach (Minigame mg in MinigameList) {
            if (mg.ID == game) {
                // The first matching ID wins, and the panel is addressed by its GameObject name.
                panel = mg.GamePanel.name;
                break;
            }
        }

        if (!string.IsNullOrEmpty(panel)) {
            // With no current panel, lastPanel keeps its earlier value.
            if (MenuManager.Ins.PanelManager.CurrentPanel != null) {
                lastPanel = MenuManager.Ins.PanelManager.CurrentPanel.name;
            }

            launchGame(panel, startMethod);
        } else {
            AyLog.LogError("Minigame " + game + " does not exist!");
        }
    }

    
    public void QuitGame() {
        // Reuses launchGame with no start method to show the remembered panel.
        launchGame(lastPanel);
    }

    public void SetLastPanelToHouse() {
        if (lastPanel == "[Panel] Inside House") return;

        // Picks the unlocked stage with the highest integer sort_value; for example, unlocked
        // stages with sort values 3 and 7 pick the one with 7. If none is unlocked,
        // FloorMenu.stageid becomes empty.
        int mostProgessedHouseSortID = -1;
        string mostProgressedHouseID = string.Empty;
        foreach (string stageId in DataStorage.db["game_world_stages"].GetKeys()) {
            int sortid = int.Parse(DataStorage.db["game_world_stages"][stageId].Get<string>("sort_value"));
            if (DataStorage.db["user_game_world_stages"][stageId].Get<string>("progress") == "unlocked" && sortid > mostProgessedHouseSortID) {
                mostProgessedHouseSortID = sortid;
                mostProgressedHouseID = stageId;
            }
        }
        FloorMenu.stageid = mostProgressedHouseID;

        lastPanel = "[Panel] Inside House";
    }

    void launchGame(string gamePanel, string startMethod = null) {

        lastGamePanel = gamePanel;

        System.GC.Collect();
        MenuManager.Ins.ShowPanel(gamePanel, gameBroughtIn);

        // Stored for gameBroughtIn, which delivers it once the panel has come in.
        if (!string.IsNullOrEmpty(startMethod)) lastMethodToCall = startMethod;
    }

    void gameBroughtIn(UIPanel p) {
        if (!string.IsNullOrEmpty(lastMethodToCall)) {
            PinataMenu.ins.showCollectionPanelOnEnter = false;
            // DontRequireReceiver makes a panel without that method ignore the message instead of
            // logging an error.
            MenuManager.Ins.PanelManager.GetPanel(lastGamePanel).SendMessage(lastMethodToCall, SendMessageOptions.DontRequireReceiver);
            lastMethodToCall = string.Empty;
        }
    }
}
