/*
 * Builds and drives the floor screen for one house, whose id is the static stageid. When the panel
 * finishes entering, the house bundle is downloaded, and OnAssetDownload keeps that stage's
 * collectable sets sorted by sort_value. createHouses then builds floors 0 through 3 one after
 * another: each floor requests its four props, then its tenant, and only then moves on to the next
 * floor. The entry points (ShowCustomHouse, ShowCustomCharacter, the Show*Monster methods) set
 * stageid and goToChar; goToChar is used when the last floor is finished. Prop, body-jar and pet
 * clicks all go through clickedProp. That method either harvests beanz, opens the prop submenu, or
 * opens CraftMenu with callbacks (updateProps, boughtProp, updateBody, boughtBody) that refresh
 * the rooms afterwards. Focus and Unfocus move a single floor in and out of edit mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A static ins reference is set in Awake, so the rest of the game reaches this menu through
/// FloorMenu.ins rather than a scene lookup.
/// </summary>
public class FloorMenu : MonoBehaviour {

    public UIButton btnHome;
    public UIButton btnPinata;
    public UIScrollList scrollList;
    public GameObject FloorPrefab;
    public UILabel ItemTextPrefab;
    public Transform BeanArrowPrefab;
    public PropSubmenu propSubmenu;

    public AudioClip PlinthSound;

    /// <summary>
    /// Index of the floor in edit mode, or -1 when none is. AddPlaceable refuses to act at -1, and
    /// Unfocus resets the value to -1 after switching the floor back to view mode.
    /// </summary>
    int currentFocusFloor = -1;
    /// <summary>
    /// Filled in createHouses in the same order as the scroll list items. Because of that, index i
    /// here matches scrollList.GetItem(i), and ShowCharacter and Focus rely on this match.
    /// </summary>
    List<Room> roomList = new List<Room>();
    Room currentRoom;
    public Room CurrentRoom
    {
        get { return currentRoom; }
    }
    /// <summary>
    /// Collectable sets whose stage_id equals stageid, sorted ascending by sort_value. createHouses
    /// reads entry houseid to get each floor's RoomID and characterID.
    /// </summary>
    List<JSObject> sortedRoomList = new List<JSObject>();
    public static GameObject floorIcons;
    public static bool iconsReady = false;
    /// <summary>
    /// Static, so the chosen house survives leaving and re-entering the panel. downloadHouses and
    /// OnAssetDownload read it, and OnEnable skips this stage when looking for undownloaded houses.
    /// </summary>
    private static string _stageid = "stage1";
    public static string stageid {
        get { return _stageid; }
        set { _stageid = value; }
    }
    /// <summary>
    /// House bundle from the latest OnAssetDownload. createHouses loads one background texture per
    /// floor from it and abandons the build if it is null.
    /// </summary>
    AssetBundle bundle;
    /// <summary>
    /// Character whose floor should be shown once building ends. ShowMonster also uses it
    /// immediately when floors already exist, and createHouses clears it after use.
    /// </summary>
    string goToChar = null;
    /// <summary>
    /// Ensures that a pet harvest advances the tutorial only once for the life of this component,
    /// even if more pets are harvested.
    /// </summary>
    bool continuedTutorial = false;

    public static FloorMenu ins;
    void Awake()
    {
        FloorMenu.ins = this;
    }

    public Transform PetPrefab;
    public Transform HouseBorder;
    public Transform ShadowPrefab;
    public ParticleSystem particleSys;

    /// <summary>
    /// Wires the two buttons and the four UITransitionPanel hooks. Enter-start and enter-completed
    /// prepare and load the house. Exit-start persists and tears down the floors, and
    /// exit-transition frees unused assets.
    /// </summary>
    void Start()
    {
        UIEventListener.Get(btnHome.gameObject).onClick += BackToHouses;
        UIEventListener.Get(btnPinata.gameObject).onClick += ToPinatas;

        UITransitionPanel tp = GetComponent<UITransitionPanel>();
        tp.AddEnterStartDelegate(delegate() {
            // The border is hidden while the panel slides in and parked under the scroll list at y
            // -1118. It is only reactivated in the enter-completed hook, after the download has
            // started.
            HouseBorder.gameObject.SetActiveRecursively(false);
            HouseBorder.parent = scrollList.transform;
            HouseBorder.transform.localPosition = new Vector3(0f, -1118f, 0f);
        });
        tp.AddEnterCompletedDelegate(delegate(UITransitionPanel p) {
            // Unloads every bundle the loader holds before downloadHouses requests the current
            // house.
            AySingleton<MMAssetBundleLoader>.instance.UnloadAll(true);
            downloadHouses();
            // Hit-test results on this panel are routed to clickedProp, the same handler used for
            // room, jar and pet clicks.
            GetComponent<ZwonkHitTest>().onHitDelegate = clickedProp;
            hidePropSubmenu();
            HouseBorder.gameObject.SetActiveRecursively(true);
        });
        tp.AddExitTransitionDelegate(delegate(UITransitionPanel p) {
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        });
        tp.AddExitStartDelegate(delegate() {
            BeanzInteractiveHarvest.Clean();
            // Sends the queued harvest targets collected by clickedProp, then has the pinata menu
            // re-check currency when the response arrives.
            Harvest.SendRequest(delegate(JSObject obj)
            {
                PinataMenu.ins.CheckCurrency();
            });
            CraftMenu.ins.Dismiss(true);
            CurrencyHeader.ins.AutoUpdate = true;
            CurrencyHeader.ins.Refresh(true);
            Unfocus(true);
            // Each room saves itself before roomList and the scroll list are cleared. Otherwise
            // changes made on this visit would be lost with the floor objects.
            foreach (Room room in roomList)
            {
                room.SaveRoom();
            }
            roomList.Clear();
            FloorMenu.iconsReady = false;
            scrollList.ClearList(true);
            hidePropSubmenu();
        });
    }

    /// <summary>
    /// Only switches stageid and, if floors are already built, leaves focus mode. It does not
    /// rebuild the floors; that happens on the next enter transition through downloadHouses.
    /// </summary>
    public void ShowCustomHouse(Dictionary<string, string> parameters = null)
    {
        if (parameters.ContainsKey("house_id"))
        {
            FloorMenu.stageid = parameters["house_id"];
        }
        else
        {
            AyLog.Log("No house_id set");
        }

        // if we're already in the map screen, need to unload all floors and restart
        if (roomList.Count > 0)
        {
            Unfocus(true);
        }
    }

    /// <summary>
    /// stageid is assigned before character_id is checked, so a request with a house but no
    /// character still changes the house. goToChar is applied by createHouses after the last floor
    /// is built.
    /// </summary>
    public void ShowCustomCharacter(Dictionary<string, string> parameters = null)
    {
        if (parameters.ContainsKey("house_id"))
        {
            FloorMenu.stageid = parameters["house_id"];
        }
        else
        {
            AyLog.Log("No house_id set");
            return;
        }

        if (parameters.ContainsKey("character_id"))
        {
            goToChar = parameters["character_id"];
        }
        else
        {
            AyLog.Log("No character_id set");
            return;
        }
    }

    /// <summary>
    /// This method and the next two show the most advanced character that is already revealed; only
    /// ShowNextMonster looks for the next hidden one.
    /// </summary>
    public void ShowCurrentMonster(Dictionary<string, string> parameters = null)
    {
        ShowMonster(false);
    }
    public void ShowNewestCollection(Dictionary<string, string> parameters = null)
    {
        ShowMonster(false);
    }

    public void ShowZoomCollection(Dictionary<string, string> parameters = null)
    {
        ShowMonster(false);
    }

    public void ShowNextMonster(Dictionary<string, string> parameters = null)
    {
        ShowMonster(true);
    }

    /// <summary>
    /// Picks a house and a character from the static tables plus the user tables. Stages are sorted
    /// descending by sort_value, and the first one whose user progress is not "hidden" becomes the
    /// house. Characters in that house are then scanned: ascending for newOne, to find the first
    /// still-hidden one, or descending otherwise, to find the last revealed one. Example:
    /// characters with sort values "1", "2", "3", where 1 and 2 are revealed, give "2" for false
    /// and "3" for true.
    /// </summary>
    private void ShowMonster(bool newOne = true)
    {
        string house = string.Empty;
        string characterID = string.Empty;

        JSObject stages = DataStorage.db["game_world_stages"];
        JSObject userStages = DataStorage.db["user_game_world_stages"];

        List<JSObject> sortedStages = new List<JSObject>();
        // sort house order
        foreach (string key in stages.GetKeys())
        {
            if (stages[key] == null || !(stages[key] is JSObject) || !stages[key].Has("id")) continue;

            sortedStages.Add(stages[key]);
        }
        // sort
        sortedStages.Sort(delegate(JSObject o1, JSObject o2)
        {
            // sort_value is compared as a string, so "10" sorts before "9". Ordering follows
            // character codes, not numeric value.
            return o2.Get<string>("sort_value").CompareTo(o1.Get<string>("sort_value"));
        });

        foreach (JSObject o in sortedStages)
        {
            // Only stages with a user record whose progress is anything other than "hidden"
            // qualify. The break keeps the highest-sorted one.
            if ((userStages.Has(o.Get<string>("id")) && userStages[o.Get<string>("id")].Get<string>("progress") != "hidden"))
            {
                house = o.Get<string>("id");
                break;
            }
        }
        // sort floor order
        List<JSObject> sortedCharacters = new List<JSObject>();
        JSObject characters = DataStorage.db["game_world_characters"];
        JSObject userCharacters = DataStorage.db["user_game_world_characters"];
        foreach (string key in characters.GetKeys())
        {
            if (characters[key] == null || !(characters[key] is JSObject) || !characters[key].Has("id")) continue;

            sortedCharacters.Add(characters[key]);
        }
        if (newOne)
        {
            sortedCharacters.Sort(delegate(JSObject o1, JSObject o2)
            {
                return o1.Get<string>("sort_value").CompareTo(o2.Get<string>("sort_value"));
            });
        }
        else
        {
            sortedCharacters.Sort(delegate(JSObject o1, JSObject o2)
            {
                return o2.Get<string>("sort_value").CompareTo(o1.Get<string>("sort_value"));
            });
        }
        
        foreach (JSObject o in sortedCharacters)
        {
            if (newOne)
            {
                // newOne wants the first hidden character of the chosen house in ascending order,
                // which is the next monster to unlock.
                if ((userCharacters.Has(o.Get<string>("id")) && userCharacters[o.Get<string>("id")].Get<string>("progress") == "hidden") && o.Get<string>("stage_id") == house)
                {
                    characterID = o.Get<string>("id");
                    break;
                }
            }
            else
            {
                if ((userCharacters.Has(o.Get<string>("id")) && userCharacters[o.Get<string>("id")].Get<string>("progress") != "hidden") && o.Get<string>("stage_id") == house)
                {
                    characterID = o.Get<string>("id");
                    break;
                }
            }
        }
        
        // If nothing matched, house and characterID keep their initial empty values and are still
        // assigned here.
        FloorMenu.stageid = house;
        goToChar = characterID;

        // When floors are already built, the focus happens immediately. Otherwise goToChar waits
        // for createHouses to finish. The loop has no break, so every room with a matching
        // characterID gets Focus called.
        if (roomList.Count > 0)
        {
            for (int i = 0; i < roomList.Count; i++)
            {
                if (roomList[i].characterID == goToChar)
                {
                    Focus(i);
                }
            }
        }

    }

    /// <summary>
    /// Blocks input and scrolls the list from 0 to 1 and back. timer advances at half of deltaTime,
    /// so each direction takes about two seconds, with 0.2-second pauses. It ends at 0, then
    /// re-enables input and shows the basement hint message.
    /// </summary>
    IEnumerator housePreview()
    {
        float timer = 0f;
        UIManager.instance.blockInput = true;
        yield return new WaitForSeconds(0.2f);
        while (timer < 1f)
        {
            scrollList.ScrollListTo(timer, 0.5f);
            timer += Time.deltaTime * 0.5f;
            yield return null;
        }
        yield return new WaitForSeconds(0.2f);
        while (timer > 0f)
        {
            scrollList.ScrollListTo(timer, 0.5f);
            timer -= Time.deltaTime * 0.5f;
            yield return null;
        }
        scrollList.ScrollListTo(0f, 0.5f);
        UIManager.instance.blockInput = false;
        BottomMenu.ins.ShowCustomMessage("Start in the basement!", LDB.Text("StartWithCal"), "OK", string.Empty);
    }

    /// <summary>
    /// Stops any earlier shake first, so each enable starts at most one. It then looks for a stage,
    /// other than stage1 and the current one, that is unlocked but has no downloaded bundle file on
    /// disk; the first such stage shakes the home button and ends the scan.
    /// </summary>
    void OnEnable()
    {
        btnHome.StopAllCoroutines();
        // Nothing is checked until the data store is loaded with the stage table.
        if(DataStorage.db == null || !DataStorage.db.Has("game_world_stages"))
            return;

        foreach(string key in DataStorage.db["game_world_stages"].GetKeys())
        {
            if(key == "stage1")
            {
                continue;
            }

            if(key == FloorMenu.stageid)
            {
                continue;
            }

            int version = DataStorage.db["game_world_stages"][key].Get<int>("version");
            // Assumes every stage key also has a user stage record carrying progress.
            string progress = DataStorage.db["user_game_world_stages"][key].Get<string>("progress");
            string path = Application.persistentDataPath + "/Lantabex/houses/" + key + ".unity3d";
            AyLog.Log(key + " " + progress + "\n" + path + ": " + System.IO.File.Exists(path));
            if(progress == "unlocked" && !System.IO.File.Exists(path))
            {
                btnHome.StartCoroutine(Shake(btnHome.transform));
                break;
            }
        }
    }

    /// <summary>
    /// Activates the button before starting the coroutine. Shake loops forever, so it only ends
    /// when btnHome stops its coroutines, as OnEnable does.
    /// </summary>
    public void ShakeHouseButton()
    {
        btnHome.gameObject.SetActiveRecursively(true);
        btnHome.StartCoroutine(Shake(btnHome.transform));
    }

    /// <summary>
    /// Cancels all pending bundle requests when the panel is disabled, so their callbacks do not
    /// run against a hidden menu.
    /// </summary>
    void OnDisable()
    {
        AySingleton<MMAssetBundleLoader>.instance.CancelAll();
    }

    /// <summary>
    /// Cancels a pending request for the same house and callback first, so OnAssetDownload is not
    /// triggered twice. Input stays blocked and the spinner shown until createHouses finishes floor
    /// 3 or finds no bundle.
    /// </summary>
    void downloadHouses()
    {
        AySingleton<MMAssetBundleLoader>.instance.CancelDownload(MMAssetBundleLoader.AssetType.HOUSES, FloorMenu.stageid, OnAssetDownload);
        UIManager.instance.blockInput = true;
        MenuManager.Ins.ForceShowSpinner();
        AySingleton<MMAssetBundleLoader>.instance.GetBundle(MMAssetBundleLoader.AssetType.HOUSES, FloorMenu.stageid, OnAssetDownload, false);
    }

    /// <summary>
    /// Keeps the bundle and rebuilds sortedRoomList for the current stage. Floor building starts
    /// only if this component is still enabled when the download completes.
    /// </summary>
    void OnAssetDownload(AssetBundle ab, MMAssetBundleLoader.AssetType type, string id)
    {
        bundle = ab;
        JSObject roomSets = DataStorage.db["game_world_collectable_sets"];
        sortedRoomList.Clear();
        foreach (string key in roomSets.GetKeys())
        {
            if (roomSets[key] == null || !(roomSets[key] is JSObject) || roomSets[key].Get<string>("stage_id") != FloorMenu.stageid) continue;
            sortedRoomList.Add(roomSets[key]);
        }
        sortedRoomList.Sort(delegate(JSObject o1, JSObject o2)
        {
            return o1.Get<string>("sort_value").CompareTo(o2.Get<string>("sort_value"));
        });

        if (this.enabled)
        {
            createHouses(0);
        }
    }

    delegate void OnComplete();
    /// <summary>
    /// Runs one full sine period over about half a second, since timer advances at twice deltaTime.
    /// Example: at timer 0.25, sin(90°) is 1, so scale is default plus (0.1, -0.1, 0); at 0.75 the
    /// offsets reverse. The original scale is restored before the optional action runs.
    /// </summary>
    IEnumerator squeezeProp(Transform prop, OnComplete action = null)
    {
        Vector3 defaultScale = prop.localScale;
        float timer = 0f;
        while (timer < 1f)
        {
            prop.localScale = defaultScale + new Vector3(0.1f * Mathf.Sin(timer * 360f * Mathf.Deg2Rad), -0.1f * Mathf.Sin(timer * 360f * Mathf.Deg2Rad), 0f);
            timer += Time.deltaTime * 2f;
            yield return null;
        }
        prop.localScale = defaultScale;
        if (action != null)
        {
            action();
        }
    }

    /// <summary>
    /// Handles three kinds of click, told apart by data lookups on the object's name or components:
    /// a placeable, a character body recipe (a body jar image), or a pet. Clicks on a BeanArrow
    /// child count as clicks on the object it is attached to.
    /// </summary>
    void clickedProp(Transform prop)
    {
        if (prop == null) return;
        if(prop.name == "BeanArrow")
        {
            prop = prop.parent;
        }
        // While the craft menu is open, every prop, jar and pet click is ignored.
        if (CraftMenu.ins.Active) return;
        if (DataStorage.db["game_world_placeables"].Has(prop.name))
        {
            JSObject userPlaceable = DataStorage.db["user_game_world_placeables"][prop.name];
            // A level balance above 0 means the placeable has been built. At level 0 the code
            // instead looks for an available recipe that produces it.
            if (userPlaceable["currencies"]["level"].Get<int>("balance") > 0)
            {
                // harvestable_cl is the client-side flag. Both it and a positive beanz balance are
                // required to harvest; otherwise a built prop only opens its submenu.
                if (userPlaceable.Get<bool>("harvestable_cl") && userPlaceable["currencies"]["beanz"].Get<int>("balance") > 0)
                {
                    int balance = userPlaceable["currencies"]["beanz"].Get<int>("balance");

                    // Level 2 props add balance times level_modifier, truncated to int. Example:
                    // 10 beanz with a modifier of 0.5 gives 15.
                    if(userPlaceable["currencies"]["level"].Get<int>("balance") == 2)
                    {
                        balance += (int)(balance * DataStorage.db["game_world_placeables"][prop.name].Get<double>("level_modifier"));
                    }

                    // The harvest is queued for Harvest.SendRequest, which runs on panel exit. The
                    // flag and balance are cleared locally at once, so another click cannot
                    // collect the same beanz again.
                    Harvest.AddHarvestTarget(prop.name, "Placeable", balance);
                    DataStorage.db["user_game_world_placeables"][prop.name].Set("harvestable_cl", false);
                    BeanzInteractiveHarvest.Play(new Vector3(prop.position.x, prop.position.y, prop.position.z), balance, -90f, prop.parent);
                    StartCoroutine(squeezeProp(prop.parent));
                    userPlaceable["currencies"]["beanz"].Set("balance", 0);
                    hidePropSubmenu();
                }
                else
                {
                    showPropSubmenu(prop);
                }
            }
            else
            {
                // Opens crafting for the first recipe that produces this placeable and is
                // "available". If none is available, the click does nothing.
                JSObject recipes = DataStorage.db["game_world_recipes"];
                foreach (string key in recipes.GetKeys())
                {
                    if (recipes[key].Get<string>("recipe_result_id") == prop.name && DataStorage.db["user_game_world_recipes"][key].Get<string>("progress") == "available")
                    {
                        if (TutorialSystem.ins.isActive) TutorialSystem.ins.Continue();

                        // updateProps removes itself from onUnlockedProp when it runs.
                        CraftMenu.ins.onUnlockedProp += updateProps;
                        CraftMenu.ins.onBuyItem += boughtProp;
                        CraftMenu.ins.BringIn(key);
                        hidePropSubmenu();
                        return;
                    }
                }
            }
        }
        else if (DataStorage.db["game_world_recipes"].Has(prop.name))
        {
            // Body jar images are renamed to their character recipe id in createHouses, which is
            // how a jar click is found in the recipe table here.
            JSObject bodyPartSlot = DataStorage.db["user_game_world_recipes"][prop.name];
            if (bodyPartSlot.Get<string>("progress") != "completed")
            {
                hidePropSubmenu();
                Audio.PlayAudio(PlinthSound);
                // The collider is off during the squeeze so the jar cannot be clicked again. It is
                // re-enabled in the completion callback, after CraftMenu has been brought in.
                prop.collider.enabled = false;
                StartCoroutine(
                    squeezeProp(
                        prop.parent,
                        delegate()
                        {
                            if (TutorialSystem.ins.isActive) TutorialSystem.ins.Continue();

                            CraftMenu.ins.onUnlockedCharacter += updateBody;
                            CraftMenu.ins.onBuyItem += boughtBody;
                            CraftMenu.ins.BringIn(prop.name);
                            prop.collider.enabled = true;
                        }
                        )
                    );
            }
        }
        else if (prop.GetComponent<Pet>() != null)
        {
            Pet pet = prop.GetComponent<Pet>();
            // Pet beanz are stored on the owning character's record under petbeanz and are queued
            // with the target id "<tenant id>,pet".
            if (DataStorage.db["user_game_world_characters"][pet.TenantID].Get<bool>("harvestable_pet_cl") && DataStorage.db["user_game_world_characters"][pet.TenantID]["currencies"]["petbeanz"].Get<int>("balance") > 0)
            {
                int balance = DataStorage.db["user_game_world_characters"][pet.TenantID]["currencies"]["petbeanz"].Get<int>("balance");

                Harvest.AddHarvestTarget(pet.TenantID + ",pet", "Character", balance);
                DataStorage.db["user_game_world_characters"][pet.TenantID].Set("harvestable_pet_cl", false);
                BeanzInteractiveHarvest.Play(prop.position + new Vector3(0f,1f,-5f), balance, -2f, prop.parent);
                StartCoroutine(squeezeProp(prop));
                DataStorage.db["user_game_world_characters"][pet.TenantID]["currencies"]["petbeanz"].Set("balance", 0);
                if (TutorialSystem.ins.isActive && !continuedTutorial)
                {
                    continuedTutorial = true;
                    TutorialSystem.ins.Continue();
                }
            }
        }
    }
    /// <summary>
    /// The submenu hides itself after 10 seconds. Cancelling first restarts that countdown when
    /// another prop is selected.
    /// </summary>
    void showPropSubmenu(Transform prop)
    {
        CancelInvoke("hidePropSubmenu");
        propSubmenu.Show(prop, updateProps, boughtProp);
        Invoke("hidePropSubmenu", 10f);
    }
    /// <summary>
    /// Also cancels the pending auto-hide, so a later Invoke cannot hide a submenu opened
    /// afterwards.
    /// </summary>
    void hidePropSubmenu()
    {
        CancelInvoke("hidePropSubmenu");
        propSubmenu.Hide();
        CharacterBeanzRenderer.HideAll();
    }
    void buyPets()
    {
    }
    
    /// <summary>
    /// Maps the recipe to its resulting placeable and that placeable's set_id to a room. Only the
    /// matching room recomputes its progress.
    /// </summary>
    void boughtProp(string recipe_id, string[] item_ids)
    {
        string id = DataStorage.db["game_world_recipes"][recipe_id].Get<string>("recipe_result_id");

        foreach (Room r in roomList)
        {
            if (r.RoomID == DataStorage.db["game_world_placeables"][id].Get<string>("set_id"))
            {
                r.UpdateProgress();
                break;
            }
        }
    }

    void boughtBody(string recipe_id, string[] item_ids)
    {
        //gets called when you buy something on the body screen
        AyLog.Log("bought charpart from recipe: " + recipe_id);
        RefreshBodyParts();
    }

    /// <summary>
    /// Four part names, one for each of the four body jars per floor, in the same order.
    /// </summary>
    public readonly static string[] bodyPartIDs = new string[] { "battery", "brain", "hand", "foot" };
    /// <summary>
    /// Recomputes jar state on every floor from the ingredient tables. First it gathers each jar's
    /// PartID, then counts, per recipe, the total and the purchased ingredients. Floors whose
    /// character is no longer hidden have their jars hidden. On the others each jar shows
    /// bought/total and a material strength of bought/total; example: 3 of 5 gives 0.6, and 5 of 5
    /// unlocks the jar at strength 1.
    /// </summary>
    private void RefreshBodyParts()
    {
        List<string> parts_char_recipes = new List<string>();
        for (int i = 0; i < scrollList.Count; i++)
        {
            FloorRenderer floor = scrollList.GetItem(i).gameObject.GetComponent<FloorRenderer>();
            for (int j = 0; j < floor.BodyJarList.Count; j++)
            {
                parts_char_recipes.Add(floor.BodyJarList[j].PartID);
            }
        }
        string[] part_recipes = parts_char_recipes.ToArray();
        Dictionary<string, int> bought_ingredients = new Dictionary<string, int>();
        Dictionary<string, int> total_ingredients = new Dictionary<string, int>();
        // Keys are part recipe ids, so a repeated PartID just resets the same counters to 0.
        for (int i = 0; i < part_recipes.Length; i++)
        {
            bought_ingredients[part_recipes[i]] = 0;
            total_ingredients[part_recipes[i]] = 0;
        }
        JSObject allIngredients = DataStorage.db["game_world_ingredients"];
        foreach (string ingredient_id in allIngredients.GetKeys())
        {
            string recipe = DataStorage.db["game_world_ingredients"][ingredient_id].Get<string>("recipe_id");
            if (MultiMatchString(recipe, part_recipes))
            {
                // Only ingredients whose recipe_id is one of the jar recipes are counted, so the
                // dictionary lookups here always find their key.
                total_ingredients[recipe]++;
                if (DataStorage.db["user_game_world_ingredients"][ingredient_id].Get<string>("progress") == "purchased")
                {
                    bought_ingredients[recipe]++;
                }
            }
        }
        for (int i = 0; i < scrollList.Count; i++)
        {
            FloorRenderer floor = scrollList.GetItem(i).gameObject.GetComponent<FloorRenderer>();
            if (DataStorage.db["user_game_world_characters"][floor.FloorRoom.characterID].Get<string>("progress") != "hidden")
            {
                foreach (BodyJar bj in floor.BodyJarList) bj.Hide();
                continue;
            }
            for (int j = 0; j < floor.BodyJarList.Count; j++)
            {
                string recipe = floor.BodyJarList[j].PartID;
                float strength = (float)(bought_ingredients[recipe]) / (float)(total_ingredients[recipe]);
                floor.BodyJarList[j].SetProgress(bought_ingredients[recipe], total_ingredients[recipe]);
                if (strength >= 1f)
                {
                    floor.BodyJarList[j].Unlock();
                    floor.BodyJarList[j].SetMaterialStrength(1f);
                    string partID = bodyPartIDs[j];
                }
                else
                {
                    floor.BodyJarList[j].SetMaterialStrength(strength);
                }
            }
        }

    }
    /// <summary>
    /// Linear membership test of s1 in matches, using string equality.
    /// </summary>
    private bool MultiMatchString(string s1, string[] matches)
    {
        foreach (string s in matches)
        {
            if (s == s1) return true;
        }
        return false;
    }

    /// <summary>
    /// CraftMenu callback once a prop is unlocked. In the room whose RoomID equals the placeable's
    /// set_id, progress is updated and the old prop object with the same name is destroyed and
    /// removed from PropList. The new prop is added, animated toward target. Beanz harvesting is
    /// enabled when level minus 1 is at least 1, which is the level &gt;= 2 rule createHouses uses.
    /// The handler unsubscribes itself whether or not a room matched.
    /// </summary>
    void updateProps(Transform newprop, Vector3 target)
    {
        foreach (Room r in roomList)
        {
            if (r.RoomID == DataStorage.db["game_world_placeables"][newprop.name].Get<string>("set_id"))
            {
                r.UpdateProgress();
                int oldidx = -1;
                for (int i = 0; i < r.PropList.Count; i++)
                {
                    if (r == null)
                    {
                        AyLog.LogWarning("[updateProps] room is null on iteration " + i);
                        continue;
                    }
                    if (r.PropList[i].name == newprop.name)
                    {
                        Destroy(r.PropList[i].gameObject);
                        oldidx = i;
                        break;
                    }
                }
                // oldidx stays -1 when no prop with that name was found, and then nothing is
                // removed.
                if (oldidx >= 0 && oldidx < r.PropList.Count)
                    r.PropList.RemoveAt(oldidx);
                bool isBeanzHarvestable = DataStorage.db["user_game_world_placeables"][newprop.name]["currencies"]["level"].Get<int>("balance") - 1 >= 1;
                r.AddProp(newprop, BeanArrowPrefab, true, target, isBeanzHarvestable);
                // Both the server-side and client-side harvest flags are set, so clickedProp
                // allows harvesting the new prop.
                DataStorage.db["user_game_world_placeables"][newprop.name].Set("harvestable", true);
                DataStorage.db["user_game_world_placeables"][newprop.name].Set("harvestable_cl", true);
                CraftMenu.ins.Dismiss(true);
                break;
            }
        }
        CraftMenu.ins.onUnlockedProp -= updateProps;
    }
    /// <summary>
    /// Asks every built room to re-evaluate its tenant.
    /// </summary>
    public void CheckFloors()
    {
        foreach (Room r in roomList)
        {
            r.CheckTenant();
        }
    }

    
    /// <summary>
    /// CraftMenu callback when a character body recipe completes. If the character is now revealed,
    /// its floor's jars are hidden, the monster is revealed and all four harvest flags are set.
    /// Otherwise only the finished body part is shown in an "Almost there" dialog.
    /// </summary>
    void updateBody(string recipe, string recipe_result_id)
    {
        //this is called when the last piece of a zonk body is collected
        CraftMenu.ins.onUnlockedCharacter -= updateBody;
        if (DataStorage.db["user_game_world_characters"][recipe_result_id].Get<string>("progress") != "hidden")
        {
            for (int i = 0; i < roomList.Count; i++)
            {
                if(recipe_result_id == roomList[i].characterID)
                {
                    // The Room sits on a child of the floor object, so the FloorRenderer is taken
                    // from the room's parent.
                    FloorRenderer floor = roomList[i].transform.parent.GetComponent<FloorRenderer>();
                    for (int j = 0; j < floor.BodyJarList.Count; j++)
                    {
                        floor.BodyJarList[j].Hide();
                    }
                    ShowCharacter(recipe_result_id);
                    DataStorage.db["user_game_world_characters"][recipe_result_id].Set("harvestable", true);
                    DataStorage.db["user_game_world_characters"][recipe_result_id].Set("harvestable_pet", true);
                    DataStorage.db["user_game_world_characters"][recipe_result_id].Set("harvestable_cl", true);
                    DataStorage.db["user_game_world_characters"][recipe_result_id].Set("harvestable_pet_cl", true);
                    continue;
                }
            }
            return;
        }
        // The recipe id ends in its part number, so "…_character_recipe3" gives index 2. Only the
        // last character is parsed, so the number must be a single digit from 1 to 4.
        int bodyPartIndex = int.Parse(recipe.Substring(recipe.Length - 1)) - 1;
        Transform bodyPart = null;
        for (int i = 0; i < roomList.Count; i++)
        {
            if (recipe_result_id == roomList[i].characterID)
            {
                FloorRenderer floor = roomList[i].transform.parent.GetComponent<FloorRenderer>();
                bodyPart = floor.BodyJarList[bodyPartIndex].ItemImage.transform;
            }
        }

        // The jar image is cloned into its own UIPanel under this menu so it can be shown above
        // the floors. The clone is destroyed when the dialog button is pressed.
        GameObject bodyPartPanel = new GameObject();
        bodyPartPanel.name = "[Panel] BodyPart";
        bodyPartPanel.AddComponent<UIPanel>();
        bodyPartPanel.transform.parent = transform;
        bodyPartPanel.transform.localScale = Vector3.one;
        
        bodyPart = NGUITools.AddChild(bodyPartPanel, bodyPart.gameObject).transform;
        bodyPart.GetComponent<UISprite>().MakePixelPerfect();
        bodyPart.localScale *= 1.5f;
        // The drag component is removed so the revealed copy does not drag the scroll list.
        Destroy(bodyPart.GetComponent<UIDragPanelContents>());
        
        StartCoroutine(CraftMenu.ins.Reveal(bodyPart, delegate ()
        {
            GenericDialog.ins.BringIn();
            GenericDialog.ins.SetTitle("Almost there...");
            GenericDialog.ins.SetDescriptionAndImage("You're one step\ncloser to unlocking\na new monster!");
            GenericDialog.ins.SetTime(string.Empty);
            GenericDialog.ins.SetBeanz(-1);
            GenericDialog.ins.AddButtonCallback(delegate() {
                Destroy(bodyPartPanel);
                CraftMenu.ins.Dismiss(true);
            });
        }));
    }

    /// <summary>
    /// Loads the character's ZWONK bundle and instantiates its main asset, then finds the room
    /// index for the character. After the reveal dialog's button is pressed, the tenant is placed
    /// on the scroll list item at that same index. If no room matches, a warning is logged before
    /// anything is revealed.
    /// </summary>
    void ShowCharacter(string char_id)
    {
        AySingleton<MMAssetBundleLoader>.instance.GetBundle(
            MMAssetBundleLoader.AssetType.ZWONK,
            char_id,
            delegate(AssetBundle bundle, MMAssetBundleLoader.AssetType type, string id)
            {
                GameObject tenant = Instantiate(bundle.mainAsset) as GameObject;
                int room_id = -1;
                for (int i = 0; i < roomList.Count; i++)
                {
                    if (char_id == roomList[i].characterID)
                    {
                        room_id = i;
                        break;
                    }
                }
                if (room_id == -1)
                {
                    AyLog.LogWarning("no room found for " + char_id);
                    return;
                }
                StartCoroutine(CraftMenu.ins.Reveal(tenant.transform, delegate()
                {
                    GenericDialog.ins.BringIn();
                    GenericDialog.ins.SetTitle("Monster unlocked!");
                    GenericDialog.ins.SetDescriptionAndImage("You've unlocked " + DataStorage.db["game_world_characters"][char_id].Get<string>("title") + "!");
                    GenericDialog.ins.SetBeanz(-1);
                    GenericDialog.ins.SetTime(string.Empty);
                    GenericDialog.ins.AddButtonCallback(
                        delegate()
                        {
                            CraftMenu.ins.Dismiss(true);
                            if (TutorialSystem.ins.isActive) TutorialSystem.ins.Continue();
                            FloorRenderer floor = scrollList.GetItem(room_id).gameObject.GetComponent<FloorRenderer>();
                            CreateTenant(tenant, floor, char_id);
                        }
                    );
                }, new Vector3(0f, 20f, -100f)));
            }, false);
    }

    /// <summary>
    /// Turns an instantiated character into the room's tenant. It adds a shadow child at a fixed
    /// size and a bean arrow above the character at z 100. It also creates a pet whose clicks go
    /// through clickedProp, where the Pet component marks them as pet harvests.
    /// </summary>
    void CreateTenant(GameObject tenant, FloorRenderer room, string charID)
    {
        
        Tenant t = tenant.AddComponent<Tenant>();
        t.MyRoom = room.FloorRoom;
        t.name = charID;
        room.FloorRoom.SetMyTenant(tenant.transform);
        Transform shadow = NGUITools.AddChild(t.gameObject, ShadowPrefab.gameObject).transform;
        shadow.localScale = new Vector3(15.3f, 4.2f, 1f);
        shadow.localPosition = new Vector3(0f, 0f, -5f);
        Transform beanArrow = NGUITools.AddChild(tenant.gameObject, BeanArrowPrefab.gameObject).transform;
        beanArrow.name = "BeanArrow";
        // The top of the default animation clip's bounds puts the arrow just above the character.
        beanArrow.localPosition = new Vector3(0f, tenant.animation.clip.localBounds.max.y, 100f);
        beanArrow.localScale = new Vector3(0.1f, 0.1f, 1f);
        BeanArrow beanArr = beanArrow.GetComponent<BeanArrow>();
        beanArr.beanType = BeanArrow.BeanType.CHARACTER;
        beanArr.ID = charID;
        beanArr.ResetAnimation(beanArrow.localPosition, 1f);
        t.beanArrow = beanArr;
        Transform pet = Instantiate(PetPrefab) as Transform;
        UIEventListener.Get(pet.gameObject).onClick += delegate(GameObject go)
        {
            clickedProp(pet);
        };
        t.AssignPet(pet);
        PetSystem.ins.InitialCheck(t);
    }

    /// <summary>
    /// Builds floor houseid, then continues with houseid + 1 from inside the last callback of this
    /// floor, so floors are built strictly one at a time. The floor object is added to the scroll
    /// list and roomList first. Each of its four props is requested from the HOUSEPROPS bundle,
    /// followed by the tenant from the ZWONK bundle.
    /// </summary>
    void createHouses(int houseid)
    {
        // A missing house bundle ends the whole build and releases the input block and spinner set
        // by downloadHouses.
        if (bundle == null)
        {
            AyLog.LogWarning("Bundle is null!");
            UIManager.instance.blockInput = false;
            MenuManager.Ins.HideSpinner();
            return;
        }
        bool hasCharacter = false;
        GameObject floor = (GameObject)Instantiate(FloorPrefab);
        scrollList.AddItem(floor);
        FloorRenderer room = floor.GetComponent<FloorRenderer>();
        UIEventListener.Get(room.FloorRoom.gameObject).onPress += delegate(GameObject go, bool pressed)
        {
            if (pressed)
            {
                hidePropSubmenu();
            }
        };
        room.FloorRoom.OnPropClicked += clickedProp;
        roomList.Add(room.FloorRoom);
        room.FloorRoom.RoomID = sortedRoomList[houseid].Get<string>("id");
        // characterID is the set id up to "_set". Example: a set id of "abc_set1" gives "abc". The
        // id must contain "_set".
        room.FloorRoom.characterID = sortedRoomList[houseid].Get<string>("id").Substring(0, sortedRoomList[houseid].Get<string>("id").IndexOf("_set"));
        string charID = room.FloorRoom.characterID;
        room.SetMaterial(bundle.Load("BackgroundTexture_" + houseid) as Texture2D);
        
        // Props are numbered 1 to 4, named "<character>_placeable<n>".
        for (int i = 1; i < 5; i++)
        {
            // 0 means the placeable is still hidden: the "_0" bundle variant is requested and a
            // progress label is attached. 1 requests the "_1" variant.
            int previousStatus = 0;
            JSObject placeable = DataStorage.db["user_game_world_placeables"][charID + "_placeable" + i];
            if (placeable.Get<string>("progress") == "hidden")
            {
                previousStatus = 0;
            }
            else
            {
                previousStatus = 1;
            }
            // A copy is needed because the for-loop variable i is shared by all four closures and
            // would read 5 when the callbacks run.
            int propnumber = i;
            AssetBundleLoader<MMAssetBundleLoader.AssetType, MMAssetBundleLoader>.Callback onPropsLoaded = delegate(AssetBundle ab, MMAssetBundleLoader.AssetType type, string id)
            {
                if (ab != null)
                {
                    GameObject prop = ab.Load(charID + "_placeable" + propnumber) as GameObject;
                    if (prop != null)
                    {
                        GameObject placeableProp = Instantiate(prop) as GameObject;
                        placeableProp.name = charID + "_placeable" + propnumber;
                        UILabel iPopup = null;
                        if (previousStatus == 0)
                        {
                            iPopup = Instantiate(ItemTextPrefab) as UILabel;
                            room.FloorRoom.ProgressList.Add(placeableProp.name, iPopup);
                        }


                        // Level 2 or higher makes the prop beanz-harvestable when added, matching
                        // the rule in updateProps.
                        int level = DataStorage.db["user_game_world_placeables"][placeableProp.name]["currencies"]["level"].Get<int>("balance");

                        room.FloorRoom.AddProp(placeableProp.transform, BeanArrowPrefab, false, null, level >= 2);
                        if (iPopup != null)
                        {
                            Vector3 defaultScale = iPopup.transform.localScale;
                            iPopup.transform.parent = placeableProp.transform.parent;
                            iPopup.transform.localScale = defaultScale;
                            iPopup.transform.localPosition = new Vector3(0f, 0f, -2f);
                        }
                    }
                }
                else
                {
                    AyLog.LogError("Could not load " + charID + "_placeable" + propnumber + " from bundle!");
                    room.FloorRoom.AddProp(null, BeanArrowPrefab, false, null, false);
                }

                // Progress is recomputed when the callback for prop 4 runs.
                if (propnumber == 4)
                {
                    room.FloorRoom.UpdateProgress();
                }

                // Body jars are set up once per floor, from prop 1's callback, and only when the
                // character's user record is not "unlocked".
                if (propnumber == 1 && DataStorage.db["user_game_world_characters"].Has(room.FloorRoom.characterID) && DataStorage.db["user_game_world_characters"][room.FloorRoom.characterID].Get<string>("progress") != "unlocked")
                {
                    room.ShowBodyGlobes();

                    for (int j = 0; j < 4; j++)
                    {
                        string char_recipe = charID + "_character_recipe" + (j + 1);
                        int count = 0;
                        int total = 0;
                        foreach (string key in DataStorage.db["game_world_ingredients"].GetKeys())
                        {
                            if (DataStorage.db["game_world_ingredients"][key].Get<string>("recipe_id") == char_recipe)
                            {
                                if (DataStorage.db["user_game_world_ingredients"][key].Get<string>("progress") == "purchased")
                                {
                                    count++;
                                }
                                total++;
                            }
                        }

                        // The image is renamed to the recipe id so that clickedProp can find it in
                        // the recipe table.
                        room.BodyJarList[j].PartID = char_recipe;
                        room.BodyJarList[j].ItemImage.name = room.BodyJarList[j].PartID;
                        UIEventListener.Get(room.BodyJarList[j].ItemImage.gameObject).onClick += delegate(GameObject go)
                        {
                            clickedProp(go.transform);
                        };
                        room.BodyJarList[j].SetProgress(count, total);

                        if (DataStorage.db["user_game_world_recipes"][char_recipe].Get<string>("progress") == "completed")
                        {
                            room.BodyJarList[j].HideProgress();
                            room.BodyJarList[j].Unlock();
                        }
                        else
                        {
                            JSObject ingredients = DataStorage.db["game_world_ingredients"];
                            float strength = 0f;
                            foreach (string key in ingredients.GetKeys())
                            {
                                if (ingredients[key].Get<string>("recipe_id") == char_recipe)
                                {
                                    if (DataStorage.db["user_game_world_ingredients"][key].Get<string>("progress") == "purchased")
                                    {
                                        // Each purchased ingredient adds 0.2. Example: three
                                        // purchases give 0.6 and five give 1.0; dividing by 1f
                                        // leaves the value unchanged.
                                        strength += 0.2f;
                                    }
                                }
                            }

                            room.BodyJarList[j].SetMaterialStrength(strength / 1f);
                        }
                    }
                }

                // The tenant load, and with it the move to the next floor, is started by whichever
                // prop callback finds four props in PropList.
                if (room.FloorRoom.PropList.Count == 4)
                {
                    AssetBundleLoader<MMAssetBundleLoader.AssetType, MMAssetBundleLoader>.Callback onTenantLoaded = delegate(AssetBundle ab2, MMAssetBundleLoader.AssetType type2, string id2)
                    {
                        // A tenant is created when the character has no user record or is
                        // "unlocked". Otherwise the body globes stay visible and the floor has no
                        // tenant.
                        if (!DataStorage.db["user_game_world_characters"].Has(room.FloorRoom.characterID) || DataStorage.db["user_game_world_characters"][room.FloorRoom.characterID].Get<string>("progress") == "unlocked")
                        {
                            room.HideBodyGlobes();

                            GameObject tenant = Instantiate(ab2.mainAsset) as GameObject;
                            if (tenant == null)
                            {
                                AyLog.LogWarning("Could not find tenant for house " + houseid);
                            }
                            else
                            {
                                CreateTenant(tenant, room, room.FloorRoom.characterID);
                                hasCharacter = true;
                            }
                        }
                        room.FloorRoom.CheckTenant();

                        floor.GetComponent<FloorRenderer>().SetParentScrollList(this, houseid);
                        // Floors 0 to 3 are built. The current character's ZWONK bundle is
                        // unloaded before the next floor is requested.
                        if (houseid < 3)
                        {
                            houseid++;
                            AySingleton<MMAssetBundleLoader>.instance.UnloadBundle(MMAssetBundleLoader.AssetType.ZWONK, charID, false);
                            createHouses(houseid);
                        }
                        else
                        {
                            //All floors have been spawned, do last checks and set input blocked false!
                            if (!string.IsNullOrEmpty(goToChar))
                            {
                                // Focus scrolls to the floor and Unfocus returns it to view mode.
                                // This leaves the list positioned at the requested character's
                                // floor without staying in edit mode.
                                for (int k = 0; k < roomList.Count; k++)
                                {
                                    if (roomList[k].characterID == goToChar)
                                    {
                                        Focus(k);
                                        Unfocus(true);
                                        break;
                                    }
                                }
                                goToChar = null;
                            }

                            // Last floor done: bundles are unloaded, memory is collected, and the
                            // input block and spinner from downloadHouses are released.
                            AySingleton<MMAssetBundleLoader>.instance.UnloadAll(false);
                            System.GC.Collect();
                            UIManager.instance.blockInput = false;
                            MenuManager.Ins.HideSpinner();
                        }
                    };
                    AySingleton<MMAssetBundleLoader>.instance.GetBundle(MMAssetBundleLoader.AssetType.ZWONK, charID, onTenantLoaded, false);

                }
            };
            AySingleton<MMAssetBundleLoader>.instance.GetBundle(MMAssetBundleLoader.AssetType.HOUSEPROPS, charID + "_" + previousStatus, onPropsLoaded, false);

        }
    }

    /// <summary>
    /// While the place_placeable goal is in progress, the current room is saved. currentRoom is
    /// only set by Focus.
    /// </summary>
    public void TriggerGoalSystem()
    {
        JSObject userGoals = DataStorage.db["user_game_world_goals"];
        foreach (string key in userGoals.GetKeys())
        {
            if (userGoals[key] is JSObject && userGoals[key].Get<string>("progress") == "in_progress")
            {
                if (key == "place_placeable")
                {
                    currentRoom.SaveRoom();
                }
            }
        }
    }

    void BackToHouses(GameObject go)
    {
        MenuManager.Ins.ShowPanel("Map");
    }
    /// <summary>
    /// Input is blocked and the spinner shown before the minigame launches. Nothing here releases
    /// them.
    /// </summary>
    void ToPinatas(GameObject go)
    {
        UIManager.instance.blockInput = true;
        MenuManager.Ins.ForceShowSpinner();
        MinigameManager.ins.LaunchGame("pinata");
    }
    void HideCollection(GameObject go)
    {
        Unfocus(true);
        scrollList.controlIsEnabled = true;
    }
    void OnExitTapped(GameObject go)
    {
        Unfocus(true);
    }
    /// <summary>
    /// Enabled scroll control means no floor is focused, so this either focuses the index or leaves
    /// focus.
    /// </summary>
    public void ToggleFocus(int index)
    {
        if (scrollList.controlIsEnabled)
        {
            Focus(index);
        }
        else
        {
            Unfocus(true);
        }
    }

    /// <summary>
    /// Focuses the floor one index below the character's room, except at index 0. Example: a
    /// character in room 2 calls Focus(1).
    /// </summary>
    public void Focus(string charName)
    {
        for (int i = 0; i < roomList.Count; i++)
        {
            if (roomList[i].characterID == charName)
            {
                if (i == 0)
                {
                    Focus(0);
                }
                else
                {
                    Focus(i - 1);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Only the upper bound of index is checked. The list scrolls to the floor and stops accepting
    /// drags, the room switches to edit mode, and input is enabled on the focused room alone.
    /// </summary>
    public void Focus(int index, string recipe = "")
    {
        hidePropSubmenu();
        if (index >= scrollList.Count)
        {
            AyLog.LogError("floor index out of bounds: received " + index + ", list contains " + scrollList.Count);
            return;
        }
        scrollList.ScrollListToIndex(index, 0.625f);
        scrollList.controlIsEnabled = false;
        FloorRenderer floor = scrollList.GetItem(index).gameObject.GetComponent<FloorRenderer>();
        currentRoom = floor.FloorRoom;
        if (floor != null)
        {
            if (floor.FloorRoom != null)
            {
                floor.FloorRoom.SwitchMode(Room.RoomMode.EDIT);
            }
            else
            {
                AyLog.LogWarning("Floor has no room assigned!");
            }
        }
        currentFocusFloor = index;
        for (int i = 0; i < roomList.Count; i++)
        {
            roomList[i].SetInputEnabled(i == index);
        }
    }
    /// <summary>
    /// Returns at once when nothing is focused, so repeated calls are harmless. Scroll control is
    /// re-enabled before the floor lookup, so it stays enabled even if that lookup fails.
    /// </summary>
    public void Unfocus(bool dismissCraftMenu = true)
    {
        if (scrollList.controlIsEnabled) return;
        scrollList.controlIsEnabled = true;
        if (dismissCraftMenu)
        {
            CraftMenu.ins.Dismiss(true);
        }
        FloorRenderer floor = null;
        if (scrollList.GetItem(currentFocusFloor) != null)
        {
            floor = scrollList.GetItem(currentFocusFloor).gameObject.GetComponent<FloorRenderer>();
        }
        else
        {
            return;
        }
        if (floor != null)
        {
            if (floor.FloorRoom != null)
            {
                floor.FloorRoom.SwitchMode(Room.RoomMode.VIEW);
            }
            else
            {
                AyLog.LogWarning("Floor has no room assigned!");
            }

        }
        float height = scrollList.Grid.cellHeight;
        float scrollTargetY = currentFocusFloor * height;

        // The list is only re-scrolled when the focused floor was index 0.
        if (currentFocusFloor == 0)
        {
            scrollList.ScrollListToIndex(currentFocusFloor, 0.625f);
        }
        currentFocusFloor = -1;


        // Every room accepts input again, undoing the per-room restriction set in Focus.
        for (int i = 0; i < roomList.Count; i++)
        {
            roomList[i].SetInputEnabled(true);
        }
    }

    /// <summary>
    /// Passes the placeable to the focused floor's renderer and logs an error when no floor is
    /// focused.
    /// </summary>
    public void AddPlaceable(Transform placeable, int id)
    {
        if (currentFocusFloor == -1)
        {
            AyLog.LogError("trying to add a placeable floor but none is in focus!");
            return;
        }
        scrollList.GetItem(currentFocusFloor).gameObject.GetComponent<FloorRenderer>().AddPlaceable(placeable, id);
    }

    /// <summary>
    /// Acts on whichever floor currentFocusFloor names.
    /// </summary>
    public void RemovePlaceable(int id)
    {
        scrollList.GetItem(currentFocusFloor).gameObject.GetComponent<FloorRenderer>().RemovePlaceable(id);
    }
    /// <summary>
    /// Jitters the object by up to 8 units on x and y every frame for about half a second, snaps it
    /// back and waits two seconds, then repeats. startPos is captured once, when the coroutine
    /// starts.
    /// </summary>
    IEnumerator Shake(Transform obj)
    {
        float timer = 0f;
        float maxRange = 8f;
        Vector3 startPos = obj.localPosition;
        while (true) // keep repeating while the display is active
        {
            timer = 0f;
            while (timer < 1f)
            {
                obj.localPosition = startPos + new Vector3(UnityEngine.Random.Range(-maxRange, maxRange),
                                                           UnityEngine.Random.Range(-maxRange, maxRange),
                                                           0f);
                timer += Time.deltaTime * 2f;
                yield return null;
            }
            obj.localPosition = startPos;
            yield return new WaitForSeconds(2f);
        }
    }

    /// <summary>
    /// Only records the character; it takes effect when createHouses finishes the last floor.
    /// </summary>
    private void FocusOnCharacter(string char_id)
    {
        goToChar = char_id;
    }
}
