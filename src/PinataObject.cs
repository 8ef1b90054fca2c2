/*
 * One pinata tile on a shelf page. SetupPinata reads the pinata's definition and the user's record
 * from DataStorage and shows the price. refreshPinataInfo then switches between the owned count
 * with "Smash!" and the price tag, depending on quantity. A click checks ownership or PinataMenu's
 * zoom snapshot and sends a smash request through SmashPinataMenu. It then plays a scale pulse,
 * and once the pulse ends it tells PinataMenu to move on. The static pinataTapped flag is shared
 * by all tiles and blocks further clicks until a refresh clears it, unless a reward pinata is in
 * use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PinataObject : MonoBehaviour {
	
	// Price text
	public UILabel PriceText;
	// Buy button
	public UIButton BuyButton;
	/// <summary>
	/// State 1 is applied when the pinata's currency is "paid".
	/// </summary>
	public UIStateToggleBtn PriceTag;
	// Pinata object image
	public Transform PinataIconAnchor;
	// Loading placement
	public UISprite LoadingSpinner;
	public UISprite Background;
	public UISprite CountBG;
	// Count
	public UILabel CountText, SmashText;
	
	int quantity;
	
	/// <summary>
	/// True while flashIcon runs. waitForAnimation polls it before moving on.
	/// </summary>
	bool isAnimating;
	JSObject pinataData;
	JSObject pinataUserData;
	
	[HideInInspector]
	public string PinataID;

	/// <summary>
	/// Read from pinataData, so it only has a value after SetupPinata has loaded the data.
	/// </summary>
	public string ID {
		get {
			return pinataData.Get<string>("id");
		}
	}
	
	UITexture myImage;
	Vector3 oldBtnBuyPos, oldBtnPlayPos;
	/// <summary>
	/// Static, so one tap locks every tile, not just this one.
	/// </summary>
	static bool pinataTapped = false;

	/// <summary>
	/// While true, refreshPinataInfo leaves pinataTapped unchanged, so the click lock stays in
	/// place.
	/// </summary>
	static bool usingRewardPinata;
	public static void UseRewardPinata(bool b) {
		usingRewardPinata = b;
	}
	
	// Use this for initialization
	void Start () {
		UIEventListener.Get(BuyButton.gameObject).onClick += ClickButton;
	}
	
	void OnEnable() {
		// Tiles that have not been set up yet are not refreshed on enable.
		if (pinataData != null) {
			refreshPinataInfo();
		}
	}
	
	// Set up this pinata from the stored game data
	public void SetupPinata(string pinataID) {
		// An empty id leaves the tile untouched, without a name or data.
		if (string.IsNullOrEmpty(pinataID)) { return; }
		
		PinataID = pinataID;
		name = "[Group] Pinata " + PinataID;
		BuyButton.name = "[Button] Buy " + PinataID;
		
		if (DataStorage.db == null || DataStorage.db["game_world_pinatas"] == null) { return; }
		pinataData = DataStorage.db["game_world_pinatas"][PinataID];
		pinataUserData = DataStorage.db["user_game_world_pinatas"][PinataID];
		if (DataStorage.db["game_world_pinatas"][PinataID].Get<string>("currency") == "paid") {
			PriceTag.SetState(1);
		}
		
		if (pinataData == null) { return; }
		
		// The user record's quantity is the owned count that decides between smashing and buying.
		quantity = pinataUserData.Get<int>("quantity");
		
		// Set the text price of the pinata
		PriceText.text = pinataData.Get<int>("price").ToString();
		
		// Refresh pinata info
		refreshPinataInfo();
		
	}
	
	// Refresh the owned pinata count
	public void Refresh() {
		refreshPinataInfo();
	}
	void refreshPinataInfo () {
		quantity = pinataUserData.Get<int>("quantity");
		// With quantity 0, the price tag and price show and the count is hidden. With quantity 2,
		// the count reads "2" under "Smash!" and the price is hidden.
		bool ownedPinata = quantity > 0;
		// The whole label block depends on CountText being assigned; the click lock reset below
		// runs either way.
		if (CountText != null) {
			CountText.text = quantity.ToString();
			CountText.enabled = ownedPinata;
			SmashText.text = "Smash!";
			SmashText.enabled = ownedPinata;
			CountBG.enabled = ownedPinata;

			PriceTag.SetVisible(!ownedPinata);
			PriceText.enabled = !ownedPinata;
		}
		if (!usingRewardPinata) {
			pinataTapped = false;
		}
	}
	
	// This function is called by the parent to give this script the image of the pinata
	public void SetPinataImage(GameObject image) {
		// The image must carry a UITexture. It is reparented under the anchor at its origin, sized
		// pixel-perfect, and the spinner is hidden.
		myImage = image.GetComponent<UITexture>();
		myImage.shader = Shader.Find("UnlitAlpha");
		myImage.transform.parent = PinataIconAnchor;
		myImage.transform.localPosition = Vector3.zero;
		myImage.MakePixelPerfect();
		LoadingSpinner.enabled = false;
	}
	
	public void SetButtonMode(PinataMenu.PinataMode mode) {
		switch(mode) {
		case PinataMenu.PinataMode.BUY:
			if (DataStorage.db["game_world_pinatas"][PinataID].Get<string>("currency") == "paid") {
				PriceTag.SetState(1);
			}
			break;
		}
	}
	
	// React to the player clicking the button to buy the pinata
	public void ClickButton(GameObject go) {
		// A second tap on any tile is ignored until the lock is cleared.
		if (pinataTapped) { return; }
		pinataTapped = true;
		
		if (CanSmashPinata(pinataData.Get<string>("id"))) {
			// The first argument is true when the user owns none, which means the smash must be
			// paid for.
			bool success = SmashPinataMenu.ins.SendSmashRequest(quantity == 0, pinataData.Get<string>("id"));
			
			if(success) {
			
				// Without a loaded image there is no pulse. isAnimating stays false, so
				// waitForAnimation continues on its next step.
				if (myImage != null) {
					StartCoroutine(flashIcon(myImage.transform));
				}
				
				StartCoroutine(waitForAnimation());
			}
		} else {
			// When the pinata cannot be afforded, a message is shown and both the input block and
			// the tap lock are released so the user can try again.
			MenuManager.Ins.ShowMessage(LDB.Text("NotEnoughZoom", string.Empty), LDB.Text("NotEnoughZoomDesc", string.Empty));
			UIManager.instance.blockInput = false;
			pinataTapped = false;
		}
	}

	void PlayPinata(string response, JSObject data) {
		
		// On an error, the currency snapshot is refreshed, the message is shown and input is
		// unblocked.
		if (data.Has("error")) {
			PinataMenu.ins.CheckCurrency();
			MenuManager.Ins.ShowMessage(data["error"].Get<string>("message"), true, null, "Okay", null);
			UIManager.instance.blockInput = false;
			return;
		}
		
		StartCoroutine(waitForAnimation());

	}
	
	IEnumerator waitForAnimation() {
		// Polls once per frame until the pulse ends. Then any active tutorial continues and
		// PinataMenu moves to the next pinata.
		while (isAnimating) {
			yield return null;
		}
		
		if (TutorialSystem.ins.isActive) {
			TutorialSystem.ins.Continue();
		}
		
		PinataMenu.ins.NextPinata(PinataID, quantity > 0);
		
		yield return null;
	}
	
	bool CanSmashPinata(string id) {
		// Check if there are pinatas
		int zoom = PinataMenu.ins.tempZoom;
		int price = pinataData.Get<int>("price");
		// Example: with quantity 0 and price 40, a zoom of 50 passes and a zoom of 30 fails. Any
		// owned pinata passes regardless of zoom.
		if (quantity > 0 || zoom >= price) {
			return true;
		} else {
			return false;
		}
		
	}
	
	IEnumerator flashIcon(Transform target) {
		isAnimating = true;
		// scale
		float timer = 0;
		float scaleSpeed = 4;
		Vector3 targetScale = target.localScale;
		// Grows to 1.5 times the size and back. At scaleSpeed 4, each half lasts about a quarter
		// of a second.
		Vector3 goalScale = targetScale * 1.5f;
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
		
		// Slerp stops just short of timer 1, so the original scale is restored exactly here.
		target.localScale = targetScale;
		
		isAnimating = false;
		
	}
	
	IEnumerator BlinkBackground() {
		float timer = 0;
		Color invisible = new Color(1,1,1,0);
		Color visible = new Color(1,1,1,1);
		
		// The background alpha fades from 0 to 1 over about half a second, holds for one second,
		// then is set back to invisible.
		while(timer < 1.0f) {
			Background.renderer.material.SetColor("_Color", Color.Lerp(invisible, visible, timer));
			timer += Time.deltaTime * 2;
			yield return null;
		}
		
		yield return new WaitForSeconds(1);
		Background.renderer.material.SetColor("_Color", invisible);
	}
	
	Vector3 oldPos;
	public void BringToFront() {
		if(TutorialSystem.ins.isActive) {
			// Only during a tutorial: the tile gets its own UIPanel and is moved to z -370.
			// ResetPos is queued on the tutorial's next continue to undo this.
			gameObject.AddComponent<UIPanel>();
			TutorialSystem.onContinue += ResetPos;
			oldPos = transform.localPosition;
			transform.localPosition = new Vector3(oldPos.x, oldPos.y, -370);
		}
	}
	
	void ResetPos() {
		Destroy(gameObject.GetComponent<UIPanel>());
		// ResetPos unsubscribes itself, so the restore runs only once per BringToFront.
		TutorialSystem.onContinue -= ResetPos;
		transform.localPosition = oldPos;
	}
}
