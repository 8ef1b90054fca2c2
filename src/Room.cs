using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
/// <summary>
/// Holds one room's props, tenant and progress labels. Switches between viewing and an edit mode in
/// which props are dragged and reordered.
/// </summary>
public class Room : MonoBehaviour {

	public delegate void OnPropClickedDelegate(Transform t);

	/// <summary>
	/// The value is a z sign: RoomProp sets its z to (int)Layer - offset.
	/// </summary>
	public enum RoomLayer{
		BG = 1,
		FG = -1
	}

	public enum RoomMode{
		VIEW = 0,
		EDIT=1
	}

	public static readonly float scaleMod = 0.6f;		//bring prop pieces down to 60% of origianl size
	/// <summary>
	/// (1 - 0.6) * 0.5 = 0.2, half of the height lost by scaling.
	/// </summary>
	public static readonly float heightMod = (1f-scaleMod)*0.5f; //since it's scaled down we need to move it up to keep it aligned

	public string RoomID;
	public Transform TenantEditAnchor;																//Our Tenant object
	public CharacterBeanzHarvest BeanzCounter;
	[HideInInspector]
	public Transform Crate;

	public UISprite Nameplate;
	public UILabel MonsterName;

	private Transform MyTenant;
	private RoomMode currentMode = RoomMode.VIEW;
	private Vector3 oldTenantPos;
	private Vector3 oldTenantScale;

	private string _characterID;
	private string firstID;
	public string characterID{
		get{ return _characterID; }
		set{
			_characterID=value;
		}
	}
	
	public FloorRenderer Floor;			//our floor management
	public List<Transform> PropList = new List<Transform>();
	public Dictionary<string, UILabel> ProgressList = new Dictionary<string, UILabel>();


	public Tenant tenant;
	public OnPropClickedDelegate OnPropClicked;
	private List<RoomProp> roomProps = new List<RoomProp>(); //a collection of all props which have RoomProp scripts (not all props are draggable), saves us from searching high and low all the time
	private List<JSObject> keyList = new List<JSObject>();	//the character keys

	/// <summary>
	/// Decremented for every prop added, so the first prop gets 13, the next 12, and so on.
	/// BringToFront also treats 13 as the front.
	/// </summary>
	private int bgOffset = 13;	//this allows us to alter the z-order of our props in a way that matches with our 2D-open-order

	/// <summary>
	/// Wraps the prop in a new parent with the prop's name. The prop sits at the wrapper's origin,
	/// and the wrapper carries the position, the RoomProp and the bean arrow. With animate, a
	/// coroutine moves it to target; otherwise it is placed at once.
	/// </summary>
	public void AddProp(Transform prop, Transform beanArrowPrefab,  bool animate=false, Vector3? target=null, bool hasLevelUp=false){

		Vector3 scale = new Vector3();
		Vector3 pos = new Vector3();

		scale =prop.localScale;
		pos = prop.localPosition;

		Transform newParent = new GameObject(prop.name).transform;

		prop.gameObject.AddComponent<UIDragPanelContents>();
		
		prop.parent = newParent;
		prop.localPosition = Vector3.zero;
		prop.localScale = scale;


		PropList.Add (newParent);	//keep track of this prop

		// The handler receives the inner prop object, not the wrapper.
		UIEventListener.Get(prop.gameObject).onClick += (GameObject go) =>{
			if(OnPropClicked!=null)
				OnPropClicked(go.transform);
		};

		if (prop != null) {
			// The wrapper becomes a sibling of the room, not a child of it.
			newParent.parent = transform.parent;
			newParent.localPosition = pos;
			newParent.localScale = Vector3.one; //to make sure the room's transform doesn't change

			if(!animate){
				if(!hasLevelUp)
					prop.localScale=prop.localScale*scaleMod;		//for some reason the scale does not change *0.6, not for animation though
				
				// Raises the wrapper by half the prop's localScale.y so the prop stands on its
				// position; e.g. a height of 200 lifts it by 100.
				Vector3 p = newParent.localPosition;
				p.y+=prop.localScale.y*0.5f;
				newParent.localPosition = p;

				RoomProp rp = newParent.gameObject.AddComponent<RoomProp>();	//add a roomprop script to let us do some fancy movement like z-sorting, dragging, constrain to bounds, etc.
				rp.SetOffset(bgOffset--);		//keep track of offset
				roomProps.Add (rp);
				Transform ba = AddArrowToProp(newParent, beanArrowPrefab, hasLevelUp);			//add arrow
				rp.SetBeanArrow(ba.transform);
			}
			else{
				// A missing target falls back to zero with a warning instead of skipping the
				// animation.
				if(target==null){
					AyLog.LogWarning("target position was null!");
					target=Vector3.zero;
				}
				StartCoroutine(animatePropAdd(prop, beanArrowPrefab, (Vector3)target, hasLevelUp));
			}
		}
	}

	private IEnumerator animatePropAdd(Transform prop, Transform beanArrowPrefab, Vector3 targetPos, bool hasLevelUp=false){
		yield return null;											//we need one frame before the image resizes
		// Input stays blocked for the whole animation and is released at the end.
		UIManager.instance.blockInput = true;
		UISprite texture = prop.gameObject.GetComponent<UISprite>();
		texture.enabled = false;
		texture.enabled = true;
		float height = prop.localScale.y;
		// From here, prop is the wrapper, so the move and the RoomProp apply to it, while texture
		// still refers to the child sprite.
		prop = prop.parent;
		targetPos+=Vector3.up*height*0.5f;
		Vector3 start = prop.localPosition;

		// t advances by frame time, so the move lasts about one second; the following line snaps
		// to the exact target.
		for(float t=0f; t<1f; t+=Time.deltaTime){							//hard move up
			prop.localPosition = Vector3.Lerp(start, targetPos, t);
			yield return null;
		}
		prop.localPosition = targetPos;
		if(hasLevelUp){
			Material origMat = texture.material;
			// The material is copied so the shader and tint affect only this sprite. The original
			// is restored afterwards.
			texture.material = new Material(origMat);
			texture.material.shader = Shader.Find("UnlitAlpha");
			texture.color = new Color(0.5f, 0.5f, 0.5f, 1f);
			Vector3 startScale = texture.transform.localScale;
			// Undoes scaleMod: 120 / 0.6 = 200.
			Vector3 endScale = startScale/scaleMod;
			Vector3 origPos = prop.localPosition;
			// Raises the wrapper by half the height gained so the bottom edge stays put; growing
			// from 120 to 200 moves it up 40.
			Vector3 tgt = prop.localPosition+Vector3.up*(endScale.y-height)*0.5f;
			AyLog.Log("start="+origPos+"\ntarget="+tgt);
			// Dividing by 0.25 makes the grow last about a quarter of a second.
			for(float t=0f; t<1f; t+=Time.deltaTime/0.25f){							//grow to full size
				texture.transform.localScale = Vector3.Lerp(startScale, endScale, t);
				prop.localPosition = origPos*(1-t)+tgt*t;		//we're going to force our position to remain balanced
				texture.color = new Color(0.5f+0.5f*t, 0.5f+0.5f*t, 0.5f+0.5f*t);
				yield return null;
			}
			texture.material = origMat;
			texture.transform.localScale = startScale/scaleMod;

			prop.localPosition = tgt;		//we're going to force our position to remain balanced
			
			FloorMenu.ins.particleSys.transform.position = prop.position-Vector3.forward;
			FloorMenu.ins.particleSys.Clear();
			FloorMenu.ins.particleSys.Emit(50);

		}

		RoomProp rp = prop.gameObject.AddComponent<RoomProp>();	//add a roomprop script to let us do some fancy movement like z-sorting, dragging, constrain to bounds, etc.
		rp.SetOffset(bgOffset--);		//keep track of offset
		roomProps.Add (rp);
		Transform beanArrow = AddArrowToProp(prop, beanArrowPrefab, hasLevelUp);			//add arrow
		rp.SetBeanArrow(beanArrow.transform);

		UIManager.instance.blockInput = false;
	}

	private Transform AddArrowToProp(Transform prop, Transform beanArrowPrefab, bool hasLevelUp){
		float height = 100f;	//offset the beanarrow to ensure it's opening from the tip of the building
		
		Transform beanArrow =  NGUITools.AddChild(prop.gameObject, beanArrowPrefab.gameObject).transform;
		beanArrow.name = "BeanArrow";
		// The arrow sits between 80 and 100 above the wrapper's origin, chosen at random, at z
		// -50.
		beanArrow.localPosition = new Vector3(0f, height- UnityEngine.Random.value*20f, -50f);
		BeanArrow ba = beanArrow.GetComponent<BeanArrow>();
		ba.levelUp = hasLevelUp;
		ba.Show();
		ba.ResetAnimation(beanArrow.localPosition, 10f);
		return beanArrow;
	}

	/// <summary>
	/// For each non-null label, counts the purchased ingredients of the first available recipe that
	/// produces the placeable. Unlocked placeables show 0/5, and a placeable with no available
	/// recipe gets an empty label.
	/// </summary>
	public void UpdateProgress(){
		if(ProgressList.Count>0){
			foreach(KeyValuePair<string, UILabel> pair in ProgressList){
				if(pair.Value!=null){
					int curProgress = 0;
					//only count ingredients for placeables that aren't unlocked yet
					if(DataStorage.db["user_game_world_placeables"][pair.Key].Get<string>("progress")!="unlocked"){
						//find out the recipe id we need to build this tower
						string recipeid = string.Empty;
						JSObject recipes = DataStorage.db["game_world_recipes"];
						foreach(string key in recipes.GetKeys()){
							if(recipes[key].Get<string>("recipe_result_id")==pair.Key &&
							   DataStorage.db["user_game_world_recipes"][key].Get<string>("progress")=="available"){
								recipeid = key;
								break;
							}
						}
						if(string.IsNullOrEmpty(recipeid)){
							AyLog.LogWarning ("no valid recipe found for "+pair.Key+"!");
							pair.Value.text = string.Empty;
							continue;
						}
						
						JSObject ingreds = DataStorage.db["game_world_ingredients"];
						foreach(string key in ingreds.GetKeys()){
							if(ingreds[key].Get<string>("recipe_id")==recipeid &&
							   DataStorage.db["user_game_world_ingredients"][key].Get<string>("progress")=="purchased"){
								curProgress++;
							}
						}
					}
					// The denominator is always 5 and is never read from the recipe.
					pair.Value.text = curProgress + "/5";
				}
			}
		}
	}

	public void CheckTenant(){
		// The first call collects the characters that have an id, sorts them and caches the first
		// id.
		if (string.IsNullOrEmpty (firstID)) {
			JSObject characters = DataStorage.db["game_world_characters"];
			foreach(string characterKey in characters.GetKeys()){
				if(characters[characterKey]!=null &&
				   characters[characterKey] is JSObject &&
				   characters[characterKey].Has("id")){
					keyList.Add(characters[characterKey]);
				}
			}
			keyList.Sort((JSObject o1, JSObject o2) =>{
				// This is a string comparison, so "10" sorts before "9".
				return o1.Get<string>("sort_value").CompareTo(o2.Get<string>("sort_value"));
			});
			// Throws when no character has an id, because keyList is then empty.
			firstID = keyList[0].Get<string>("id");
		}

		if (DataStorage.db ["user_game_world_characters"].Has (characterID) &&
			DataStorage.db ["user_game_world_characters"][characterID].Get<string>("progress") == "unlocked") {
			// Requires MyTenant; SetMyTenant assigns it before calling this.
			MyTenant.GetComponent<Tenant> ().HideTenant (false);
			BeanzCounter.Hide(false);
			//move the coin box as well cause you don't need it
			if(Crate!=null)
				Crate.localPosition+=new Vector3(0f, 0f, 500f);
		} else {
			if (MyTenant != null) {
				MyTenant.GetComponent<Tenant> ().HideTenant (true);
			}
			BeanzCounter.Hide(true);
		}

		Nameplate.enabled = true;
		// characterID must exist in game_world_characters.
		MonsterName.text = DataStorage.db ["game_world_characters"] [characterID].Get<string> ("title");
	}

	/// <summary>
	/// Places the tenant beside the room, not inside it, at a fixed spot with 10x scale, then
	/// refreshes its visibility.
	/// </summary>
	public void SetMyTenant(Transform t){
		MyTenant = t;
		tenant = t.GetComponent<Tenant>();
		t.parent = transform.parent;
		t.localPosition = new Vector3(30f, -115f, -50f);		//manual repositioning
		t.localScale = new Vector3(10f, 10f, 1f);
		BeanzCounter.AssignTenant(t);
		CheckTenant ();
	}

	/// <summary>
	/// Only the first prop with a matching ID is toggled.
	/// </summary>
	public void ToggleProp(string propID){
		foreach (RoomProp rp in roomProps) {
			if(rp.ID==propID){
				rp.ToggleState();
				return;
			}
		}
	}

	/// <summary>
	/// Sends one set_placeables request for all purchased props, keyed by level_set_id and then id.
	/// Nothing is sent when no prop qualifies.
	/// </summary>
	private void saveProps(){
		//first we need to rebuild the jsobject
		JSObject finalObj = new JSObject();
		foreach(RoomProp rp in roomProps){
			if(DataStorage.db["user_game_world_placeables"][rp.ID]!=null){
				JSObject prop = rp.Prop;
				if(DataStorage.db["user_game_world_placeables"][rp.ID].Get<string>("progress")=="purchased"){
					string recipe = prop.Get<string>("level_set_id");
					string key = prop.Get<string>("id");
					// Read from the renderer, which SetState and ToggleState keep in step with the
					// collider.
					finalObj[recipe][key].Set("enabled", rp.renderer.enabled);
					finalObj[recipe][key].Set("x_position", (double)rp.transform.localPosition.x);
					finalObj[recipe][key].Set("z_order", rp.Offset);
				}
			}
		}
		if(finalObj.length>0){
			Request request = new Request("set_placeables", true);
			request.Add ("collectable_set_id", RoomID);
			request.Add ("placeable_json", finalObj.ToJSON ());
			JSONClient.SendRequest (request, null, false);
		}
	}

	private void OnTouchStart(Touch t){
		if(FloorMenu.ins.CurrentRoom!=this)
			return;
		
		Ray ray = Camera.main.ScreenPointToRay(t.position);
		RaycastHit hit;

		// The mask excludes the Placeable layer, and only hits whose parent is this room's
		// transform count.
		if(Physics.Raycast(ray, out hit, 1000f, ~(1 << LayerMask.NameToLayer("Placeable"))) && hit.transform.parent == transform){
			RoomProp rp = hit.transform.GetComponent<RoomProp>();
			if(rp!=null){
				rp.OnTouchStart(t);
				BringToFront(rp);
			}	
		}
	}

	private void Update(){
		if(currentMode==RoomMode.EDIT){
			if(Input.touchCount>0){
				// Only the first touch starts a drag; RoomProp.Update handles the move and the
				// release.
				switch(Input.touches[0].phase){
				case TouchPhase.Began: OnTouchStart(Input.touches[0]); break;
				}
			}
		}
	}

	/// <summary>
	/// Asks for offset 13 for this prop and one lower for each same-layer prop whose offset is
	/// above both its old offset and 1, then sorts the list by Offset.
	/// </summary>
	public void BringToFront(RoomProp prop){
		int oldOffset = prop.Offset;
		if(prop.Offset<13){
			prop.SetOffset(13);
		}
		foreach(RoomProp rp in roomProps){
			if(rp!=prop && rp.Layer == prop.Layer &&	//we only wanna update props from the same layer...otherwise we'd screw up the FG to BG order
			   rp.Offset>1 && rp.Offset>oldOffset){
				rp.SetOffset(rp.Offset-1);
			}
		}
		roomProps.Sort((RoomProp o1, RoomProp o2) =>{
			return o1.Offset.CompareTo(o2.Offset);
		});
	}

	/// <summary>
	/// The mode is stored even without a tenant, but the tenant moves, saving and counter hiding
	/// only run once a tenant is set.
	/// </summary>
	public void SwitchMode(RoomMode mode){
		currentMode = mode;
		if(MyTenant==null)
			return;

		switch(mode){
		case RoomMode.VIEW:
			CheckTenant();
			// showTenant puts back the position and scale that hideTenant stored; saveProps sends
			// the layout when leaving edit mode.
			showTenant();
			saveProps();
			MyTenant.GetComponent<Tenant> ().SetTenantPosition (Tenant.TenantPosition.FG);
			break;
		case RoomMode.EDIT:
			BeanzCounter.Hide (true);
			MyTenant.GetComponent<Tenant> ().SetTenantPosition (Tenant.TenantPosition.EDIT);
			hideTenant();
			break;
		}
	}

	//command from editview to save our room
	public void SaveRoom(){
		currentMode = RoomMode.VIEW;
		SwitchMode(currentMode);
	}

	private void hideTenant(){
		if (MyTenant != null&&TenantEditAnchor!=null) {
			oldTenantPos = MyTenant.localPosition;
			oldTenantScale = MyTenant.localScale;
			MyTenant.localPosition = TenantEditAnchor.localPosition;
			// Keeps the tenant's size but takes its facing, the sign of x, from the anchor.
			MyTenant.localScale = new Vector3(Mathf.Abs(oldTenantScale.x)* Mathf.Sign(TenantEditAnchor.localScale.x), oldTenantScale.y, oldTenantScale.z);
		} else {
			AyLog.LogWarning ("Tenant or TenantAnchorPoint not defined!");
		}
	}
	private void showTenant(){
		if (MyTenant != null) {
			MyTenant.localPosition = oldTenantPos;
			MyTenant.localScale = oldTenantScale;
		} else {
			AyLog.LogWarning ("Tenant not defined!");
		}
	}

	public void SetInputEnabled(bool inputEnabled){
		// Enabling turns the counter's collider on only for an unlocked character, while disabling
		// always turns it off. The crate button follows the flag either way.
		if(inputEnabled){
			if(DataStorage.db["user_game_world_characters"].Has(characterID) && 
			   DataStorage.db["user_game_world_characters"][characterID].Get<string>("progress")=="unlocked"){
				BeanzCounter.collider.enabled = inputEnabled;
			}
		} else {
			BeanzCounter.collider.enabled=inputEnabled;

		}
		if(Crate!=null) {
			Crate.GetComponentInChildren<UIButton>().collider.enabled=inputEnabled;
		}
	}
}
