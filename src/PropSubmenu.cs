/*
 * Pops up a mutate button beside a prop. Show attaches the submenu to the prop's parent above the
 * prop and treats the prop's name as a placeable id. SetupButtons looks for a recipe producing
 * that placeable which the user has "available" and wires the button to open CraftMenu for it;
 * otherwise the submenu hides. Hide detaches and deactivates the submenu and parks it at
 * BelvaviaUtil.NIRVANA.
 */
using System;
using UnityEngine;

public class PropSubmenu : MonoBehaviour {
	
	public delegate void UpdatePropDelegate(string s);
	public delegate void BoughtPropDelegate(string recipe_id, string[] item_ids);
	
	public UIButton mutateBtn;
	
	string prop_id;
	readonly DateTime zeroTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);

	public void Show(Transform prop, CraftMenu.UnlockedProp unlockDel, CraftMenu.BuyItem buyDel) {
		transform.parent = prop.parent;
		// The x position follows the prop, the height is 0.2 of the prop's y scale, and z is fixed
		// at -115.
		transform.localPosition = new Vector3(prop.localPosition.x, prop.localScale.y * 0.2f, -115);
		
		gameObject.SetActiveRecursively(true);
		
		prop_id = prop.name;
		
		if(!DataStorage.db["game_world_placeables"].Has(prop_id)) {
			AyLog.LogWarning("[propsubmenu] " + prop_id + " not found in placeables!");
			Hide();
			return;
		}
		
		SetupButtons(prop, unlockDel, buyDel);
	}
	
	public void Hide() {
		transform.parent = null;
		transform.position = BelvaviaUtil.NIRVANA;
		
		gameObject.SetActiveRecursively(false);
	}
	
	void SetupButtons(Transform prop, CraftMenu.UnlockedProp unlockDel, CraftMenu.BuyItem buyDel) {
		JSObject recipeGroups = DataStorage.db["game_world_recipes"];
		foreach(string rec in recipeGroups.GetKeys()) {
			if (recipeGroups[rec].Get<string>("recipe_result_id") == prop_id) { 
				if (DataStorage.db["user_game_world_recipes"][rec].Get<string>("progress") == "available") {
					// Assigning with = replaces any handler from an earlier Show, so the button
					// only opens the current recipe.
					UIEventListener.Get(mutateBtn.gameObject).onClick = (GameObject go) => { OnClickMutate(rec, prop, unlockDel, buyDel); };
					return;
				}
			}
		}
		
		Hide();
		
	}
	
	void OnClickMinigame(string id) {
		MinigameManager.ins.LaunchGame(DataStorage.db["game_world_placeables"][prop_id].Get<string>("minigame"), null);
		
		Hide();
	}
	
	void OnClickMutate(string id, Transform prop, CraftMenu.UnlockedProp unlockDel, CraftMenu.BuyItem buyDel) {
		// The caller's delegates are subscribed on CraftMenu before it opens for the recipe id.
		CraftMenu.ins.onUnlockedProp += unlockDel;
		CraftMenu.ins.onBuyItem += buyDel;
		CraftMenu.ins.BringIn(id, prop);
		Hide();
	}
	
	int ConvertToUnixTime(DateTime utctime) {
		// Seconds since the Unix epoch, truncated to an int.
		return (int)(utctime - zeroTime).TotalSeconds;
	}
}
