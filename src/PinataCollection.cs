/*
 * Builds one shelf page of pinatas for a stage. SetupPage picks the stage's buyable pinatas from
 * the game data, sorts them by sort_value and spawns a PinataObject under the grid for each one.
 * It then requests the stage's asset bundle, and when the bundle arrives setPinataImages loads
 * each pinata's image. Each page counts itself into the static numLoaded once its images are set,
 * or at once when it has no bundle. The page that reaches PinataMenu.collectionsToLoad unblocks
 * input and hides the spinner. Pinatas refresh when the collection panel finishes entering and
 * whenever Processor reports a finished process.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PinataCollection : MonoBehaviour {

	public PinataObject PinataPrefab;
	public List<PinataObject> Pinatas;
	public string stage_id {get; private set;}
	public UIGrid Grid;

	/// <summary>
	/// Static, so it is shared by every page. It counts pages that have finished loading, and
	/// PinataMenu.ExitGame resets it to zero.
	/// </summary>
	public static int numLoaded = 0;
	
	AssetBundle bundle;
	public AssetBundle Bundle {
		get {
			return bundle;
		}
	}

	UITransitionPanel myPanel;
	Vector3 oldBuyBtnPos, oldPlayBtnPos;
	List<string> winOnlyIDs;
	/// <summary>
	/// Parallel to winOnlyIDs, one entry per id in the same order: true when the user's placeable
	/// with that id has progress "purchased".
	/// </summary>
	List<bool> alreadyUnlocked = new List<bool>();
	bool hasDelegate;
	/// <summary>
	/// Kept so that OnDestroy can remove the same delegate instance that Start registered.
	/// </summary>
	UITransitionPanel.TransitionCompleteDelegate refreshOnEnter;
	
	void Start() {
		// The lambda is stored in refreshOnEnter as it is registered, which is what lets OnDestroy
		// unregister it.
		PinataMenu.ins.CollectionPanel.AddEnterCompletedDelegate(refreshOnEnter = (panel) => {RefreshPinatas(); });
		// hasDelegate keeps refreshItems from being added more than once, and this step is skipped
		// when no SmashPinataMenu exists yet.
		if (!hasDelegate && SmashPinataMenu.ins != null) {
			hasDelegate = true;
			SmashPinataMenu.ins.GetComponent<PinataMenu>().CollectionPanel.AddEnterCompletedDelegate(refreshItems);
		}
		Processor.OnProcessFinished += RefreshPinatas;
	}
	
	void OnDisable() {
		Processor.OnProcessFinished -= RefreshPinatas;
		if (SmashPinataMenu.ins == null) {
			return;
		}
		SmashPinataMenu.ins.GetComponent<PinataMenu>().CollectionPanel.RemoveEnterCompleteDelegate(refreshItems);
	}
	
	void OnDestroy() {
		// Removes the stored lambda from the same collection panel it was added to in Start.
		PinataMenu.ins.CollectionPanel.RemoveEnterCompleteDelegate(refreshOnEnter);
	}
	
	void RefreshPinatas() {
		foreach (PinataObject io in Pinatas) {
			io.Refresh();
		}
	}
	
	public void SetupPage(string counter, JSObject stage, UITransitionPanel mainPanel) {
		winOnlyIDs = null;
		stage_id = stage.Get<string>("id");
		
		JSObject pinatas = DataStorage.db["game_world_pinatas"];
		
		List<JSObject> pinataList = new List<JSObject>();
		
		foreach(string key in pinatas.GetKeys()) {
			if(pinatas[key] != null && pinatas[key] is JSObject) {
				
				pinataList.Add(pinatas[key]);
			}
			
		}
		
		// Sort pinatas by sort value
		pinataList.Sort((o1, o2) => {
			return o1.Get<string>("sort_value").CompareTo(o2.Get<string>("sort_value"));
		});
		
		// Check pinata in order
		foreach(JSObject jo in pinataList) {
			if(jo.Get<bool>("can_buy") && jo.Get<string>("stage_id") == stage.Get<string>("id")) {
				// winOnlyIDs is filled only from the pay table of the first matching pinata,
				// because after that it is no longer null.
				if(winOnlyIDs == null) {
					winOnlyIDs = new List<string>();
					// Populate win only ids
					JSObject payTable = jo["pay_table"];
					foreach(string entry in payTable.GetKeys()) {
						foreach(string pt_key in payTable[entry].GetKeys()) {
							// Only pay-table entries whose is_item is "1" count. Their payout
							// value is used as a placeable id in user_game_world_placeables.
							if(pt_key == "is_item" && payTable[entry].Get<string>(pt_key) == "1") {
								winOnlyIDs.Add(payTable[entry].Get<string>("payout"));
								if(DataStorage.db["user_game_world_placeables"][payTable[entry].Get<string>("payout")] != null && DataStorage.db["user_game_world_placeables"][payTable[entry].Get<string>("payout")].Has("progress") && DataStorage.db["user_game_world_placeables"][payTable[entry].Get<string>("payout")].Get<string>("progress") == "purchased") {
									alreadyUnlocked.Add(true);
								} else {
									alreadyUnlocked.Add(false);
								}
							}
						}
					}
				}
				
				// NGUITools.AddChild instantiates the prefab as a child of the grid, so the grid
				// lays out the new pinatas in sorted order.
				PinataObject newPinata = NGUITools.AddChild(Grid.gameObject, PinataPrefab.gameObject).GetComponent<PinataObject>();
				newPinata.SetupPinata(jo.Get<string>("id"));
				Pinatas.Add(newPinata);
			}
		}

		// The callback runs once the bundle request completes. It also hands the bundle to
		// SmashPinataMenu so the smash screen can use it.
		AssetBundleLoader<MMAssetBundleLoader.AssetType, MMAssetBundleLoader>.Callback doneCallback = (ab, type, id) => {
			bundle = ab;
			SmashPinataMenu.ins.curBundle = bundle;
			// When the bundle is null or this component is disabled, no images load, and the page
			// counts itself as loaded right here.
			if (bundle != null && enabled) { // Only run the co-routine if there is a bundle to load from
				StartCoroutine(setPinataImages());
			} else if (++numLoaded >= PinataMenu.ins.collectionsToLoad) { // A page without its bundle counts as loaded
				UIManager.instance.blockInput = false;
				MenuManager.Ins.HideSpinner();
			}
		};
		
		AySingleton<MMAssetBundleLoader>.instance.GetBundle(MMAssetBundleLoader.AssetType.PINATA_SHELF, stage.Get<string>("id"), doneCallback, false);
	}
	
	IEnumerator setPinataImages() {
		if (bundle == null) {
			yield break;
		}
		
		// A pinata whose prefab is missing from the bundle is skipped, so its loading spinner
		// stays visible.
		foreach(PinataObject p in Pinatas) {	
			if(p == null) {
				AyLog.LogWarning("Pinata is null!");
			} else {
				GameObject gO = bundle.Load(p.ID) as GameObject;
				if(gO == null) {
					AyLog.LogWarning("Pinata " + p.ID + " does not exist or stage is not active anymore!");
					continue;
				}
				p.SetPinataImage(Instantiate(gO) as GameObject);
			}
		}
		
		if (winOnlyIDs == null){ 
			AyLog.LogWarning("Win only id's is empty!");
			yield return null; 
		}
		
		// Check if all pinata pages loaded
		yield return null;
		if (++numLoaded >= PinataMenu.ins.collectionsToLoad){
			UIManager.instance.blockInput = false;
			MenuManager.Ins.HideSpinner();
		}
	}
	
	void refreshItems(UITransitionPanel p) {
		if (winOnlyIDs == null) { return; }
	}
	
	
	IEnumerator flashIcon(Transform target) {
		// scale
		float timer = 0;
		float scaleSpeed = 3;
		Vector3 targetScale = target.localScale;
		// Grows to three times the size and back. At scaleSpeed 3, each half lasts about a third
		// of a second.
		Vector3 goalScale = targetScale * 3;
		while(timer < 1.0f) {
			target.localScale = Vector3.Slerp(targetScale, goalScale, timer);
			timer += Time.deltaTime * scaleSpeed;
			yield return null;
		}
		
		timer = 0;
		while(timer < 1.0f) {
			target.localScale = Vector3.Slerp(goalScale, targetScale, timer);
			timer += Time.deltaTime * scaleSpeed;
			yield return null;
		}
	}
	
	public void SwitchMode(PinataMenu.PinataMode mode) {
		// Forwards the mode to every pinata on this page.
		foreach(PinataObject io in Pinatas) {
			io.SetButtonMode(mode);
		}
	}
	
	
	public void BuyOrPlay() {
		PinataMenu.ins.SwitchMode();
	}
}
