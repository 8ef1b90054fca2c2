/*
 * Builds the pet shop for one tenant. Init merges the world pet catalogue with the tenant's
 * unlocked and current pet into petList. It wires four reusable page buttons and creates one tile
 * per pet on first use. Clicks equip, unequip or buy through JSON requests and PetSystem's confirm
 * popup, then updateStatus redraws every tile. Paging slides the Group transform one page width
 * per step, triggered by the arrow buttons or by a horizontal swipe. Both are gated by the visible
 * flag and UIManager.blockInput.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PetCollection : MonoBehaviour {
	/// <summary>
	/// One catalogue entry combined with this tenant's state; unrelated to the scene Pet component.
	/// </summary>
	private class Pet {
		public string	ID;
		public string	Name;
		public int		Price;
		public int		HarvestTime;
		public int		HarvestBeanz;
		public bool		Unlocked;
		public bool 	Equipped;
	}
	
	public BuyButton			BuyButtonPrefab;
	public PetWindow			PetBackgroundPrefab;
	public PetInfo				PetInfoPrefab;
	/// <summary>
	/// Four fixed click targets; their index plus the page number selects the pet.
	/// </summary>
	public List<GameObject>		PetButtons;
	
	public UIButton				ArrowLeft;
	public UIButton				ArrowRight;
	
	public Transform			Group;
	
	private int					pageNumber;
	private Tenant				currentTenant;
	
	/// <summary>
	/// Swipe limits: at most 100 px vertical drift, over 14 px horizontal travel, under 0.5 s.
	/// </summary>
	private float				comfortZone = 100; // pixels
	private float				minSwipeDist = 14; // pixels
	private float				maxSwipeTime = 0.5f; // seconds

	private List<BuyButton>		BuyButtons;
	private List<PetWindow>		PetBackgrounds;
	private List<PetInfo>		PetInfos;
	
	private float				startTime;
	private Vector2				startPos;
	private bool				couldBeSwipe;
	/// <summary>
	/// True only between the panel finishing its entry and starting its exit, so swipes are ignored
	/// while it animates.
	/// </summary>
	private bool				visible;


	private List<Pet> petList = new List<Pet>();
	
	void Start() {
		GetComponent<UITransitionPanel>().AddEnterCompletedDelegate((UITransitionPanel p) => {
			visible = true;
		});
		
		GetComponent<UITransitionPanel>().AddExitStartDelegate( () => {
			visible = false;
		});
	}
	
	/// <summary>
	/// Initializer
	/// </summary>
	/// <param name="tenant">Tenant.</param>
	public void Init(Tenant tenant) {
		// Init can run again for another tenant. petList is rebuilt, the handlers are reassigned
		// and the captured tenant changes with them.
		currentTenant = tenant;
		
		petList.Clear();

		// Handlers use = rather than +=, so calling Init again replaces them instead of stacking
		// duplicate requests.
		for(int i=0; i<4; i++)
		{
			int buttonID = i;
			UIEventListener.Get(PetButtons[i]).onClick = delegate(GameObject go) {
				// The pet index comes from the page. Page 1 with button 2 gives offset 6.
				int offset = pageNumber*4 + buttonID;
				if (offset >= petList.Count) return;	// an empty slot on the last page
				
				// An unlocked pet toggles. An equip_pet request without pet_id unequips, and one
				// with pet_id equips that pet. Local state changes at once, without waiting for
				// the reply.
				if (petList[offset].Unlocked) {
					if (petList[offset].Equipped) {
						Request req = new Request("equip_pet");
						req.Add("character_id", tenant.transform.name);
						JSONClient.SendRequest(req, (response, obj) => {
							AyLog.Log(response);
						});
						
						SelectPet(string.Empty);
					} else {
						Request req = new Request("equip_pet");
						req.Add("character_id", tenant.transform.name);
						req.Add("pet_id", petList[offset].ID);
						JSONClient.SendRequest(req, (response, obj) => {
							AyLog.Log(response);
						});
						
						SelectPet(petList[offset].ID);
					}
				}
				else
				{
					// A locked pet is bought only if its price fits the stored beanz balance.
					// Otherwise the out-of-beanz dialog opens.
					if(petList[offset].Price <= DataStorage.db["currencies"]["Beanz"].Get<int>("balance"))
					{
						PetSystem.ins.BuyPet(PetBackgrounds[offset].PetIcon.material.mainTexture as Texture2D, petList[offset].Price, petList[offset].HarvestBeanz);
						// The confirm handler is reassigned for each attempt, so confirming buys
						// the pet most recently clicked.
						UIEventListener.Get(PetSystem.ins.ConfirmButton.gameObject).onClick =
								delegate(GameObject go2) {
									PetSystem.ins.ClosePopup();
									PetSystem.ins.Close();
						
									Request req = new Request("buy_pet", false);
									req.Add("character_id", tenant.transform.name);
									req.Add("pet_id", petList[offset].ID);
									JSONClient.SendRequest(req, (response, obj) => {
										// Unlocking and equipping happen only in the reply
										// callback, after the server handled buy_pet.
										petList[offset].Unlocked = true;
										SelectPet(petList[offset].ID);
										updateStatus();
										
										if (TutorialSystem.ins.isActive) {
											TutorialSystem.ins.Continue();
											PetSystem.ins.Close();
										}
									});
								};
					}
					else
					{
						OutOfBeanzDialog.ins.BringIn();
						AyLog.LogWarning("NOT ENOUGH BEANZ!");
					}
				}
				
				// Redraws right after the click. Purchases redraw again when their reply arrives.
				updateStatus();
			};
		}
		
		List<string> unlockedPets = new List<string>();
		
		// Tenant records are keyed by the tenant's transform name, which also serves as
		// character_id in requests.
		JSObject myTenant = DataStorage.db["user_game_world_characters"][tenant.transform.name];
		
		if (myTenant.Has("pets_unlocked")) {
			foreach (string s in myTenant.Get<System.Collections.ArrayList>("pets_unlocked")) {
				unlockedPets.Add(s);
			}
		}
		
		JSObject petDict = DataStorage.db["game_world_pets"];
		List<JSObject> petsToSort = new List<JSObject>();
		
		foreach (string key in petDict.GetKeys()) {
			// Null and non-object entries in game_world_pets are skipped.
			if (petDict[key] != null && petDict[key] is JSObject) {
				petsToSort.Add(petDict[key]);
			}
		}
		
		// Catalogue order is fixed by comparing sort_value as strings.
		petsToSort.Sort((o1, o2) => o1.Get<string>("sort_value").CompareTo(o2.Get<string>("sort_value")));
		
		foreach (JSObject pet in petsToSort) {
			Pet p = new Pet();
			
			p.ID = pet.Get<string>("id");
			p.Name = pet.Get<string>("title");
			p.Price = pet.Get<int>("price");
			p.HarvestTime = pet.Get<int>("beanz_interval");
			p.HarvestBeanz = pet.Get<int>("beanz_amount");
			p.Unlocked = unlockedPets.Contains(p.ID);
			
			// Without a current_pet field every pet stays unequipped.
			if (myTenant.Has("current_pet")) {
				p.Equipped = myTenant.Get<string>("current_pet") == p.ID;
			}
			
			petList.Add(p);
		}
		
		// Spawns the equipped pet on the tenant to match the loaded data.
		LoadPet();
		
		UIEventListener.Get(ArrowLeft.gameObject).onClick = Backwards;
		UIEventListener.Get(ArrowRight.gameObject).onClick = Forward;
		
		createTabs();
		updateStatus();
	}
	
	/// <summary>
	/// Equip/Unequip a pet onto the current tenant
	/// </summary>
	/// <param name="name">If name is empty, it will unequip the pet.</param>
	private void SelectPet(string name) {
		// An empty name unequips every pet and abandons the tenant's pet. Any other name equips
		// exactly the pet with that ID.
		if (name == string.Empty) {
			foreach (Pet p in petList) {
				p.Equipped = false;
				
				if (currentTenant != null) {
					currentTenant.AbandonPet();
				}
			}
		} else {
			foreach (Pet p in petList) {
				p.Equipped = p.ID == name;
			}
		}
		
		LoadPet();
	}
	
	private void LoadPet() {
		// Only the first equipped pet is adopted. The loop stops there, and with none equipped
		// nothing happens.
		foreach (Pet p in petList) {
			if (p.Equipped) {
				if (currentTenant != null) {
					currentTenant.AdoptPet(p.ID);
				}
				break;
			}
		}
	}
	
	private void createTabs() {
		// Tiles are created only on the first Init. Each pet gets a buy button, a background and
		// an info panel in one horizontal row.
		if (BuyButtons == null || BuyButtons.Count == 0) {
			BuyButtons = new List<BuyButton>();
			PetBackgrounds = new List<PetWindow>();
			PetInfos = new List<PetInfo>();
			
			for(int i=0; i<petList.Count; i++)
			{
				BuyButton buyButton = NGUITools.AddChild(Group.gameObject, BuyButtonPrefab.gameObject).GetComponent<BuyButton>();
				buyButton.transform.parent = Group;
				// Tiles sit 157 units apart from x = -225, so pet 2 lands at x = 89 and four tiles
				// span one 628-unit page.
				buyButton.transform.localPosition = new Vector3(-225 + 157*i, -120, -3);
				buyButton.transform.localScale *= 0.95f;
				BuyButtons.Add(buyButton);
				
				PetWindow petBackground = NGUITools.AddChild(Group.gameObject, PetBackgroundPrefab.gameObject).GetComponent<PetWindow>();
				petBackground.transform.parent = Group;
				petBackground.transform.localPosition = new Vector3(-225 + 157*i, 20, -3);
				petBackground.transform.localScale *= 0.95f;
				PetBackgrounds.Add(petBackground);
				
				PetInfo petInfo = NGUITools.AddChild(Group.gameObject, PetInfoPrefab.gameObject).GetComponent<PetInfo>();
				petInfo.transform.localPosition = new Vector3(-215 + 157*i, -70, -3);
				petInfo.transform.localScale *= 0.7f;
				PetInfos.Add(petInfo);
			}
			
			// During the tutorial the first tile gets its own UIPanel, so BringToFront can lift it
			// above the overlay.
			if (TutorialSystem.ins.isActive) {
				BuyButtons[0].gameObject.AddComponent<UIPanel>();
				PetBackgrounds[0].gameObject.AddComponent<UIPanel>();
				PetInfos[0].gameObject.AddComponent<UIPanel>();
			}
		}
	}
	
	private void updateStatus() {
		// The right arrow is enabled only if a later page exists. With 9 pets, page 1 checks 8 < 9
		// and is enabled, while page 2 checks 12 < 9 and is disabled.
		if (petList.Count > 4 && pageNumber*4+4 < petList.Count ) {
			ArrowRight.isEnabled = true;
		}
		else {
			ArrowRight.isEnabled = false;
		}
		
		if (pageNumber > 0) {
			ArrowLeft.isEnabled = true;
		}
		else {
			ArrowLeft.isEnabled = false;
		}
		
		// Every tile is refreshed, not just the current page, since all pages live side by side
		// under Group.
		for( int i=0; i<petList.Count; i++)
		{	
			if (petList[i] != null) {
				if (BuyButtons[i] != null) {
					if(petList[i].Equipped)
					{
						BuyButtons[i].SetStatus(BuyButton.BuyButtonStatus.EQUIPPED);
						PetBackgrounds[i].SetStatus(true, petList[i].ID);
					}
					else if(petList[i].Unlocked)
					{
						BuyButtons[i].SetStatus(BuyButton.BuyButtonStatus.UNLOCKED);
						PetBackgrounds[i].SetStatus(true, petList[i].ID);
					}
					else
					{
						BuyButtons[i].SetStatus(BuyButton.BuyButtonStatus.LOCKED, petList[i].Price);
						PetBackgrounds[i].SetStatus(false, petList[i].ID);
					}

					PetInfos[i].SetInfo(petList[i].HarvestBeanz);
				}
			}
			else {
				PetBackgrounds[i].Hide();
				BuyButtons[i].Hide();
				PetInfos[i].Hide();
			}
		}
	}
	
	private void Forward(GameObject go)	{
		goForward();
	}
	
	private void goForward() {
		if(pageNumber*4+4 < petList.Count)
		{
			// Direction -1 slides Group left by one page to reveal the next four pets.
			StartCoroutine(animateFields(-1));
			pageNumber++;
		}
	}
	
	private void Backwards(GameObject go)	{
		goBackwards();
	}
	
	private void goBackwards() {
		if(pageNumber > 0)
		{
			StartCoroutine(animateFields(1));
			pageNumber--;
		}
	}
	
	private void Update() {
		// Only the first touch counts, and only while the panel is visible and input isn't
		// blocked.
		if (visible && !UIManager.instance.blockInput && Input.touchCount > 0) {
			Touch t = Input.touches[0];
			switch(t.phase) {
			case TouchPhase.Began:
	            couldBeSwipe = true;
       		    startPos = t.position;
      		    startTime = Time.time;
				break;
			case TouchPhase.Moved:
				// Vertical drift beyond comfortZone cancels the swipe for the rest of this touch.
				if (Mathf.Abs(t.position.y - startPos.y) > comfortZone) {
					couldBeSwipe = false;
				}
				break;
			case TouchPhase.Ended:
					if (couldBeSwipe) {
	                    float deltaTime = Time.time - startTime;
	                    // Only the horizontal distance is measured. Moving 30 px right and 50 px
	                    // up counts as 30.
	                    float deltaSwipe = (new Vector3(t.position.x, 0, 0) - new Vector3(startPos.x, 0, 0)).magnitude;
 
		                if (deltaTime < maxSwipeTime && deltaSwipe > minSwipeDist) {
							float dir = Mathf.Sign(t.position.x - startPos.x);
							
							// A finger moving right shows the previous page, and one moving left
							// shows the next.
							if (dir > 0) {
								goBackwards();
							} else if (dir < 0) {
								goForward();	
							}
		                }
					}
				break;
			}
		}
	}
	
	/// <summary>
	/// Shifts Group by 628 × dir, one page. The timer rises 5 × deltaTime per frame, so the slide
	/// takes about 0.2 s. Input stays blocked until the final snap and redraw.
	/// </summary>
	private IEnumerator animateFields(int dir)
	{
		float timer = 0f;
		
		float speed = 5f;

		Vector3 curPos = Group.localPosition;
		Vector3 target = new Vector3(curPos.x + 628*dir, curPos.y, curPos.z);
		
		UIManager.instance.blockInput = true;
		
		while (timer < 1f) {
			Group.localPosition = Vector3.Slerp(curPos, target, timer);
			timer += Time.deltaTime * speed;
			yield return null;
		}
		
		// Slerp stops short of 1, so the position is set exactly to avoid drift.
		Group.localPosition = target;
		updateStatus();
		
		UIManager.instance.blockInput = false;
	}
	
	/// <summary>
	/// In the tutorial the first tile's parts move to z -170 to -195, drawing them in front. Reset
	/// is queued for the next tutorial step.
	/// </summary>
	public void BringToFront() {
		if (TutorialSystem.ins.isActive) {
			Transform t = BuyButtons[0].transform;
			t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -190);
			
			t = PetBackgrounds[0].transform;
			t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -170);
			
			t = PetButtons[0].transform;
			t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -195);
			
			t = PetInfos[0].transform;
			t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -180);
			
			TutorialSystem.onContinue += Reset;
		}
	}
	
	/// <summary>
	/// Unsubscribes first, so it runs once. It returns the tiles to z -3 and removes the UIPanels
	/// that createTabs added.
	/// </summary>
	private void Reset() {
		TutorialSystem.onContinue -= Reset;
		Transform t = BuyButtons[0].transform;
		t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -3);
		Destroy(t.gameObject.GetComponent<UIPanel>());
		
		t = PetBackgrounds[0].transform;
		t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -3);
		Destroy(t.gameObject.GetComponent<UIPanel>());

		t = PetButtons[0].transform;
		t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -3);
		
		t = PetInfos[0].transform;
		t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y, -3);
		Destroy(t.gameObject.GetComponent<UIPanel>());
	}
}
