using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The crafting screen: shows a recipe's five ingredients, which of them the user owns and what the
/// others cost, and buys them with beanz (batch_buy_items through BuyUtil). A completed furniture recipe
/// brings its new prop out of the house-props bundle; a completed body-part recipe tells the house.
/// </summary>
public class CraftMenu : MonoBehaviour {
	
	public delegate void UnlockedProp(Transform newprop, Vector3 target);
	public delegate void BuyItem(string recipe_id, string[] item_ids);
	public delegate void UnlockedCharacter(string recipe_id, string recipe_result_id);
	public delegate void TransitionComplete(UIPanelManager.SHOW_MODE mode);
	public delegate void RevealComplete();
	
	public event UnlockedProp onUnlockedProp;
	public event BuyItem onBuyItem;
	public event UnlockedCharacter onUnlockedCharacter;
	public event TransitionComplete onTransitionComplete;
	
	public static CraftMenu ins;
	
	public UITransitionPanel panel;
	public UILabel TitleText;			// how many ingredients are owned, "n/5"
	public UIButton[] ItemButtons;		// one a slot; tap to buy
	public UILabel[] ItemNames;
	public UILabel[] ItemPrices;		// price in beanz, or "Owned"
	public UIButton CloseButton;
	
	public bool Active {
		get;
		private set;
	}
	
	private string recipe;
	private Transform currentProp;
	private List<string> ingredients = new List<string>();
	private string buyingItem;
	
	void Awake() {
		ins = this;
	}
	
	void Start() {
		for (int i = 0; i < ItemButtons.Length; i++) {
			int index = i;
			UIEventListener.Get(ItemButtons[i].gameObject).onClick += delegate(GameObject go) {
				buy(index);
			};
		}
		UIEventListener.Get(CloseButton.gameObject).onClick += delegate(GameObject go) {
			Dismiss(true);
		};
	}
	
	public void BringIn(string recipe_id) {
		BringIn(recipe_id, null);
	}
	
	/// <summary>
	/// Shows the recipe; prop is the built prop a recipe upgrades (it is rebuilt where it stands).
	/// </summary>
	public void BringIn(string recipe_id, Transform prop) {
		recipe = recipe_id;
		currentProp = prop;
		buyingItem = null;
		
		ingredients.Clear();
		JSObject all = DataStorage.db["game_world_ingredients"];
		foreach (string key in all.GetKeys()) {
			if (all[key].Get<string>("recipe_id") == recipe) ingredients.Add(key);
		}
		
		Active = true;
		panel.BringIn();
		refresh();
	}
	
	/// <summary>
	/// Closes the screen and forgets who listened to this recipe; onTransitionComplete is raised once it
	/// is gone: after the panel's transition when animate, else at once.
	/// </summary>
	public void Dismiss(bool animate) {
		onUnlockedProp = null;
		onBuyItem = null;
		onUnlockedCharacter = null;
		
		if (!Active) {
			transitionComplete();
			return;
		}
		Active = false;
		
		if (animate) {
			panel.AddTempTransitionDelegate(delegate(UITransitionPanel p) {
				transitionComplete();
			});
			panel.Dismiss();
		} else {
			panel.Dismiss();
			transitionComplete();
		}
	}
	
	/// <summary>
	/// Brings an unlocked thing to the front, lets it grow, then calls done.
	/// </summary>
	public IEnumerator Reveal(Transform target, RevealComplete done, Vector3 offset = default(Vector3)) {
		Vector3 scale = target.localScale;
		target.localPosition = offset;
		
		for (float t = 0f; t < 1f; t += Time.deltaTime * 2f) {
			target.localScale = scale * Mathf.Max(t, 0.01f);
			yield return null;
		}
		target.localScale = scale;
		
		if (done != null) done();
	}
	
	void transitionComplete() {
		if (onTransitionComplete != null) onTransitionComplete(UIPanelManager.SHOW_MODE.DismissForward);
	}
	
	void refresh() {
		int owned = 0;
		for (int i = 0; i < ItemButtons.Length; i++) {
			bool used = i < ingredients.Count;
			ItemButtons[i].gameObject.SetActiveRecursively(used);
			if (!used) continue;
			
			JSObject item = DataStorage.db["game_world_ingredients"][ingredients[i]];
			bool purchased = DataStorage.db["user_game_world_ingredients"][ingredients[i]].Get<string>("progress") == "purchased";
			if (purchased) owned++;
			
			ItemNames[i].text = item.Get<string>("title");
			ItemPrices[i].text = purchased ? "Owned" : item.Get<int>("price").ToString();
			ItemButtons[i].isEnabled = !purchased;
		}
		TitleText.text = owned + "/" + ingredients.Count;
	}
	
	void buy(int index) {
		if (buyingItem != null) return;		// one purchase at a time
		
		string id = ingredients[index];
		if (DataStorage.db["currencies"]["Beanz"].Get<int>("balance") < DataStorage.db["game_world_ingredients"][id].Get<int>("price")) {
			OutOfBeanzDialog.ins.BringIn();
			return;
		}
		
		buyingItem = id;
		BuyUtil.ins.SetCheckDelegate(delegate(List<BuyUtil.ItemInfo> queued) {
			return true;
		});
		BuyUtil.ins.SetBuyCallback(bought);
		BuyUtil.ins.Queue(id, "Ingredient");
	}
	
	void bought(string response, JSObject obj) {
		string item = buyingItem;
		buyingItem = null;
		
		if (onBuyItem != null) onBuyItem(recipe, new string[] { item });
		refresh();
		
		if (DataStorage.db["user_game_world_recipes"][recipe].Get<string>("progress") != "completed") return;
		
		JSObject rec = DataStorage.db["game_world_recipes"][recipe];
		string result = rec.Get<string>("recipe_result_id");
		if (rec.Get<string>("recipe_result_type") == "Character") {
			if (onUnlockedCharacter != null) onUnlockedCharacter(recipe, result);
			return;
		}
		
		string set_id = DataStorage.db["game_world_placeables"][result].Get<string>("set_id");
		string charID = set_id.Substring(0, set_id.IndexOf("_set"));
		Transform prop = currentProp;
		AySingleton<MMAssetBundleLoader>.instance.GetBundle(MMAssetBundleLoader.AssetType.HOUSEPROPS, charID + "_1", delegate(AssetBundle ab, MMAssetBundleLoader.AssetType type, string id) {
			GameObject newprop = Instantiate(ab.Load(result)) as GameObject;
			newprop.name = result;
			
			// where it stands: the built prop's place in its room, else where the house has it
			Vector3 target = newprop.transform.localPosition;
			if (prop != null) {
				target = prop.parent.localPosition - Vector3.up * prop.localScale.y * 0.5f;
			}
			if (onUnlockedProp != null) onUnlockedProp(newprop.transform, target);
		}, false);
	}
}
