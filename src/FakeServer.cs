/*
 * Simulates a game backend on the client. Callers add requests through SendRequest, and a
 * coroutine started in Awake takes them from a shared queue, picks a handler from the last segment
 * of each request URL, and runs that handler synchronously. Each handler builds on GetReturnJSON,
 * fills in currency and user_game_world changes computed from DataStorage.db, and passes the
 * result to HandleResult. HandleResult merges the result into DataStorage.db, raises
 * OnUpdateTimestamps and then runs the request callback. Some handlers also write DataStorage.db
 * directly, and completing recipes through BatchBuyItems can lead on to ValidateData and
 * CheckHouses, which repair prop levels and advance stages.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class FakeServer : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to the instance whose coroutine processes the shared queue.
    /// </summary>
    public static FakeServer ins;

    /// <summary>
    /// Shared by every caller of SendRequest and drained in first-in, first-out order; Awake
    /// replaces it with a new queue, so anything added before Awake runs is discarded.
    /// </summary>
    private static Queue<Request> queuedRequests = new Queue<Request>();
    public delegate void ProcessEvent();
    /// <summary>
    /// OnProcessStarted fires once a request is waiting, just before it is dequeued; the two finish
    /// events fire back to back after every request, whether or not more requests remain in the
    /// queue.
    /// </summary>
    public static event ProcessEvent OnProcessStarted;
    public static event ProcessEvent OnProcessFinished;
    public static event ProcessEvent OnAllProcessesFinished;
    /// <summary>
    /// Listeners receive the response object and a snapshot of the DataStorage.db timestamps taken
    /// before the response was merged, so they can compare the old values with the new ones.
    /// </summary>
    public delegate void UpdateTimestamps(JSObject data, JSObject orig_timestamps);
    public static event UpdateTimestamps OnUpdateTimestamps;

    /// <summary>
    /// Renames the object, resets the queue and starts the processing loop, which has no exit of
    /// its own.
    /// </summary>
    void Awake()
    {
        ins = this;
        gameObject.name = "[fakeserver]";
        queuedRequests = new Queue<Request>();
        StartCoroutine(ProcessRequests());
    }

    /// <summary>
    /// The request's own callback takes precedence: cb is attached only when the request has none,
    /// so passing cb with a request that already carries a callback has no effect.
    /// </summary>
    public static void SendRequest(Request r, Callback cb = null)
    {
        if (r.callback == null && cb != null)
        {
            r.callback = cb;
        }
        queuedRequests.Enqueue(r);
    }

    /// <summary>
    /// Yields one frame at a time while the queue is empty, but once requests exist it handles them
    /// one after another without yielding, so a burst queued in one frame is processed within that
    /// frame. Each handler runs to completion before the next request is dequeued.
    /// </summary>
    private IEnumerator ProcessRequests()
    {
        while (true)
        {
            while (queuedRequests.Count == 0)
            {
                yield return null;
            }

            if (OnProcessStarted != null)
            {
                OnProcessStarted();
            }

            Request req = queuedRequests.Dequeue();
            // Routing uses only the text after the final '/', so "api/v1/buy_pet.json" and
            // "buy_pet.json" both reach BuyPet, and a URL without '/' is used whole. Unknown names
            // are logged and get no response and no callback.
            string url = req.requestUrl.Split(new[] { '/' })[req.requestUrl.Split(new[] { '/' }).Length - 1];

            switch (url)
            {
                case "batch_buy_items.json":
                    BatchBuyItems(req);
                    break;
                case "batch_harvest.json":
                    BatchHarvest(req);
                    break;
                case "unset_pinata_flag.json":
                    UnsetPinataFlag(req);
                    break;
                case "buy_pet.json":
                    BuyPet(req);
                    break;
                case "equip_pet.json":
                    EquipPet(req);
                    break;
                case "buy_and_smash.json":
                    BuyAndSmashPinata(req);
                    break;
                case "buy_pinata.json":
                    BuyPinata(req);
                    break;
                case "smash_pinata.json":
                    SmashPinata(req);
                    break;
                case "award_child.json":
                    FakeAdherence(req);
                    break;
                case "cheat_currency.json":
                    GiveCurrency(req);
                    break;
                case "cheat_toggle_stage.json":
                    ToggleStage(req);
                    break;
                default:
                    AyLog.LogError("unrecognised request: " + req.requestUrl);
                    break;
            }

            if (OnProcessFinished != null)
            {
                OnProcessFinished();
            }
            if (OnAllProcessesFinished != null)
            {
                OnAllProcessesFinished();
            }
        }
    }

    /// <summary>
    /// Builds the response skeleton: apiVersion, an empty data object, previous_timestamps taken
    /// from DataStorage.db, and timestamps re-parsed from that JSON text with user and
    /// user_game_world each raised by one, so user 41 becomes 42. Handlers add their own
    /// currencies, user_game_world and error entries to it.
    /// </summary>
    private JSObject GetReturnJSON()
    {
        JSObject r = new JSObject();
        r.Set("apiVersion", "0.1");
        r.Set("data", new JSObject());
        r.Set("previous_timestamps", DataStorage.db["timestamps"]);
        r.Set("timestamps", JSObject.FromJSON(r["previous_timestamps"].ToJSON()));
        r["timestamps"].Set("user", r["timestamps"].Get<int>("user") + 1);
        r["timestamps"].Set("user_game_world", r["timestamps"].Get<int>("user_game_world") + 1);
        return r;
    }

    /// <summary>
    /// Buys a batch in three passes over the parsed items_json, whose keys are item IDs: first it
    /// validates and prices every item, then writes each one as a purchased ingredient, then counts
    /// owned ingredients per recipe to decide which recipes, props, sets and characters unlock. Any
    /// win_only item outside cheat mode, or a total price above the Beanz balance, rejects the
    /// whole batch with an error response before anything is written.
    /// </summary>
    private void BatchBuyItems(Request r)
    {
        int beanzBalance = DataStorage.db["currencies"]["Beanz"].Get<int>("balance");
        int totalCost = 0;
        string items_json = r.parameters["items_json"];
        // restructure becomes true once any ingredient recipe completes, and errorLog collects
        // those steps as text for ValidateData.
        bool restructure = false;
        string errorLog = string.Empty;

        JSObject params_items = JSObject.FromJSON(items_json);
        foreach (string itemID in params_items.GetKeys())
        {
            string itemType = params_items[itemID].Get<string>("type");
            // The item type maps to a table name, so type "Ingredient" gives
            // "game_world_ingredients"; the same name prefixed with "user_" locates the player's
            // record.
            string gw = "game_world_" + itemType.ToLower() + "s";
            if (DataStorage.db[gw][itemID].Get<bool>("win_only") == true && LantabexDebugTool.CheatMode == false)
            {
                AyLog.LogError("cannot buy win only item " + itemID);
                HandleResult(GetReturnJSON().Set("error", new JSObject().Set("message", "cannot buy win only item " + itemID)), r.callback);
                return;
            }

            // These annotations on the parsed items carry the table name, owned quantity and
            // recipe ID into the later passes, which read the recipe from here rather than from
            // the catalog.
            params_items[itemID].Set("category", gw);
            params_items[itemID].Set("quantity", DataStorage.db["user_" + gw][itemID].Get<int>("quantity"));
            params_items[itemID].Set("recipe", DataStorage.db[gw][itemID].Get<string>("recipe_id"));
            // Prices are summed before anything is charged; for example, with a balance of 100,
            // items priced 40 and 70 total 110 and fail the check below.
            totalCost += DataStorage.db[gw][itemID].Get<int>("price");
        }

        if (beanzBalance < totalCost)
        {
            AyLog.LogError("not enough currency to buy items!");
            HandleResult(GetReturnJSON().Set("error", new JSObject().Set("message", LDB.Text("NotEnoughBeanz"))), r.callback);
            return;
        }

        JSObject js = GetReturnJSON();
        js["currencies"]["Beanz"].Set("balance", beanzBalance - totalCost);

        foreach (string itemID in params_items.GetKeys())
        {
            JSObject item = new JSObject();
            item.Set("id", itemID);
            // Every item is written as an Ingredient, with its quantity read from
            // user_game_world_ingredients plus one, whatever type it declared.
            item.Set("quantity", DataStorage.db["user_game_world_ingredients"][itemID].Get<int>("quantity") + 1);
            item.Set("type", "Ingredient");
            item.Set("progress", "purchased");

            js["user_game_world"].Set(itemID, item);
        }

        // Character recipes and ingredient recipes unlock different things, so they are tallied
        // separately; each dictionary maps a recipe ID to a count that every bought item of that
        // recipe adds to.
        Dictionary<string, int> recipeDict_ingredient = new Dictionary<string, int>();
        Dictionary<string, int> recipeDict_character = new Dictionary<string, int>();
        foreach (string itemID in params_items.GetKeys())
        {
            string recipe = params_items[itemID].Get<string>("recipe");
            Dictionary<string, int> dict;
            // Recipes whose ID contains "character" go to the character tally, and all others go
            // to the ingredient tally.
            if (recipe.Contains("character"))
            {
                dict = recipeDict_character;
            }
            else
            {
                dict = recipeDict_ingredient;
            }
            if (!dict.ContainsKey(recipe))
            {
                dict.Add(recipe, 0);
            }

            // count how many ingredients are actually purchased
            foreach (string ingredient in DataStorage.db["user_game_world_ingredients"].GetKeys())
            {
                // check if the item to be purchased is the same as this one OR
                // if the item matches the recipe and is also purchased
                if (itemID == ingredient ||
                (DataStorage.db["game_world_ingredients"][ingredient].Get<string>("recipe_id") == recipe
                && DataStorage.db["user_game_world_ingredients"][ingredient].Get<int>("quantity") > 0))
                {
                    // The bought item always counts, while other ingredients count only when they
                    // share the recipe and have a quantity above zero; with 4 owned ingredients of
                    // a recipe and the fifth bought, the tally reaches 5.
                    dict[recipe]++;
                }
            }
        }

        // Each touched character recipe completes at 5 counted ingredients, and the whole set is
        // then checked, because a completed set is what unlocks the character.
        foreach (string recipeID in recipeDict_character.Keys)
        {
            // Skips recipes that this response has already marked completed.
            if (js["user_game_world"].Has(recipeID) && js["user_game_world"][recipeID].Get<string>("progress") == "completed")
            { continue; }

            if (recipeDict_character[recipeID] >= 5)
            {
                js["user_game_world"][recipeID].Set("id", recipeID);
                js["user_game_world"][recipeID].Set("type", "Recipe");
                js["user_game_world"][recipeID].Set("progress", "completed");
            }

            // Collects every recipe sharing this recipe's set_id whose result type is Character,
            // including this recipe itself.
            List<string> recipeSet = new List<string>();
            string set_id = DataStorage.db["game_world_recipes"][recipeID].Get<string>("set_id");
            foreach (string setRecipeID in DataStorage.db["game_world_recipes"].GetKeys())
            {
                if (DataStorage.db["game_world_recipes"][setRecipeID].Get<string>("set_id") == set_id
                && DataStorage.db["game_world_recipes"][setRecipeID].Get<string>("recipe_result_type") == "Character")
                {
                    recipeSet.Add(setRecipeID);
                    AyLog.Log("adding " + setRecipeID + " from set " + set_id);
                }
            }

            // A set recipe counts as completed if it is this recipe reaching 5 now or if
            // DataStorage.db already shows it completed; a set of 3 with 2 already completed is
            // finished when this one reaches 5.
            int numCompletedRecipes = 0;
            foreach (string recipe in recipeSet)
            {
                // check if this recipe is the one that was just purchased
                if (recipe == recipeID && recipeDict_character[recipeID] >= 5
                    || DataStorage.db["user_game_world_recipes"][recipe].Get<string>("progress") == "completed")
                {
                    numCompletedRecipes++;
                    AyLog.Log("counting " + recipe + " to completed recipes. now at " + numCompletedRecipes);
                }
            }

            // When every set recipe is complete, the set is marked completed and its resulting
            // character becomes unlocked, with the beanz schedule copied from the player's record
            // and the balance taken from the catalog's beanz_amount.
            if (numCompletedRecipes >= recipeSet.Count)
            {
                string character_result = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_id");
                string character_result_type = "Character";

                // complete the set so a new house can be bought
                js["user_game_world"][set_id].Set("id", set_id);
                js["user_game_world"][set_id].Set("type", "CollectableSet");
                js["user_game_world"][set_id].Set("progress", "completed");

                js["user_game_world"][character_result].Set("id", character_result);
                js["user_game_world"][character_result].Set("type", character_result_type);
                js["user_game_world"][character_result].Set("progress", "unlocked");
                js["user_game_world"][character_result]["currencies"]["beanz"].Set("schedule",
                    DataStorage.db["user_game_world_characters"][character_result]["currencies"]["beanz"].Get("schedule"));
                js["user_game_world"][character_result]["currencies"]["beanz"]
                    .Set("balance", DataStorage.db["game_world_characters"][character_result].Get<int>("beanz_amount"));

                ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.UNLOCKING, ZALBELIXAnalytics.AnalyticType.MONSTER, character_result);
            }
        }

        // Ingredient recipes complete at 5 counted ingredients and unlock or upgrade their
        // placeable; recipes already completed in this response are skipped.
        foreach (string recipeID in recipeDict_ingredient.Keys)
        {
            if (js["user_game_world"].Has(recipeID) && js["user_game_world"][recipeID].Get<string>("progress") == "completed")
            { continue; }

            // did you just buy 5 of the ingredient?
            if (recipeDict_ingredient[recipeID] >= 5)
            {
                //   unlock the placeable
                string result = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_id");
                string result_type = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_type");
                // A recipe with "unlocks" names the next recipe for the same prop, and its absence
                // marks the last tier.
                string unlocks = DataStorage.db["game_world_recipes"][recipeID].Has("unlocks") ? DataStorage.db["game_world_recipes"][recipeID].Get<string>("unlocks") : null;
                int result_level = 1;

                AyLog.Log("Unlock/Upgrade prop " + result);
                errorLog += "Unlock/Upgrade prop " + result + "\n";
                js["user_game_world"][recipeID].Set("id", recipeID);
                js["user_game_world"][recipeID].Set("type", "Recipe");
                js["user_game_world"][recipeID].Set("progress", "completed");
				AyLog.Log ("Set recipe " + recipeID + " to complete");
                errorLog += "Set recipe " + recipeID + " to complete\n";

                // If there is a next tier, that recipe becomes available and the prop stays at
                // level 1; at the last tier the prop is set to level 2.
                if (!string.IsNullOrEmpty(unlocks))
                {
                    js["user_game_world"][unlocks].Set("id", unlocks);
                    js["user_game_world"][unlocks].Set("type", "Recipe");
                    js["user_game_world"][unlocks].Set("progress", "available");
                    AyLog.Log("Unlock the next recipe for the same prop");
                    errorLog += "Unlock the next recipe for the same prop\n";
                }
                else
                {
                    AyLog.Log("Set prop level to 2 (upgrade)");
                    errorLog += "Set prop level to 2 (upgrade)\n";
                    result_level = 2;
                }

                js["user_game_world"][result].Set("id", result);
                js["user_game_world"][result].Set("type", result_type);
                js["user_game_world"][result].Set("progress", "unlocked");
                js["user_game_world"][result]["currencies"]["level"].Set("balance", result_level);
                js["user_game_world"][result]["currencies"]["level"].Set("all_time_total", result_level);
                // The prop's beanz balance, lifetime total and award limit all take the catalog
                // beanz_amount, and amount_awarded restarts at 0.
                int beanzAmt = DataStorage.db["game_world_placeables"][result].Get<int>("beanz_amount");
                js["user_game_world"][result]["currencies"]["beanz"].Set("balance", beanzAmt);
                js["user_game_world"][result]["currencies"]["beanz"].Set("all_time_total", beanzAmt);
                js["user_game_world"][result]["currencies"]["beanz"]["schedule"].Set("award_limit", beanzAmt);
                js["user_game_world"][result]["currencies"]["beanz"]["schedule"].Set("amount_awarded", 0);

                ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.UNLOCKING, ZALBELIXAnalytics.AnalyticType.FURNITURE, result);

                AyLog.Log("Done unlocking/upgrading" + result);
                errorLog += "Done unlocking/upgrading" + result + "\n";

                restructure = true;
            }
        }

        // The response is merged first because ValidateData reads only DataStorage.db and has to
        // see the recipes and props just written.
        HandleResult(js, r.callback);

        if (restructure)
        {
            ValidateData(errorLog);
        }
    }

    /// <summary>
    /// Scans last-tier placeable recipes whose five ingredients are all purchased and sets each
    /// matching player placeable to level 2, writing DataStorage.db directly with no response or
    /// timestamp change. If such a prop was still at level 1, it shows a message and, when log text
    /// was given, overwrites crash.log in the persistent data path with that text. Ends by calling
    /// CheckHouses.
    /// </summary>
    public void ValidateData(string log = null)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        AyLog.Log("Stopwatch Start - Validated Data");

        List<string> temp_recipe_items = new List<string>();
        JSObject ingredients = DataStorage.db["game_world_ingredients"];
        JSObject user_placeables = DataStorage.db["user_game_world_placeables"];
        JSObject user_ingredients = DataStorage.db["user_game_world_ingredients"];
        JSObject recipes = DataStorage.db["game_world_recipes"];
        ICollection recipe_Keys = recipes.GetKeys();
        ICollection ingredient_Keys = ingredients.GetKeys();
        ICollection placeable_Keys = user_placeables.GetKeys();
        // Filled with each catalog ingredient ID mapped to its recipe_id, so that ingredients can
        // be grouped per recipe below.
        Dictionary<string, string> ingredients_To_Recipes = new Dictionary<string, string>();

        //Matches up ingredients to a recipe
        foreach (string key in ingredient_Keys)
        {
            JSObject ingredient = ingredients[key];
            ingredients_To_Recipes.Add(key, ingredient.Get<string>("recipe_id"));
        }

        foreach (string key in recipe_Keys)
        {
            JSObject recipe = recipes[key];
            // Only recipes without "unlocks" whose result is a Placeable are checked, that is,
            // last-tier prop recipes.
            if (recipe.Has("unlocks") == false && recipe.Get<string>("recipe_result_type") == "Placeable")
            {
                bool all_Items_Have_Been_Purchased = true;
                temp_recipe_items.Clear();

                //Add all Item ids that belong to this recipe
                foreach (KeyValuePair<string, string> item in ingredients_To_Recipes)
                {
                    if (item.Value == key)
                    {
                        temp_recipe_items.Add(item.Key);
                    }
                }

                //Check if all Ingredients have been puchased. If one has not, break out of the loop
                if (temp_recipe_items.Count == 5)
                {
                    // Runs only for recipes with exactly five ingredients; the first ingredient
                    // whose progress in the player's records is not "purchased" clears the flag
                    // and ends the check.
                    foreach (string item in temp_recipe_items)
                    {
                        if (user_ingredients[item].Get<string>("progress") != "purchased")
                        {
                            all_Items_Have_Been_Purchased = false;
                            break;
                        }
                    }

                    //All items have been purchased. Lets find the corresponding prop
                    if (all_Items_Have_Been_Purchased == true)
                    {
                        foreach (string placeable in placeable_Keys)
                        {
                            if (placeable == recipe.Get<string>("recipe_result_id"))
                            {
                                JSObject user_placeable = user_placeables[placeable];
                                // Only a prop still at level 1 triggers the message and the log,
                                // but the level is set to 2 below either way.
                                if (user_placeable["currencies"]["level"].Get<int>("balance") == 1)
                                {

                                    MenuManager.Ins.ShowMessage("Data Problem!", "Looks like your " + placeable + " was not upgraded properly. Fixing it now! Please show this to a developer right away!");

                                    if (!string.IsNullOrEmpty(log))
                                    {
                                        string path = Application.persistentDataPath + "/crash.log";
                                        System.IO.StreamWriter file = null;

                                        // CreateText replaces any earlier crash.log, so only the
                                        // latest log text is kept.
                                        file = System.IO.File.CreateText(path);
                                        file.WriteLine(log);
                                        file.Close();
                                    }
                                }

                                user_placeable["currencies"]["level"].Set("balance", 2);
                                break;
                            }
                        }
                    }
                }
            }
        }
        sw.Stop("Validate Data - Watch stopped!");
        CheckHouses();
    }

    /// <summary>
    /// Walks the stages in sorted id order. For each unlocked stage whose characters are all
    /// unlocked and whose placeables are all unlocked at level 1 or higher, it marks the stage
    /// completed and unlocks the next one. The first unlocked stage that fails this test ends the
    /// whole method, so later stages are not examined, and stages that are hidden or already
    /// completed are passed over.
    /// </summary>
    public void CheckHouses()
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        AyLog.Log("Stopwatch Start - CheckHouse");


        JSObject js = GetReturnJSON();

        JSObject user_characters = DataStorage.db["user_game_world_characters"];
        JSObject characters = DataStorage.db["game_world_characters"];
        JSObject user_placeables = DataStorage.db["user_game_world_placeables"];
        JSObject placeables = DataStorage.db["game_world_placeables"];
        JSObject user_stages = DataStorage.db["user_game_world_stages"];
        JSObject stages = DataStorage.db["game_world_stages"];

        List<JSObject> orderedStages = new List<JSObject>();
        foreach (string key in stages.GetKeys())
        {
            orderedStages.Add(stages[key]);
        }

        // Stages are sorted by string comparison of their ids, and the next stage is named "stage"
        // + (i + 2), so the code expects ids stage1, stage2 and so on in this order; index 0
        // ("stage1") unlocks "stage2".
        orderedStages.Sort(delegate (JSObject o1, JSObject o2)
        {
            return o1.Get<string>("id").CompareTo(o2.Get<string>("id"));
        });

        for (int i = 0; i < orderedStages.Count; i++)
        {
            string key = orderedStages[i].Get<string>("id");
            if (user_stages[key].Get<string>("progress") == "unlocked")
            {
                foreach (string user_Character in user_characters.GetKeys())
                {
                    // Any character of this stage that is not yet unlocked ends the method here.
                    if (characters[user_Character].Get<string>("stage_id") == key && user_characters[user_Character].Get<string>("progress") != "unlocked")
                    {
                        sw.Stop("Check House - Watch stopped!");
                        return;
                    }
                }

                foreach (string user_Placeable in user_placeables.GetKeys())
                {
                    if (placeables[user_Placeable].Get<string>("stage_id") == key)
                    {
                        // Every placeable of this stage must be unlocked and at level 1 or higher.
                        if (user_placeables[user_Placeable].Get<string>("progress") != "unlocked" || user_placeables[user_Placeable]["currencies"]["level"].Get<int>("balance") < 1)
                        {
                            sw.Stop("Check House - Watch stopped!");
                            return;
                        }
                    }
                }

                js["user_game_world"][key].Set("type", "stage");
                js["user_game_world"][key].Set("progress", "completed");
                js["user_game_world"][key].Set("id", key);

                // The last stage in the order is completed without unlocking anything further.
                if (i < orderedStages.Count - 1)
                {
                    js["user_game_world"]["stage" + (i + 2)].Set("progress", "unlocked");
                    js["user_game_world"]["stage" + (i + 2)].Set("type", "stage");
                    js["user_game_world"]["stage" + (i + 2)].Set("id", "stage" + (i + 2));
                    // The house button shakes only when the floor menu component is enabled.
                    if (FloorMenu.ins.enabled)
                    {
                        FloorMenu.ins.ShakeHouseButton();
                    }
                }
                // The same response object is reused across stages, so a later completion sends
                // the earlier entries again with it; no callback is passed.
                HandleResult(js, null);
            }
        }
        sw.Stop("Check House - Watch stopped!");
    }

    /// <summary>
    /// Adds 50000 to Beanz and 1000 to any other named currency, so a Beanz balance of 200 becomes
    /// 50200.
    /// </summary>
    private void GiveCurrency(Request r)
    {
        string currency = r.parameters["currency"];
        JSObject js = GetReturnJSON();

        int quantity = currency == "Beanz" ? 50000 : 1000;
        js["currencies"][currency].Set("balance", DataStorage.db["currencies"][currency].Get<int>("balance") + quantity);

        HandleResult(js, r.callback);
    }

    /// <summary>
    /// Flips one stage, named "stage" plus the stage_to_toggle parameter: "unlocked" becomes
    /// "hidden", and any other progress, including "completed", becomes "unlocked".
    /// </summary>
    private void ToggleStage(Request r)
    {
        JSObject user_stages = DataStorage.db["user_game_world_stages"];
        string stage_to_toggle = r.parameters["stage_to_toggle"];

        JSObject js = GetReturnJSON();

        string key = "stage" + stage_to_toggle;
        string status = user_stages[key].Get<string>("progress") == "unlocked" ? "hidden" : "unlocked";
        Debug.Log("Set " + key + " to " + status);
        js["user_game_world"][key].Set("progress", status);
        js["user_game_world"][key].Set("type", "stage");
        js["user_game_world"][key].Set("id", key);
        HandleResult(js, r.callback);
    }

    /// <summary>
    /// Collects harvested currency. The amounts of all items are summed into the Zoom balance, each
    /// harvested record's beanz or petbeanz balance is reset to 0 with its schedule copied from the
    /// player's record, and Adherence is set to 0.
    /// </summary>
    private void BatchHarvest(Request r)
    {
        JSObject js = GetReturnJSON();
        int zoomBalance = DataStorage.db["currencies"]["Zoom"].Get<int>("balance");
        int totalBeanz = 0;

        JSObject params_items = JSObject.FromJSON(r.parameters["items_json"]);
        foreach (string itemID in params_items.GetKeys())
        {
            totalBeanz += params_items[itemID].Get<int>("amount");
            // Only the part of the key before the first comma names the record, and a key
            // containing "pet" selects petbeanz, so "c1,pet" resets the petbeanz of c1.
            string id = itemID.Split(',')[0];
            string beanz = itemID.Contains("pet") ? "petbeanz" : "beanz";

            js["user_game_world"][id].Set("type", params_items[itemID].Get<string>("type"));

            js["user_game_world"][id]["currencies"][beanz].Set("balance", 0);
            // The record table comes from the item's type, so "Placeable" gives
            // user_game_world_placeables.
            js["user_game_world"][id]["currencies"][beanz].Set("schedule", DataStorage.db["user_game_world_" + params_items[itemID].Get<string>("type").ToLower() + "s"][id]["currencies"][beanz].Get("schedule"));
        }

        // For example, amounts of 30 and 20 with a Zoom balance of 100 give 150.
        js["currencies"]["Zoom"].Set("balance", zoomBalance + totalBeanz);

        js["currencies"]["Adherence"].Set("balance", 0);

        HandleResult(js, r.callback);
    }

    /// <summary>
    /// Simulates an adherence award. It chooses a random pinata from the highest reached stage,
    /// refills every placeable and character to its award limit with all harvest flags set, and
    /// then responds with the pinata, reward true and Adherence 1. The metadata, refills and flags
    /// are written straight into DataStorage.db before the response is merged.
    /// </summary>
    private void FakeAdherence(Request r)
    {
        JSObject js = GetReturnJSON();

        JSObject stages = DataStorage.db["game_world_stages"];
        List<JSObject> orderedStages = new List<JSObject>();
        foreach (string key in stages.GetKeys())
        {
            orderedStages.Add(stages[key]);
        }

        orderedStages.Sort(delegate (JSObject o1, JSObject o2)
        {
            return o1.Get<string>("id").CompareTo(o2.Get<string>("id"));
        });

        // The last stage in sorted order whose progress is completed or unlocked wins, so stage1
        // completed and stage2 unlocked give stage2.
        string highestCompletedStage = string.Empty;
        for (int i = 0; i < orderedStages.Count; i++)
        {
            string status = DataStorage.db["user_game_world_stages"][orderedStages[i].Get<string>("id")].Get<string>("progress");
            if (status == "completed" || status == "unlocked")
            {
                highestCompletedStage = orderedStages[i].Get<string>("id");
            }
        }

        // spawn something else for testing
        int chance = UnityEngine.Random.Range(0, DataStorage.db["game_world_pinatas"].GetKeys().Cast<string>().Count(p => DataStorage.db["game_world_pinatas"][p].Get<string>("stage_id") == highestCompletedStage));
        // chance, computed just above, is a random index from 0 to one less than the number of
        // pinatas in that stage, because integer Random.Range excludes its maximum. The loop skips
        // that many matching pinatas, so with 3 matches and chance 1 it picks the second.
        JSObject gw_pinatas = DataStorage.db["game_world_pinatas"];
        JSObject item = new JSObject();

        foreach (string pinata in gw_pinatas.GetKeys())
        {
            if (gw_pinatas[pinata].Get<string>("stage_id") == highestCompletedStage)
            {
                if (chance == 0)
                {
                    item.Set("id", pinata);
                    item.Set("type", "Pinata");
                    item.Set("quantity", DataStorage.db["user_game_world_pinatas"][pinata].Get<int>("quantity") + 1);
                    break;
                }
                else
                {
                    chance--;
                }
            }
        }

        js["user_game_world"].Set(item.Get<string>("id"), item);
        // pinata_given is written to DataStorage.db directly rather than through the response.
        DataStorage.db["user"]["metadata"].Set("pinata_given", item.Get<string>("id"));

        // Every placeable's beanz balance is refilled to its schedule's award_limit, and both
        // harvest flags are set.
        foreach (string userID in DataStorage.db["user_game_world_placeables"].GetKeys())
        {
            DataStorage.db["user_game_world_placeables"][userID]["currencies"]["beanz"].Set("balance",
                DataStorage.db["user_game_world_placeables"][userID]["currencies"]["beanz"]["schedule"].Get<int>("award_limit"));
            DataStorage.db["user_game_world_placeables"][userID].Set("harvestable", true);
            DataStorage.db["user_game_world_placeables"][userID].Set("harvestable_cl", true);
        }

        foreach (string userID in DataStorage.db["user_game_world_characters"].GetKeys())
        {
            DataStorage.db["user_game_world_characters"][userID]["currencies"]["beanz"].Set("balance",
                DataStorage.db["user_game_world_characters"][userID]["currencies"]["beanz"]["schedule"].Get<int>("award_limit"));

            // Characters with a current pet also get their petbeanz set to that pet's catalog
            // beanz_amount.
            if (!string.IsNullOrEmpty(DataStorage.db["user_game_world_characters"][userID].Get<string>("current_pet")))
            {
                DataStorage.db["user_game_world_characters"][userID]["currencies"]["petbeanz"].Set("balance",
                    DataStorage.db["game_world_pets"][DataStorage.db["user_game_world_characters"][userID].Get<string>("current_pet")].Get<int>("beanz_amount"));
            }

            DataStorage.db["user_game_world_characters"][userID].Set("harvestable", true);
            DataStorage.db["user_game_world_characters"][userID].Set("harvestable_pet", true);
            DataStorage.db["user_game_world_characters"][userID].Set("harvestable_cl", true);
            DataStorage.db["user_game_world_characters"][userID].Set("harvestable_pet_cl", true);
        }

        // the server returns js["data"]["reward"] == true if the pinata is part of a set
        // since only adherence is affecting the spawn chance of pinatas, we'll assume it
        // is always a set pinata for testing's sake. also adherence doesn't have to be 1,
        // it's how many pinatas you spawn.

        js["data"].Set("reward", true);
        js["currencies"]["Adherence"].Set("balance", 1);

        HandleResult(js, r.callback);

        // Called only after HandleResult has merged the response and run the callback.
        BelvaviaClient.CheckAdherence();
    }

    private void UnsetPinataFlag(Request r)
    {

    }

    /// <summary>
    /// Buys a pet for Beanz and equips it on the given character. The pet's quantity rises by one,
    /// the character's current_pet is set, the pet is appended to the character's pets_unlocked
    /// list, and the character's petbeanz balance is set to the pet's beanz_amount directly in
    /// DataStorage.db. A response and callback are produced only when the pet exists and its price
    /// does not exceed the balance.
    /// </summary>
    private void BuyPet(Request r)
    {
        int beanzBalance = DataStorage.db["currencies"]["Beanz"].Get<int>("balance");
        int totalCost = 0;
        string petID = r.parameters["pet_id"];
        string characterID = r.parameters["character_id"];

        JSObject js = GetReturnJSON();

        if (DataStorage.db["game_world_pets"].Has(petID))
        {
            totalCost = DataStorage.db["game_world_pets"][petID].Get<int>("price");
            if (totalCost <= beanzBalance)
            {
                js["currencies"]["Beanz"].Set("balance", beanzBalance - totalCost);
                js["user"].Set("last_pet_purchased", petID);

                js["user_game_world"][petID].Set("quantity", DataStorage.db["user_game_world_pets"][petID].Get<int>("quantity") + 1);
                js["user_game_world"][petID].Set("type", DataStorage.db["user_game_world_pets"][petID].Get<string>("type"));
                js["user_game_world"][petID].Set("id", petID);

                js["user_game_world"][characterID].Set("type", DataStorage.db["user_game_world_characters"][characterID].Get<string>("type"));
                js["user_game_world"][characterID].Set("id", characterID);
                js["user_game_world"][characterID].Set("current_pet", petID);

                // Uses the character's existing list when one is present, otherwise a new one; the
                // pet is appended even if it is already listed.
                ArrayList pets_unlocked = DataStorage.db["user_game_world_characters"][characterID].Has("pets_unlocked")
                    ? DataStorage.db["user_game_world_characters"][characterID].Get<ArrayList>("pets_unlocked") : new ArrayList();

                pets_unlocked.Add(petID);
                DataStorage.db["user_game_world_characters"][characterID]["currencies"]["petbeanz"].Set("balance", DataStorage.db["game_world_pets"][petID].Get<int>("beanz_amount"));

                js["user_game_world"][characterID].Set("pets_unlocked", pets_unlocked);

                ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.UNLOCKING, ZALBELIXAnalytics.AnalyticType.PET, petID);

                HandleResult(js, r.callback);
            }
        }

    }

    /// <summary>
    /// Sets a character's current_pet to pet_id, or to an empty string when that parameter is
    /// absent, which clears the pet.
    /// </summary>
    private void EquipPet(Request r)
    {
        JSObject js = GetReturnJSON();
        string characterID = r.parameters["character_id"];

        js["user_game_world"][characterID].Set("type", DataStorage.db["user_game_world_characters"][characterID].Get<string>("type"));
        js["user_game_world"][characterID].Set("id", characterID);

        if (r.parameters.ContainsKey("pet_id"))
        {
            string petID = r.parameters["pet_id"];
            js["user_game_world"][characterID].Set("current_pet", petID);
        }
        else
        {
            js["user_game_world"][characterID].Set("current_pet", string.Empty);
        }

        HandleResult(js, r.callback);
    }

    /// <summary>
    /// Buys with Zoom and immediately rolls the pay table; the pinata must be marked can_buy and
    /// its price must not exceed the Zoom balance, otherwise an error message is returned.
    /// </summary>
    private void BuyAndSmashPinata(Request r)
    {
        JSObject js = GetReturnJSON();
        string currency = "Zoom";
        string pinataID = r.parameters["pinata_id"];
        int pinataCost = DataStorage.db["game_world_pinatas"][pinataID].Get<int>("price");
        int currencyBalance = DataStorage.db["currencies"][currency].Get<int>("balance");

        if (DataStorage.db["game_world_pinatas"][pinataID].Get<bool>("can_buy") && currencyBalance >= pinataCost)
        {
            currencyBalance -= pinataCost;
            // The reduced balance goes into the response before the roll because
            // CalculatePinataResult adds currency payouts to a balance already in the response;
            // Zoom 500 with price 100 leaves 400, and a 50 Zoom payout then makes 450.
            js["currencies"][currency].Set("balance", currencyBalance);

            CalculatePinataResult(pinataID, ref js);

            HandleResult(js, r.callback);
        }
        else
        {
            js["error"].Set("message", LDB.Text("NotEnough" + currency));
            HandleResult(js, r.callback);
        }
    }

    private void BuyPinata(Request r)
    {
        JSObject js = GetReturnJSON();
        // A zoom value of "true" pays cost_zoom in Zoom, and any other value pays price in Beanz.
        // Only the quantity grows; nothing is rolled.
        string currency = r.parameters["zoom"] == "true" ? "Zoom" : "Beanz";
        string pinataID = r.parameters["pinata_id"];
        int pinataCost = DataStorage.db["game_world_pinatas"][pinataID].Get<int>(currency == "Zoom" ? "cost_zoom" : "price");
        int currencyBalance = DataStorage.db["currencies"][currency].Get<int>("balance");

        if (currencyBalance >= pinataCost)
        {
            js["currencies"][currency].Set("balance", currencyBalance - pinataCost);
            js["user_game_world"][pinataID].Set("quantity", DataStorage.db["user_game_world_pinatas"][pinataID].Get<int>("quantity") + 1);
            js["user_game_world"][pinataID].Set("type", "Pinata");
            js["user_game_world"][pinataID].Set("id", pinataID);
        }
        else
        {
            js["error"].Set("message", LDB.Text("NotEnough" + currency));
        }

        HandleResult(js, r.callback);
    }

    /// <summary>
    /// Rolls the pay table for an owned pinata and sets its quantity to one less than the stored
    /// value.
    /// </summary>
    private void SmashPinata(Request r)
    {
        JSObject js = GetReturnJSON();
        string pinataID = r.parameters["pinata_id"];

        CalculatePinataResult(pinataID, ref js);
        js["user_game_world"][pinataID].Set("quantity", DataStorage.db["user_game_world_pinatas"][pinataID].Get<int>("quantity") - 1);
        js["user_game_world"][pinataID].Set("type", "Pinata");
        js["user_game_world"][pinataID].Set("id", pinataID);

        HandleResult(js, r.callback);
    }

    /// <summary>
    /// Draws randy from 0.00 to 0.99 in steps of 0.01 and walks the pay table, treating each
    /// entry's chance as a percentage band stacked after the previous ones. The first band
    /// containing randy is applied and the method returns. With chances 30 and 70 the bands are 0
    /// to 0.30 and 0.30 to 1.00, and randy 0.30 hits the first band because both ends are
    /// inclusive.
    /// </summary>
    private void CalculatePinataResult(string pinataID, ref JSObject json)
    {
        float chance_offset = 0;
        System.Random rand = new System.Random();
        float randy = rand.Next(100) / 100.0f;

        ArrayList paytable = DataStorage.db["game_world_pinatas"][pinataID].Get<ArrayList>("pay_table");
        foreach (JSObject entry in paytable)
        {
            float chance = entry.Get<float>("chance") / 100.0f;
            if (randy >= chance_offset && randy <= (chance_offset + chance))
            {
                ArrayList results = new ArrayList();
                JSObject result_array = new JSObject();
                result_array.Set("win", true);
                result_array.Set("winnings", entry.Get<string>("payout"));
                result_array.Set("payout_type", entry.Get<string>("payout_type"));
                // is_item holds the text "1" for item payouts, and anything else is treated as a
                // currency payout.
                result_array.Set("is_item", entry.Get<string>("is_item") == "1" ? true : false);
                results.Add(result_array);
                json["data"].Set("results", results);

                if (entry.Get<string>("is_item") == "1")
                {
                    // An item payout is an ingredient ID, added as purchased with a quantity one
                    // higher than the stored value.
                    string itemID = entry.Get<string>("payout");
                    JSObject userItem = DataStorage.db["user_game_world_ingredients"][itemID];
                    json["user_game_world"][itemID].Set("quantity", userItem.Get<int>("quantity") + 1);
                    json["user_game_world"][itemID].Set("progress", "purchased");
                    json["user_game_world"][itemID].Set("id", itemID);
                    json["user_game_world"][itemID].Set("type", userItem.Get("type"));

                    // check purchased items against item count for recipes
                    string recipeID = DataStorage.db["game_world_ingredients"][itemID].Get<string>("recipe_id");
                    AyLog.Log("RECIPE ID: " + recipeID);
                    // Counts the same way BatchBuyItems does: the won item plus every owned
                    // ingredient of the same recipe.
                    int numItemsPurchasedForRecipe = 0;

                    foreach (string ingredient in DataStorage.db["user_game_world_ingredients"].GetKeys())
                    {
                        if (itemID == ingredient ||
                        (DataStorage.db["game_world_ingredients"][ingredient].Get<string>("recipe_id") == recipeID
                        && DataStorage.db["user_game_world_ingredients"][ingredient].Get<int>("quantity") > 0))
                        {
                            numItemsPurchasedForRecipe++;
                        }
                    }

                    // Recipes already completed in DataStorage.db get nothing further.
                    if (DataStorage.db["user_game_world_recipes"][recipeID].Get<string>("progress") != "completed")
                    {
                        if (recipeID.Contains("character"))
                        {
                            if (numItemsPurchasedForRecipe >= 5)
                            {
                                json["user_game_world"][recipeID].Set("id", recipeID);
                                json["user_game_world"][recipeID].Set("type", "Recipe");
                                json["user_game_world"][recipeID].Set("progress", "completed");
                            }

                            // Collects all Character recipes of the same set to test whether the
                            // set is now complete; a set recipe counts if it is this one at 5 or
                            // is already completed.
                            List<string> recipeSet = new List<string>();
                            string set_id = DataStorage.db["game_world_recipes"][recipeID].Get<string>("set_id");
                            foreach (string setRecipeID in DataStorage.db["game_world_recipes"].GetKeys())
                            {
                                if (DataStorage.db["game_world_recipes"][setRecipeID].Get<string>("set_id") == set_id
                                && DataStorage.db["game_world_recipes"][setRecipeID].Get<string>("recipe_result_type") == "Character")
                                {
                                    recipeSet.Add(setRecipeID);
                                    AyLog.Log("adding " + setRecipeID + " from set " + set_id);
                                }
                            }

                            int numCompletedRecipes = 0;
                            foreach (string recipe in recipeSet)
                            {
                                // check if this recipe is the one that was just purchased
                                if (recipe == recipeID && numItemsPurchasedForRecipe >= 5
                                    || DataStorage.db["user_game_world_recipes"][recipe].Get<string>("progress") == "completed")
                                {
                                    numCompletedRecipes++;
                                    AyLog.Log("counting " + recipe + " to completed recipes. now at " + numCompletedRecipes);
                                }
                            }

                            // Completing the set also refills the character's beanz and, if it has
                            // a pet, its petbeanz to their award limits in DataStorage.db. It sets
                            // all four harvest flags and marks the response with reward true and
                            // Adherence 1.
                            if (numCompletedRecipes >= recipeSet.Count)
                            {
                                string character_result = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_id");
                                string character_result_type = "Character";

                                // complete the set so a new house can be bought
                                json["user_game_world"][set_id].Set("id", set_id);
                                json["user_game_world"][set_id].Set("type", "CollectableSet");
                                json["user_game_world"][set_id].Set("progress", "completed");

                                json["user_game_world"][character_result].Set("id", character_result);
                                json["user_game_world"][character_result].Set("type", character_result_type);
                                json["user_game_world"][character_result].Set("progress", "unlocked");

                                DataStorage.db["user_game_world_characters"][character_result]["currencies"]["beanz"].Set("balance",
                                    DataStorage.db["user_game_world_characters"][character_result]["currencies"]["beanz"]["schedule"].Get<int>("award_limit"));

                                if (!string.IsNullOrEmpty(DataStorage.db["user_game_world_characters"][character_result].Get<string>("current_pet")))
                                {
                                    DataStorage.db["user_game_world_characters"][character_result]["currencies"]["petbeanz"].Set("balance",
                                        DataStorage.db["user_game_world_characters"][character_result]["currencies"]["petbeanz"]["schedule"].Get<int>("award_limit"));
                                }

                                DataStorage.db["user_game_world_characters"][character_result].Set("harvestable", true);
                                DataStorage.db["user_game_world_characters"][character_result].Set("harvestable_pet", true);
                                DataStorage.db["user_game_world_characters"][character_result].Set("harvestable_cl", true);
                                DataStorage.db["user_game_world_characters"][character_result].Set("harvestable_pet_cl", true);

                                ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.UNLOCKING, ZALBELIXAnalytics.AnalyticType.MONSTER, character_result);

                                json["data"].Set("reward", true);
                                json["currencies"]["Adherence"].Set("balance", 1);
                            }
                        }
                        else
                        {
                            // A completed ingredient recipe unlocks its prop at level 1 with beanz
                            // from the catalog, and makes the next recipe available when unlocks
                            // names one.
                            if (numItemsPurchasedForRecipe >= 5)
                            {
                                string result = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_id");
                                string result_type = DataStorage.db["game_world_recipes"][recipeID].Get<string>("recipe_result_type");
                                string unlocks = DataStorage.db["game_world_recipes"][recipeID].Has("unlocks") ? DataStorage.db["game_world_recipes"][recipeID].Get<string>("unlocks") : null;
                                json["user_game_world"][recipeID].Set("id", recipeID);
                                json["user_game_world"][recipeID].Set("type", "Recipe");
                                json["user_game_world"][recipeID].Set("progress", "completed");

                                if (!string.IsNullOrEmpty(unlocks))
                                {
                                    json["user_game_world"][unlocks].Set("id", unlocks);
                                    json["user_game_world"][unlocks].Set("type", "Recipe");
                                    json["user_game_world"][unlocks].Set("progress", "available");
                                }

                                json["user_game_world"][result].Set("id", result);
                                json["user_game_world"][result].Set("type", result_type);
                                json["user_game_world"][result].Set("progress", "unlocked");
                                json["user_game_world"][result]["currencies"]["level"].Set("balance", 1);
                                json["user_game_world"][result]["currencies"]["level"].Set("all_time_total", 1);
                                int beanzAmt = DataStorage.db["game_world_placeables"][result].Get<int>("beanz_amount");
                                json["user_game_world"][result]["currencies"]["beanz"].Set("balance", beanzAmt);
                                json["user_game_world"][result]["currencies"]["beanz"].Set("all_time_total", beanzAmt);
                                json["user_game_world"][result]["currencies"]["beanz"]["schedule"].Set("award_limit", beanzAmt);
                                json["user_game_world"][result]["currencies"]["beanz"]["schedule"].Set("amount_awarded", 0);

                                ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.UNLOCKING, ZALBELIXAnalytics.AnalyticType.FURNITURE, result);
                            }
                        }
                    }
                }
                else
                {
                    // A payout_type of "general" pays Beanz and anything else pays Zoom. The
                    // payout text is parsed as an integer and added to the balance already in the
                    // response if one is set, otherwise to the stored balance.
                    string currency = entry.Get<string>("payout_type") == "general" ? "Beanz" : "Zoom";
                    JSObject balance = json["currencies"][currency].Has("balance") ? json["currencies"][currency] : DataStorage.db["currencies"][currency];
                    json["currencies"][currency].Set("balance", balance.Get<int>("balance") + int.Parse(entry.Get<string>("payout")));
                }

                return;
            }
            // Moves the lower edge of the next band up by this entry's chance.
            chance_offset += chance;
        }

        // Reached only when no band contains randy, leaving the response without results.
        AyLog.LogError("No Pinata result found.  Paytables for: " + pinataID + " must sum up to 100");
    }

    /// <summary>
    /// Merges a response into DataStorage.db and then notifies. The timestamps are snapshotted
    /// first, parseData applies the response, OnUpdateTimestamps receives the response and the
    /// snapshot, and the callback runs last with the JSON text and the object. A null response is
    /// logged and dropped; if DataStorage.db is null, nothing is merged and no callback runs.
    /// </summary>
    private void HandleResult(JSObject js, Callback cb)
    {
        if (js == null)
        {
            AyLog.LogError("[fakeserver] js object is null!");
            return;
        }
        if (DataStorage.db != null)
        {
            // Each timestamp is read as an int and set one key at a time, so the snapshot holds
            // the numbers as they were before parseData runs.
            JSObject orig_timestamps = new JSObject();
            foreach (string key in DataStorage.db["timestamps"].GetKeys())
            {
                orig_timestamps.Set(key, DataStorage.db["timestamps"].Get<int>(key));
            }
            DataStorage.parseData(js, false);
            if (OnUpdateTimestamps != null)
            {
                OnUpdateTimestamps(js, orig_timestamps);
            }

            // invoke after everything else is done
            if (cb != null)
            {
                cb(js.ToJSON(), js);
            }
        }
    }
}
