/*
 * Runs a pinata-smashing screen: it loads a pinata prefab from an asset bundle, hangs it on a rope
 * physics rig and shows the next sprite frame on each tap. When the pinata is past its last frame
 * and the server has answered, it shows a result panel with currency or an item, plus any unlock.
 * SendSmashRequest sends the smash to the server, and OnSmashResponse stores the result as a
 * deferred action. OnPinataTap runs that action only after the frames run out, so taps and the
 * network reply can arrive in either order. TriggerNextPinata closes the result and asks
 * PinataMenu for the next pinata, and AnimationListener reveals the result buttons when an
 * animation event fires.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SmashPinataMenu : MonoBehaviour
{
	/// <summary>
	/// Root of the rope rig. Start finds its child "Object", which carries the pinata, and that
	/// child's "GemSpill" particle system.
	/// </summary>
	public GameObject physicsSystem;
	private Transform physicsObject;
	private RopeScript rope;
	private ParticleSystem gemSpill;

	public AudioClip pinataHit;
	public AudioClip pinataBurst;
	public AudioClip gemFall1;
	public AudioClip gemFall2;
	public AudioClip success;

	public ParticleSystem Emitter;
	public Transform WinOnlyAnchor;
	public UITexture wonItem;
	public UIStateToggleBtn CurrencyIcon;

	public UITransitionPanel ResultPanel;

	public Animation PanelAnimation;
	public UIButton PanelButtonOK;
	public UIButton PanelButtonShowMe;
	public TextMesh resultText;
	public UILabel currencyAmount;

	private List<GameObject> gemSpills = new List<GameObject>();
	/// <summary>
	/// Both counters are -1 when no pinata is active. curFrame is the next sprite frame to show, so
	/// it goes up by one per tap.
	/// </summary>
	private int numFrames = -1;
	private int curFrame = -1;
	private GameObject displayedZwag;
	private GameObject activePinata;
	/// <summary>
	/// Width divided by height of the prefab's scale, used by AdjustPinataSize.
	/// </summary>
	private float pinataAspectRatio = 1;
	private Vector3 pinataOffset = Vector3.zero;

	/// <summary>
	/// SendSmashRequest sets this to false and OnSmashResponse sets it to true. OnPinataTap will
	/// not burst the pinata while it is false.
	/// </summary>
	private bool receivedResponse;
	private delegate void DoPinataSmash();
	/// <summary>
	/// Set only by a successful OnSmashResponse. OnPinataTap calls it once at the burst and then
	/// clears it.
	/// </summary>
	private DoPinataSmash doPinataSmash = null;
	/// <summary>
	/// Static access point, assigned in Awake.
	/// </summary>
	public static SmashPinataMenu ins;
	[HideInInspector]
	public AssetBundle curBundle;

	public delegate void PinataSmashedDelegate();
	public static event PinataSmashedDelegate OnPinataSmashed;

	[HideInInspector]
	public bool bothResultButtonsVisible { get; private set; }


	

	/// <summary>
	/// Set by playGiftPinata. TriggerNextPinata resets it and leaves the minigame.
	/// </summary>
	private bool isGiftPinata = false;

	private Color beanColour = new Color(0.584313750f,0.96470589f,0.9568627f,1f);
	private Color goldColour = new Color(0.9411765f,0.7411765f,0.0000000f,1f);
	void Awake()
	{
		ins = this;
	}

	void Start()
	{
		// Freezing position and X/Y rotation leaves the root body free to turn only around Z.
		physicsSystem.rigidbody.constraints = RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
		gemSpill = physicsSystem.transform.Find("Object/GemSpill").particleSystem;
		physicsObject = physicsSystem.transform.Find("Object");
		rope = physicsSystem.GetComponent<RopeScript>();
		rope.resolution = 0.3f;          // Higher for a more squishy rope
		rope.ropeDrag = 0f;            // The rate at which the rope slows down
		rope.swing1Limit = 5;         // The amount of swing allowed in the 1st direction
		rope.ropeColRadius = 20f;
		rope.ropeMass = 0.5f;         // The total rope mass
		rope.target.rigidbody.mass = 5f;    // The mass of the end object

		UITransitionPanel pnl = this.gameObject.GetComponent<UITransitionPanel>();
		// On entering the panel, texts are cleared, the rig is reactivated and any leftover result
		// panel is hidden.
		pnl.AddEnterStartDelegate(delegate
		{
			resultText.text = string.Empty;
			currencyAmount.text = string.Empty;
			physicsSystem.SetActiveRecursively(true);
			ResultPanel.Dismiss();
		});

		// On exit, the pinata and rope are torn down, pending bundle loads are cancelled and the
		// currency header returns to automatic updates, which SendSmashRequest switched off.
		pnl.AddExitTransitionDelegate(delegate(UITransitionPanel p) {

			if (activePinata != null)
			{
				Destroy(activePinata);
				ResultPanel.Dismiss();
			}
			MMAssetBundleLoader.instance.CancelAll();

			rope.DestroyRope();
			physicsSystem.SetActiveRecursively(false);
			System.GC.Collect();
			CurrencyHeader.ins.Refresh(true);
			CurrencyHeader.ins.AutoUpdate = true;			
		});

		ResultPanel.AddExitStartDelegate(delegate {
			PanelAnimation.Stop();
			PinataObject.UseRewardPinata(false);
		});

		AnimationListener animListener = PanelAnimation.gameObject.AddComponent<AnimationListener>();
		animListener.btnOK = PanelButtonOK;
		animListener.btnShowMe = PanelButtonShowMe;
		animListener.spm = this;

		// The event fires 0.9 s into the panel clip and calls SetButtonsVisible on the
		// AnimationListener added just above. DontRequireReceiver keeps it quiet if nothing
		// handles it.
		PanelAnimation.clip.AddEvent (new AnimationEvent () {
			time = 0.9f,
			functionName = "SetButtonsVisible",
			messageOptions = SendMessageOptions.DontRequireReceiver
		});
	}

	/// <summary>
	/// Adds up "quantity" across the user's pinata entries and skips entries that are not objects
	/// or lack that key; for example, entries of 2 and 3 give 5. Returns 0 until DataStorage is
	/// ready.
	/// </summary>
	public static int CountPinatas()
	{
		if (!DataStorage.ready ()) {
			return 0;
		}
		JSObject pinatas = DataStorage.db["user_game_world_pinatas"];
		int count = 0;
		foreach(string key in pinatas.GetKeys()){
			
			if(pinatas[key] is JSObject &&
			   pinatas[key].Has("quantity"))
			{
				count = count + pinatas[key].Get <int>("quantity");
			}
		}

		return count;
	}
	
	/// <summary>
	/// A null or empty id means there are no pinatas left, so the "none left" text is shown
	/// instead.
	/// </summary>
	public void DetermineNextPinata(string id){
		ResultPanel.Dismiss();
		if(!string.IsNullOrEmpty(id)){
			this.LoadAndInstantiatePinata(id);
		}else{
			ShowNoPinatas();
		}
	}
	
	private void ShowNoPinatas(){
		MenuManager.Ins.HideSpinner();
		
		resultText.text = LDB.Text("NoMorePinatas");
		resultText.transform.localPosition = new Vector3(32, -15, -10);
	}
	
	/// <summary>
	/// Sends "buy_and_smash", or "smash_pinata" with qty 1, and returns whether the request went
	/// out. Header auto-update is turned off, so after a successful buy the price is subtracted
	/// from PinataMenu's temporary balance and pushed to the header by hand; for example, tempZoom
	/// 100 with price 30 shows 70.
	/// </summary>
	public bool SendSmashRequest( bool needToBuy, string id )
	{
		receivedResponse = false;
		CurrencyHeader.ins.AutoUpdate = false;
		Request request = new Request(needToBuy ? "buy_and_smash" : "smash_pinata", false);
		request.Add("pinata_id", id);
		if(!needToBuy){
			request.Add("qty", "1");
		}
		bool success = JSONClient.SendRequest(request, OnSmashResponse);
		if(success && needToBuy){
			PinataMenu.ins.CheckCurrency();
			int price = DataStorage.db["game_world_pinatas"][id].Get <int>("price");
			PinataMenu.ins.tempZoom = PinataMenu.ins.tempZoom - price;
			CurrencyHeader.ins.UpdateManually(PinataMenu.ins.tempBeanz, PinataMenu.ins.tempZoom);
		}
		return success;
	}

	/// <summary>
	/// Input stays blocked and the spinner stays up until SetupPinata runs as the bundle callback.
	/// </summary>
	public void LoadAndInstantiatePinata(string id)
	{
		UIManager.instance.blockInput = true;
		MenuManager.Ins.ForceShowSpinner();
		MMAssetBundleLoader.instance.GetBundle(MMAssetBundleLoader.AssetType.PINATA, id, SetupPinata);
	}

    /// <summary>
    /// Bundle callback. If the bundle or its main asset is missing, the error is logged, input is
    /// released and the flow moves on to the next pinata.
    /// </summary>
    private void SetupPinata(AssetBundle bundle, MMAssetBundleLoader.AssetType type, string id)
    {
        gemSpill.Clear();
        rope.DestroyRope();

        if (bundle == null || bundle.mainAsset == null)
        {
            AyLog.LogError("Pinata bundle " + type.ToString() + "-" + id + " or mainAsset is missing!");
            MenuManager.Ins.HideSpinner();
            UIManager.instance.blockInput = false;
            TriggerNextPinata();
            return;
        }

        activePinata = Instantiate(bundle.mainAsset) as GameObject;

        // The bundle is unloaded as soon as the prefab has been instantiated.
        MMAssetBundleLoader.instance.UnloadBundle(MMAssetBundleLoader.AssetType.PINATA, bundle.name);
        MenuManager.Ins.HideSpinner();

        BoxCollider col = activePinata.GetComponent<BoxCollider>();

        UIAnimatedSprite animatedSprite = activePinata.GetComponent<UIAnimatedSprite>();
        // The rig is reset before the rope is rebuilt: the object goes 450 units below the root
        // with all motion zeroed and the body asleep.
        physicsSystem.transform.rotation = Quaternion.identity;
        physicsObject.localPosition = new Vector3(0, -450, 0);
        physicsObject.rigidbody.drag = 0f;
        physicsObject.localRotation = Quaternion.identity;
        physicsObject.rigidbody.velocity = Vector3.zero;
        physicsObject.rigidbody.angularVelocity = Vector3.zero;
        physicsObject.rigidbody.Sleep();
        rope.BuildRope();

        activePinata.transform.parent = physicsObject;
        activePinata.transform.localPosition = new Vector3(0, 0, -25);

        curFrame = 0;
        animatedSprite.Stop();
        // Frame 0 is shown and curFrame becomes 1. numFrames is the total that taps will step
        // through.
        animatedSprite.SetCurFrame(curFrame++);
        numFrames = animatedSprite.frames;
        // For example, a scale of 600×300 gives a ratio of 2.
        pinataAspectRatio = animatedSprite.transform.localScale.x / animatedSprite.transform.localScale.y;
        AdjustPinataSize(animatedSprite);
        UIEventListener.Get(animatedSprite.gameObject).onClick += OnPinataTap;
        UIManager.instance.blockInput = false;
    }
	
	void Update()
	{
		// The Z key taps the pinata with no GameObject, so no particle burst is spawned.
		if (Input.GetKeyDown (KeyCode.Z)) {
			if(activePinata != null) {
				OnPinataTap();
			}
		}
	}

	/// <summary>
	/// Each tap pushes the body by a random velocity change, with x in [-75, 75] and y in [0, 75],
	/// and plays the hit sound. Before the last frame it only shows the next frame. Past the last
	/// frame it bursts only once the reply has arrived; until then taps just keep swinging it.
	/// </summary>
	void OnPinataTap(GameObject go=null)
	{
		if(go != null) {
			ParticleSystem emitter = NGUITools.AddChild(gameObject, Emitter.gameObject).GetComponent<ParticleSystem>();	
			// The hit point is multiplied by 10 before being used as the emitter's local position.
			Vector3 clickPos = UICamera.lastHit.point * 10;
			emitter.transform.localPosition = new Vector3(clickPos.x, clickPos.y, -100f);
			// These emitters are kept so SmashResult can destroy them after the burst.
			gemSpills.Add(emitter.gameObject);
			emitter.Emit(20);
		}
		
		Vector3 force = new Vector3(-75f + Random.value * 150f, Random.value * 75f, 0);

		// Apply a force to the rigidbody
		physicsSystem.transform.Find("Object").rigidbody.AddForce(force, ForceMode.VelocityChange);
		Audio.PlayAudio(pinataHit);
		
		if(curFrame >= numFrames) {
			if(!receivedResponse)
				return;
			UIManager.instance.LockInput();
			// This runs the SmashResult closure stored by OnSmashResponse. Drag 99 then stops the
			// body, and the -1 counters mark that no pinata is active.
			doPinataSmash();
			doPinataSmash = null;
			MenuManager.Ins.ShowSpinner();
			Audio.PlayAudio(pinataBurst);
			Destroy(activePinata);
			curFrame = -1;
			numFrames = -1;
			physicsSystem.transform.Find("Object").rigidbody.drag = 99f;
			rope.DestroyRope();
            System.GC.Collect();
		}
		else {			
			UIAnimatedSprite animatedSprite = activePinata.GetComponent<UIAnimatedSprite>();
			animatedSprite.SetCurFrame(curFrame++);
			
			AdjustPinataSize(animatedSprite);
		}
	}
	
	/// <summary>
	/// Fits the longer side to 512 and keeps the aspect ratio; for example, ratio 2 gives 512×256
	/// and ratio 0.5 gives 256×512.
	/// </summary>
	private void AdjustPinataSize(UIAnimatedSprite animatedSprite)
	{
		Vector3 newScale = Vector3.one;
		if(pinataAspectRatio > 1) {
			newScale.x = 512; newScale.y = 512 / pinataAspectRatio;
		}
		else {
			newScale.x = 512 * pinataAspectRatio; newScale.y = 512;
		}
		animatedSprite.transform.localScale = newScale;
	}

	/// <summary>
	/// An error reply shows a connection message, tears down the pinata and rope the same way a
	/// burst does, moves to the next pinata and unblocks input. A good reply is stored for the
	/// burst.
	/// </summary>
	void OnSmashResponse( string response, JSObject obj )
	{
		AyLog.Log("pinata response:\n" + response);
		receivedResponse = true;
		if( obj.Has("error") )
		{
			AyLog.LogError(obj["error"].ToJSON());
			
			MenuManager.Ins.ShowMessage( "Connection Lost", LDB.Text("NoInternetConnection"), null);
			if(activePinata != null) { Destroy(activePinata); }
			curFrame = -1;
			numFrames = -1;
			physicsSystem.transform.Find("Object").rigidbody.drag = 99f;
			rope.DestroyRope();
			System.GC.Collect();
			TriggerNextPinata();
			UIManager.instance.blockInput = false;
			return;
		}
		
		doPinataSmash = delegate() { SmashResult(response, obj); };
		
	}
	
	/// <summary>
	/// After the delay, scales obj by sin(140°·t)/sin(140°) for t from 0 to 1, over about a third
	/// of a second. The curve peaks near t≈0.64 at about 1.56× the target before settling on the
	/// target exactly.
	/// </summary>
	private IEnumerator scaleIcon(float delay, Transform obj, Vector3 targetScale)
	{
		float timer = 0;
		float maxDegree = 140; // sine(x) where x = degree * Mathf.Deg2Rad
		float topValue = Mathf.Sin(maxDegree * Mathf.Deg2Rad);
		
		yield return new WaitForSeconds(delay);
		while(timer < 1) {
			obj.localScale = targetScale * (Mathf.Sin(maxDegree * Mathf.Deg2Rad * timer) / topValue);
			// At t=0 the sine gives a zero scale, which is replaced with a tiny nonzero one.
			if(obj.localScale == Vector3.zero) {
				obj.localScale = new Vector3(0.01f,0.01f,0.01f);
			}
			timer += Time.deltaTime * 3;
			yield return 0;
		}
		obj.localScale = targetScale;
	}
	
	
	private void SmashResult( string response, JSObject obj )
	{
		JSObject res = obj["data"]["results"];
		if(TutorialSystem.ins.isActive) 
		{ 
			// While the tutorial runs, the server results are replaced by a fixed win of 20
			// "general" currency.
			res = JSObject.FromJSON("[{\"win\":true, \"winnings\":\"20\", \"payout_type\":\"general\", \"is_item\":false}]");
		}
		
		// Assigning with = drops earlier OK handlers. onDismiss may be added to it further down.
		UIEventListener.Get(PanelButtonOK.gameObject).onClick = delegate(GameObject go) {
			TriggerNextPinata();
		};

		bool unlockedCharacter = false;
		List<string> completedRecipes = new List<string>();
		// Records whether this response unlocked any character and which recipes it completed.
		// Both are used for the unlock dialog below.
		JSObject uGw = obj["user_game_world"];
		foreach(string key in uGw.GetKeys()) {
			if(uGw[key].Get<string>("type") == "Character" && uGw[key].Get<string>("progress") == "unlocked") {
				unlockedCharacter = true;
			}
			if(uGw[key].Get<string>("type") == "Recipe" && uGw[key].Get<string>("progress") == "completed") {
				completedRecipes.Add(key);
			}
		}

		// Every result is handled in turn, so bothResultButtonsVisible ends up reflecting the last
		// winning one.
		foreach(string key in res.GetKeys())
		{
			
			if(res[key].Get<bool>("win")){
				
				string winnings = res[key].Get("winnings").ToString();
				bool isItem = res[key].Get<bool>("is_item");
				bothResultButtonsVisible = isItem;
				if(isItem){

					string itemName = DataStorage.db["game_world_ingredients"][winnings].Get<string>("title");
					string trimmedName = itemName.Replace(" ", "");
					// Spaces are removed and the first letter lowercased, so "Red Hat" becomes
					// "redHat", which is used as the image key.
					trimmedName = trimmedName[0].ToString().ToLower() + trimmedName.Substring(1);
					string recipeID = DataStorage.db["game_world_ingredients"][winnings].Get<string>("recipe_id");
					string recipeResultID = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_id");
					string recipe_result_type = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_type");
					string recipe_set_id = DataStorage.db["game_world_recipes"][recipeID].Get<string>("set_id");
					// The last four characters of set_id are dropped to get the character key.
					recipe_set_id = recipe_set_id.Substring (0, recipe_set_id.Length - 4);
					string character_name = DataStorage.db["game_world_characters"][recipe_set_id].Get<string>("title");
					string stage_id = DataStorage.db["game_world_characters"][recipe_set_id].Get<string>("stage_id");

					wonItem.material = new Material(Shader.Find("UnlitAlpha"));
					// The panel appears inside the image-load callback, which receives a success
					// flag that is not checked.
					AySingleton<MMImageLoader>.instance.SetMaterial(wonItem.material, trimmedName, MMImageLoader.TextureType.INGREDIENT, 128, 128, (success)=>{
						// A quantity above 1 means the player already owned this ingredient, which
						// picks the "exists" text.
						bool hasAnother = DataStorage.db["user_game_world_ingredients"][winnings].Get <int>("quantity") > 1;
						wonItem.enabled = true;
						WinOnlyAnchor.transform.localScale = new Vector3(0.01f,0.01f,0.01f);
						StartCoroutine(scaleIcon(1f, WinOnlyAnchor.transform, new Vector3(0.63f, 0.63f, 0.63f)));
						MenuManager.Ins.HideSpinner();
						PanelAnimation.Play();
						ResultPanel.BringIn();
						PanelButtonOK.gameObject.SetActiveRecursively(false);
						PanelButtonShowMe.gameObject.SetActiveRecursively(false);
						UIManager.instance.UnlockInput();
						
						currencyAmount.text = string.Empty;					
						resultText.text = (hasAnother) ? LDB.Text("WonItemExists", new string[0], new string[] { itemName, character_name }, string.Empty, 999) : LDB.Text("WonItemNew", new string[0], new string[] { itemName, character_name }, string.Empty, 999);	

						CurrencyIcon.SetVisible(false);
						currencyAmount.text = string.Empty;
					});
					UIEventListener.Get(PanelButtonShowMe.gameObject).onClick = (GameObject go) => {
						FloorMenu.stageid = stage_id;
						MenuManager.Ins.ShowPanel("Inside House", (UITransitionPanel panel) => {
							panel.SendMessage("FocusOnCharacter", recipe_set_id);
						});
					};

					UnityEngine.Object unlockedThing = null;
					string finishedRecipeID = string.Empty;
					string recipe_result_id = string.Empty;
					// Finds the completed recipe, if any, that the won ingredient belongs to.
					foreach(string id in completedRecipes) {
						if(DataStorage.db["game_world_ingredients"][winnings].Get<string>("recipe_id") == id) {
							finishedRecipeID = id;
							recipe_result_id = DataStorage.db["game_world_recipes"][id].Get<string>("recipe_result_id");
							break;
						}
					}

					Vector3 unlockedThingScale = Vector3.one;
					// Reached only when this win completed a recipe. Input stays blocked until the
					// unlock object has loaded.
					if(!string.IsNullOrEmpty(recipe_result_id)) {

						UIEventListener.VoidDelegate onDismiss = null;
						UIManager.instance.blockInput = true;
						// If the response unlocked a character, its bundle is loaded. Otherwise a
						// copy of wonItem shows a body-part image instead.
						if(unlockedCharacter) {
							unlockedThingScale = new Vector3(10, 10, 1);
							MMAssetBundleLoader.instance.GetBundle (MMAssetBundleLoader.AssetType.ZWONK, recipe_result_id, (bundle, type, id) => {
								if (bundle == null || bundle.mainAsset == null) {
									UIManager.instance.blockInput = false;
									return;
								}
								unlockedThing = Instantiate(bundle.mainAsset) as GameObject;
								((GameObject)unlockedThing).transform.position = BelvaviaUtil.NIRVANA;
								((GameObject)unlockedThing).transform.localScale = Vector3.one;
								unlockedThing.name = DataStorage.db["game_world_characters"][recipe_result_id].Get <string>("title");
								UIManager.instance.blockInput = false;
							});
						}
						else {
							// The last digit of the recipe id minus one indexes the body part, so
							// an id ending in 3 gives index 2.
							int bodyIndex = int.Parse(finishedRecipeID.Substring(finishedRecipeID.Length-1)) -1;

							unlockedThing = Instantiate(wonItem.gameObject) as GameObject;
							UITexture part = ((GameObject)(unlockedThing)).GetComponent <UITexture>();
							part.enabled = true;
							unlockedThing.name = "A monster's " + FloorMenu.bodyPartIDs[bodyIndex];
							((GameObject)(unlockedThing)).transform.position = BelvaviaUtil.NIRVANA;
							unlockedThingScale = ((GameObject)(unlockedThing)).transform.localScale *0.6f;
							part.material = new Material(Shader.Find("UnlitAlpha"));
							AySingleton<MMImageLoader>.instance.SetMaterial(part.material, FloorMenu.bodyPartIDs[bodyIndex], MMImageLoader.TextureType.RECIPE_ZWAG, 128, 128, (success) => {
								UIManager.instance.blockInput = false;
							});
						}


						// Removes itself so it runs once. If the unlock object never loaded, no
						// dialog is shown; otherwise the dialog displays it and destroys it from
						// the button callback.
						onDismiss = delegate(GameObject go) {
							UIEventListener.Get(PanelButtonOK.gameObject).onClick -= onDismiss;
							if (unlockedThing == null) return;
							GenericDialog.ins.BringIn(0);
							GenericDialog.ins.SetBeanz(-1);
							GenericDialog.ins.SetTime(string.Empty);
							GenericDialog.ins.SetTitle("Unlock!");
							GenericDialog.ins.SetDescriptionAndImage("You unlocked:\n" + unlockedThing.name + "!", ((GameObject)(unlockedThing)).transform, false);
							((GameObject)(unlockedThing)).transform.localScale = unlockedThingScale;
							if(unlockedCharacter) {
								Vector3 charPos = new Vector3(0, 0, -10);
								((GameObject)unlockedThing).animation.Play("Poke");

								// Moves the character down by its animation's half-height times
								// its scale.
								charPos.y = -((GameObject)unlockedThing).animation.clip.localBounds.extents.y * unlockedThingScale.y;
								((GameObject)unlockedThing).transform.localPosition = charPos;
							}

							GenericDialog.ins.SetButtonText("OK!", "Cancel");
							GenericDialog.ins.AddButtonCallback(delegate() {Object.Destroy(unlockedThing);});
						};

						UIEventListener.Get(PanelButtonOK.gameObject).onClick += onDismiss;

					}
				}
				else
				{
					wonItem.enabled = false;
					// "general" payouts are beanz and anything else is gold; this picks the
					// colour, icon state and header animation.
					bool isBeanz = res[key].Get<string>("payout_type") == "general";
					
					PanelAnimation.Play();
					ResultPanel.BringIn();
					PanelButtonOK.gameObject.SetActiveRecursively(false);
					PanelButtonShowMe.gameObject.SetActiveRecursively(false);
					
					// Both start tiny so the scaleIcon coroutines can grow them after a 1 s delay.
					Vector3 tinyScale = new Vector3(0.01f,0.01f,0.01f);
					currencyAmount.transform.localScale = tinyScale;
					CurrencyIcon.transform.localScale = tinyScale;
					
					if(isBeanz)
					{
						currencyAmount.color = beanColour;
						
						StartCoroutine(scaleIcon(1f, CurrencyIcon.transform, new Vector3(0.63f, 0.63f, 0.63f)));
						StartCoroutine(scaleIcon(1f, currencyAmount.transform, new Vector3(45, 45, 1)));
						CurrencyIcon.SetState(0);
						CurrencyHeader.ins.PlayBeanzAnimation();
						resultText.text = "You've won some beanz!";
					}
					else
					{
						currencyAmount.color = goldColour;
						
						StartCoroutine(scaleIcon(1f, CurrencyIcon.transform, new Vector3(0.63f, 0.63f, 0.63f)));
						StartCoroutine(scaleIcon(1f, currencyAmount.transform, new Vector3(45, 45, 1)));
						CurrencyIcon.SetState(1);
						CurrencyHeader.ins.PlayGoldAnimation();
						resultText.text = "You've won some gold!";
					}					

					currencyAmount.text = "x" + winnings;
					MenuManager.Ins.HideSpinner();
					UIManager.instance.UnlockInput();
					CurrencyIcon.SetVisible(true);
				}
				Audio.PlayAudio( Random.value < 0.5f ? gemFall1 : gemFall2 );
				gemSpill.Emit(30);
			}
			else {
				MenuManager.Ins.HideSpinner();
				UIManager.instance.UnlockInput();
				TriggerNextPinata();
			}
		}
		
		// The header refreshes once with auto-update on and then goes back to manual, so it stays
		// manual until the panel exits.
		CurrencyHeader.ins.AutoUpdate = true;
		CurrencyHeader.ins.Refresh(true);
		CurrencyHeader.ins.AutoUpdate = false;
		
		foreach(GameObject go in gemSpills) {
			Destroy(go);
		}
		gemSpills.Clear();
		Audio.PlayAudio(success);
        if (TutorialSystem.ins.isActive) {
            TutorialSystem.ins.Continue();
        }
	}

	/// <summary>
	/// Raises OnPinataSmashed and then either continues the tutorial or asks PinataMenu for the
	/// next pinata. A gift pinata leaves the game afterwards.
	/// </summary>
	public void TriggerNextPinata(){
		gemSpill.Clear();
		if(OnPinataSmashed != null) OnPinataSmashed();
		if(displayedZwag != null){
			Destroy (displayedZwag);
		}
		if (TutorialSystem.ins.isActive) {
            TutorialSystem.ins.Continue();
        } else {
			this.gameObject.GetComponent<PinataMenu>().CheckNextPinata();
		}
		ResultPanel.Dismiss();
		resultText.text = string.Empty;
		currencyAmount.text = string.Empty;
		if(isGiftPinata){
			isGiftPinata = false;
			PinataMenu.ins.ExitGame();
		}
	}

	delegate void TextAnimationCompleteDelegate();
	/// <summary>
	/// Moves mesh from start to end with progress squared, so it speeds up as it goes. Progress
	/// advances after each yield, so the first frame sits at start. It then snaps to end and calls
	/// onComplete.
	/// </summary>
	private IEnumerator TextAnimation(TextMesh mesh, string text, float textSize, Vector3 start, Vector3 end, float duration=.75f, TextAnimationCompleteDelegate onComplete=null) {

		mesh.characterSize = textSize;
		mesh.text = text;

		mesh.transform.localPosition = start;
		float progress = 0;
		while(progress < 1) {
			mesh.transform.localPosition = start*(1-progress*progress) + end*(progress*progress);
			yield return 0;
			progress += Time.deltaTime / duration;
		}
		mesh.transform.localPosition = end;

		if(onComplete != null) onComplete();
	}

	/// <summary>
	/// Same motion as the TextMesh version but for a LabelStroke, with no character size set.
	/// </summary>
	private IEnumerator TextAnimation(LabelStroke mesh, string text, float textSize, Vector3 start, Vector3 end, float duration=.75f, TextAnimationCompleteDelegate onComplete=null) {
		mesh.text = text;
		
		mesh.transform.localPosition = start;
		float progress = 0;
		while(progress < 1) {
			mesh.transform.localPosition = start*(1-progress*progress) + end*(progress*progress);
			yield return 0;
			progress += Time.deltaTime / duration;
		}
		mesh.transform.localPosition = end;
		
		if(onComplete != null) onComplete();
	}

	/// <summary>
	/// If this panel is current, the gift plays at once; otherwise the pinata minigame is launched
	/// with "playGiftPinata" passed along. The reward-pinata flag is set in both cases.
	/// </summary>
	public void launchWithGiftPinata(){
		if(MenuManager.Ins.GetCurrentPanel() == this.GetComponent<UIPanel>()){
			playGiftPinata();
		}else{
			MinigameManager.ins.LaunchGame("pinata", "playGiftPinata");
		}
		PinataObject.UseRewardPinata(true);
	}

	public void playGiftPinata(){
		// A missing "pinata_given" key counts as empty. The key is cleared afterwards in every
		// case, so a gift is played at most once.
		var pinataId = DataStorage.db["user"]["metadata"].Has("pinata_given") ? DataStorage.db["user"]["metadata"].Get<string>("pinata_given") : string.Empty;
		if(pinataId != string.Empty){
			isGiftPinata = true;
			this.GetComponent<PinataMenu>().NextPinata(pinataId,true);
			this.SendSmashRequest(false, pinataId);
		}
		DataStorage.db["user"]["metadata"].Set("pinata_given", string.Empty);
	}
}

/// <summary>
/// Added to the panel animation's object in Start. It receives the SetButtonsVisible animation
/// event and shows the result buttons.
/// </summary>
class AnimationListener : MonoBehaviour {

	public UIButton btnOK;
	public UIButton btnShowMe;

	public SmashPinataMenu spm;

	void SetButtonsVisible()
	{
		// OK sits at x -80 beside Show Me when both buttons are shown, and is centred at 0
		// otherwise.
		btnOK.transform.localPosition = new Vector3(spm.bothResultButtonsVisible ? -80 : 0, -150, 1);
		btnOK.gameObject.SetActiveRecursively(true);
		btnShowMe.gameObject.SetActiveRecursively(spm.bothResultButtonsVisible);
	}

}
