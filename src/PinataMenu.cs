/*
 * Drives the pinata shop screen. When its transition panel finishes entering, init can bring in
 * the collection panel, then builds one PinataCollection page per non-hidden stage into a scroll
 * list and snapshots the currency. Pages and pinatas reach the menu through the static ins.
 * collectionsToLoad tells the pages how many of them must report loaded before input is released.
 * The arrow buttons and item snapping keep the arrow states and the group label in step with the
 * nearest page. The mode controls the footer, close button and collection panel, and NextPinata
 * switches to SMASH and hands control to SmashPinataMenu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PinataMenu : MonoBehaviour {
	
	public enum PinataMode {
		BUY,
		PLAY,
		SMASH
	}
	
	/// <summary>
	/// Set in Awake, so it holds the most recently awakened menu.
	/// </summary>
	public static PinataMenu ins;
	public UITransitionPanel CollectionPanel;
	public UIButton BuyPinatasButton;
	public PinataCollection PinataPagePrefab;
	public UIScrollList PinataScrollList;
	public UIButton LeftArrow, RightArrow;
	public UILabel GroupText;
	PinataMode currentMode;
	public int tempBeanz, tempZoom;
	public UIButton CloseButton;
	
	public int collectionsToLoad {get; private set;}
	
	[HideInInspector]
	public bool showCollectionPanelOnEnter = true; // True if should show collection panel
	
	void Awake() {
		ins = this;
		
		UITransitionPanel trans = GetComponent<UITransitionPanel>();
		trans.AddEnterCompletedDelegate(init);
		
		// A fully transparent disabled colour makes an arrow disappear when it is disabled at the
		// first or last page.
		Color c = new Color(0.0f, 0.0f, 0.0f, 0.0f);
		LeftArrow.disabledColor = c;
		UIEventListener.Get(LeftArrow.gameObject).onClick += (GameObject go) => { ScrollLeft(); };
		RightArrow.disabledColor = c;
		UIEventListener.Get(RightArrow.gameObject).onClick += (GameObject go) => { ScrollRight(); };
		UIEventListener.Get(CloseButton.gameObject).onClick += (GameObject go) => { ExitGame(); };
		
		// Swipes that settle on a page update the arrows and the label the same way the arrow
		// buttons do.
		PinataScrollList.AddItemSnappedDelegate((GameObject item) => {
			UpdateButtonVisibility();
			UpdateGroupText();
		});
	}
	
	void ScrollLeft() {
		if (PinataScrollList.Count > 0) {
			// Does nothing on the first page, so the index never goes below zero.
			if (PinataScrollList.nearestItemIndex > 0) {
				PinataScrollList.ScrollListToIndex(PinataScrollList.nearestItemIndex - 1, 0.5f);
				UpdateButtonVisibility();
				UpdateGroupText();
			}
		}
	}
	
	void ScrollRight() {
		if (PinataScrollList.Count > 0) {
			// Does nothing on the last page, so the index never passes Count - 1.
			if (PinataScrollList.nearestItemIndex < PinataScrollList.Count - 1) {
				PinataScrollList.ScrollListToIndex(PinataScrollList.nearestItemIndex + 1, 0.5f);
				UpdateButtonVisibility();
				UpdateGroupText();
			}
		}
	}

	void UpdateGroupText() {
		GameObject page = PinataScrollList.GetItem(PinataScrollList.nearestItemIndex);
		if (page == null) { return; }
		string stageID = page.GetComponent<PinataCollection>().stage_id;
		// The label reads as the stage title plus a 1-based position, e.g. the second of five
		// pages shows "title 2/5".
		GroupText.text = DataStorage.db["game_world_stages"][stageID].Get<string>("title") + " " + (PinataScrollList.nearestItemIndex + 1) + "/" + PinataScrollList.Count;
	}	
	
	public void ExitGame() {
		// The close button is ignored while a tutorial is active.
		if (TutorialSystem.ins.isActive) {
			return;
		}

		// Resets collectionsToLoad and the shared numLoaded so that a later visit counts its pages
		// from scratch.
		collectionsToLoad = -1;
		PinataCollection.numLoaded = 0;
		CollectionPanel.Dismiss();
		MinigameManager.ins.SetLastPanelToHouse();
		MinigameManager.ins.QuitGame();
	}
	
	void OnDisable () {
		
		FooterMenu.ins.SetMenuButtonState(true);

		// Leaving the menu cancels outstanding bundle requests, clears the pages and restores the
		// footer and currency header.
		AySingleton<MMAssetBundleLoader>.instance.CancelAll();
			
		PinataScrollList.ClearList(true);
		CurrencyHeader.ins.AutoUpdate = true;
		CurrencyHeader.ins.Refresh();
	}
	
	public void CheckCurrency() {
		tempBeanz = CurrencyHeader.ins.DisplayBeanz;
		tempZoom = CurrencyHeader.ins.DisplayZoom;
	}
	
	void init(UIPanel p) {
		// Skipping the panel applies to one entry only, because the flag is set back to true right
		// after.
		if (showCollectionPanelOnEnter) {
			CollectionPanel.BringIn();
			updatePinataStatus();
		}
		createCollectionPages();
		showCollectionPanelOnEnter = true;
		
		CheckCurrency();
	}
	
	void createCollectionPages () {
		// Get stage data
		JSObject ss = DataStorage.db["game_world_stages"];
		JSObject uss = DataStorage.db["user_game_world_stages"];
		
		// Put pinata shelves into list
		List<JSObject> stageList = new List<JSObject>();
		
		// Counters for the page label
		int counter = 1;
		// Counts user stages that are not hidden. It becomes the total in the
		// "counter/uss_counter" string passed to each page.
		int uss_counter = 0;
		
		foreach (string key in ss.GetKeys()) {
			if (ss[key] != null && ss[key].Has("id") && ss[key] is JSObject) {
				AyLog.Log("Add Stage " + ss[key].Get<string>("id"));
				stageList.Add(ss[key]);
			}
		}
		
		// Sort pinata shelves by sort value
		stageList.Sort((o1, o2) => {
			return o1.Get<string>("sort_value").CompareTo(o2.Get<string>("sort_value"));
		});

		// Create counter for shelves not hidden
		foreach (string uss_key in uss.GetKeys()) {
			// User stages without a progress field are not counted.
			if (uss[uss_key].Has("progress") && uss[uss_key].Get<string>("progress") != "hidden") {
				uss_counter++;
			}
		}
		
		// Check pinata shelf in order
		foreach(JSObject stage in stageList) {
			
			PinataCollection page;

			//only show stages that are not hidden
			if(uss[stage.Get<string>("id")].Get<string>("progress") != "hidden") {
				page = Instantiate(PinataPagePrefab) as PinataCollection;
				page.SetupPage(counter + "/" + uss_counter, stage, CollectionPanel);
				PinataScrollList.AddItem(page.gameObject);
				counter++;
			}
		}

		// counter starts at 1 and grows once per page, so three pages leave it at 4 and
		// collectionsToLoad at 3.
		collectionsToLoad = counter - 1;

		// move the list to start at the last collection.
		if (PinataScrollList.Count != 1) {
			// Calls ScrollRight counter times, which is one more than the page count. Each call
			// stops at the last index, so the list ends on the last page.
			for (int i = 0; i < counter; i++) {
				ScrollRight();
			}
		}
		
		UpdateButtonVisibility();
		UpdateGroupText();
	}
	
	void UpdateButtonVisibility() {
		// Left is enabled away from index 0, and right is enabled before the last index.
		LeftArrow.isEnabled = !(PinataScrollList.nearestItemIndex == 0);
		RightArrow.isEnabled = PinataScrollList.nearestItemIndex < PinataScrollList.Count - 1;
	}
	
	int getCurrentPinataCount() {
		JSObject upinatas = DataStorage.db["user_game_world_pinatas"];
		int counter = 0;		
		foreach(string key in upinatas.GetKeys()) {
			// Adds up quantity across all of the user's pinata records.
			counter += upinatas[key].Get<int>("quantity");
		}
		return counter;
	}
	
	void updatePinataStatus() {
		currentMode = PinataMode.BUY;
		updateInfo();
	}
	
	void updateInfo() {
		switch(currentMode) {
		// BUY, PLAY and any other value share one branch: the footer and close button are enabled
		// and the collection panel comes in.
		case PinataMode.BUY:
		case PinataMode.PLAY:
		default:
			FooterMenu.ins.SetMenuButtonState(true);
			CloseButton.isEnabled = true;
			CollectionPanel.BringIn();
			break;
		// SMASH hides the footer, disables closing and dismisses the collection panel while a
		// pinata is smashed.
		case PinataMode.SMASH:
			FooterMenu.ins.SetMenuButtonState(false);
			CloseButton.isEnabled = false;
			CollectionPanel.Dismiss();
			break;
		}
	}

	public void GoToPlayMode() {
		currentMode = PinataMode.BUY;
		updateInfo();
	}
	
	public void SwitchMode() {
	}
	
	public void NextPinata(string id, bool shouldHavePinata) {
		currentMode = PinataMode.SMASH;
		updateInfo();
		// Hands the chosen pinata to the SmashPinataMenu on the same GameObject after the panel is
		// dismissed.
		GetComponent<SmashPinataMenu>().DetermineNextPinata(id);
		FooterMenu.ins.SetMenuButtonState(false);
	}
	
	public void CheckNextPinata() {
		// Refreshes the currency snapshot used by the pinatas' affordability checks, then returns
		// to BUY.
		CheckCurrency();
		updatePinataStatus();
	}
}
