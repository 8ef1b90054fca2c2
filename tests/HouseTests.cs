using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// House, crafting, pets and pinatas (issue 6): the rules under jobs 3-9 and 12-16, in process,
// answered by the game's own FakeServer on the server stand-in's game world (stubs/GameServer/game_world.json).
[Collection("statics")]
public class HouseRuleTests : IDisposable {
	/// <summary>
	/// The data folder variable and the store are saved here and restored at the end of Dispose.
	/// </summary>
	readonly string oldData = Environment.GetEnvironmentVariable("SMALLTHINGS_DATA");
	readonly JSObject oldDb = DataStorage.db;
	readonly GameObject server;

	/// <summary>
	/// Static, so every instance of the class shares one folder for the run; the new GUID keeps it
	/// apart from other runs.
	/// </summary>
	static readonly string dataDir = Path.Combine(Path.GetTempPath(), "house-" + Guid.NewGuid().ToString("N"));

	public HouseRuleTests() {
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", dataDir);   // one file for all: DataStorage saves on the thread pool
		DataStorage.initialize("SmallThings.json");
		DataStorage.ResetDB();
		JSObject file = JSObject.FromJSON(GameServer.Server.World().ToJsonString());   // what the stand-in gives a new user
		// Builds a sync answer from the world file's game_world section and its new-user data,
		// with every timestamp set to 1, and parses it into the store. Every test thus starts from
		// the same balances, 500 Beanz and 100 Zoom, which the numbers below rely on.
		DataStorage.parseData(JSObject.FromJSON("{\"timestamps\":{\"game_world\":1,\"user_game_world\":1,\"user\":1},\"game_world\":" + file["game_world"].ToJSON()
			+ ",\"user_game_world\":" + file["new_user"]["user_game_world"].ToJSON() + ",\"currencies\":" + file["new_user"]["currencies"].ToJSON() + "}"), false);
		// FakeServer answers the requests Send makes; Dispose destroys its GameObject.
		server = new GameObject("server");
		server.AddComponent<FakeServer>();
	}

	/// <summary>
	/// Order matters. The server is destroyed and a frame stepped so it is gone, then its static
	/// instance and the cheat flag are reset. Queued saves are waited for before the store and the
	/// variable are put back, so no save is still running while they change.
	/// </summary>
	public void Dispose() {
		UnityEngine.Object.Destroy(server);
		Host.Frame();
		FakeServer.ins = null;
		LantabexDebugTool.CheatMode = false;
		while (System.Threading.ThreadPool.PendingWorkItemCount > 0) System.Threading.Thread.Sleep(10);   // queued saves
		// PendingWorkItemCount counts only queued items, not ones already running, so a short
		// sleep follows.
		System.Threading.Thread.Sleep(50);
		DataStorage.db = oldDb ?? new JSObject();
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", oldData);
	}

	static JSObject db { get { return DataStorage.db; } }
	/// <summary>
	/// Reads a top-level currency balance; a missing currency reads as 0.
	/// </summary>
	static int Balance(string currency) { return db["currencies"][currency].Get<int>("balance"); }

	// sends a request to FakeServer as the game does and returns its answer (null: it never answered)
	static JSObject Send(string name, params string[] fields) {
		Request r = new Request(name, false);
		// fields alternate name and value, so they must come in pairs.
		for (int i = 0; i < fields.Length; i += 2) r.Add(fields[i], fields[i + 1]);
		JSObject answer = null;
		FakeServer.SendRequest(r, (text, obj) => answer = obj);
		// Two frames are allowed for the answer. If none has come by then, null is returned, and
		// the tests read that as no answer.
		Host.Frame();
		Host.Frame();
		return answer;
	}

	// CraftMenu buys one ingredient a tap through BuyUtil
	static JSObject Buy(string ingredient) {
		// items_json maps one ingredient id to its type.
		return Send("batch_buy_items", "items_json", "{\"" + ingredient + "\":{\"type\":\"Ingredient\"}}");
	}

	[Fact]
	public void A_recipe_costs_its_five_ingredients_and_the_fifth_unlocks_the_prop_then_the_upgrade_raises_it() {
		// Each ingredient costs 20 Beanz, so four leave 500 - 80 = 420, and the recipe stays
		// available while the fifth is missing.
		for (int i = 1; i <= 4; i++) Assert.NotNull(Buy("zw1_p4_" + i));
		Assert.Equal(500 - 4 * 20, Balance("Beanz"));
		Assert.Equal("available", db["user_game_world_recipes"]["zw1_p4"].Get<string>("progress"));
		Assert.Equal("purchased", db["user_game_world_ingredients"]["zw1_p4_4"].Get<string>("progress"));

		// The fifth brings the balance to 500 - 100 = 400 and completes the recipe. Its upgrade
		// recipe becomes available, and the placeable unlocks at level 1 holding 10 beanz.
		Buy("zw1_p4_5");
		Assert.Equal(400, Balance("Beanz"));
		Assert.Equal("completed", db["user_game_world_recipes"]["zw1_p4"].Get<string>("progress"));
		Assert.Equal("available", db["user_game_world_recipes"]["zw1_p4_up"].Get<string>("progress"));
		JSObject prop = db["user_game_world_placeables"]["zw1_placeable4"];
		Assert.Equal("unlocked", prop.Get<string>("progress"));
		Assert.Equal(1, prop["currencies"]["level"].Get<int>("balance"));
		Assert.Equal(10, prop["currencies"]["beanz"].Get<int>("balance"));

		// Five upgrade ingredients at 20 each bring the balance to 300 and the placeable to level
		// 2.
		for (int i = 1; i <= 5; i++) Buy("zw1_p4_up_" + i);
		Assert.Equal(300, Balance("Beanz"));
		Assert.Equal("completed", db["user_game_world_recipes"]["zw1_p4_up"].Get<string>("progress"));
		Assert.Equal(2, db["user_game_world_placeables"]["zw1_placeable4"]["currencies"]["level"].Get<int>("balance"));
	}

	[Fact]
	public void An_ingredient_the_beanz_do_not_cover_is_not_sold() {
		// These cost 200 each: two leave 500 - 400 = 100. The third is too dear and is answered
		// with an error, leaving the balance and its progress unchanged.
		Assert.NotNull(Buy("zw1_p3_up_1"));
		Assert.NotNull(Buy("zw1_p3_up_2"));
		Assert.True(Buy("zw1_p3_up_3").Has("error"));                         // answered, with the error
		Assert.Equal(100, Balance("Beanz"));
		Assert.NotEqual("purchased", db["user_game_world_ingredients"]["zw1_p3_up_3"].Get<string>("progress"));
	}

	[Fact]
	public void Four_body_parts_of_five_ingredients_unlock_the_monster() {
		for (int part = 1; part <= 4; part++) {
			// Four body-part recipes of five ingredients each. The monster stays hidden until the
			// fourth completes, and 20 ingredients at 20 each leave 500 - 400 = 100.
			for (int i = 1; i <= 5; i++) Buy("zw4_character_recipe" + part + "_" + i);
			Assert.Equal("completed", db["user_game_world_recipes"]["zw4_character_recipe" + part].Get<string>("progress"));
			Assert.Equal(part < 4 ? "hidden" : "unlocked", db["user_game_world_characters"]["zw4"].Get<string>("progress"));
		}
		Assert.Equal(500 - 20 * 20, Balance("Beanz"));
		Assert.Equal("completed", db["user_game_world_collectable_sets"]["zw4_set"].Get<string>("progress"));
	}

	[Fact]
	public void A_harvest_pays_its_beanz_in_gold_and_empties_what_was_harvested() {
		CurrencyHeader header = new GameObject("[CurrencyHeader]").AddComponent<CurrencyHeader>();
		header.TextBeanz = new GameObject("beanz").AddComponent<UILabel>();
		header.TextZoom = new GameObject("zoom").AddComponent<UILabel>();
		// A frame is stepped so the header is set up before it is hidden and shown.
		Host.Frame();
		header.gameObject.SetActive(false);                                     // the header hidden and shown again still follows the gold
		header.gameObject.SetActive(true);
		// Harvested beanz are paid in gold: 10 + 15 + 5 = 30, so Zoom goes from 100 to 130.
		JSObject answer = Send("batch_harvest", "items_json", "{\"zw1_placeable1\":{\"type\":\"Placeable\",\"amount\":10},\"zw1\":{\"type\":\"Character\",\"amount\":15},"
			+ "\"zw1,pet\":{\"type\":\"Character\",\"amount\":5}}");                 // the monster's pet, as Harvest names it
		Assert.False(answer.Has("error"));
		Assert.Equal(100 + 30, Balance("Zoom"));
		// No character record is left under the pet's key, and the beanz of everything harvested
		// are set to 0.
		Assert.False(db["user_game_world_characters"].Has("zw1,pet"));
		Assert.Equal(0, db["user_game_world_placeables"]["zw1_placeable1"]["currencies"]["beanz"].Get<int>("balance"));
		Assert.Equal(0, db["user_game_world_characters"]["zw1"]["currencies"]["beanz"].Get<int>("balance"));
		// A second passes before the label is read, allowing for a delayed label update.
		Host.Wait(1f);
		Assert.Equal("130", header.TextZoom.text);
		UnityEngine.Object.Destroy(header.gameObject);
		Host.Frame();
		// Cleared by hand so that no later test finds this destroyed header through the static
		// instance.
		CurrencyHeader.ins = null;
	}

	[Fact]
	public void Job4_a_prop_reads_its_bounds_from_the_data_on_a_device_whose_decimal_point_is_a_comma() {
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		// de-DE uses a comma as its decimal separator, so a parse that follows the current culture
		// would read "12.5" differently. The bounds must still come out exact.
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		db["game_world_placeables"]["zw1_placeable1"].Set("x_pos", "12.5").Set("y_pos", "-40.25").Set("x_width", "300.5");
		GameObject go = new GameObject("zw1_placeable1");
		go.AddComponent<MeshRenderer>();
		RoomProp prop = go.AddComponent<RoomProp>();
		try {
			// The culture is restored in finally even if SetConstrains throws. The resulting Rect
			// takes its width from x_width and has a height of 0.
			prop.SetConstrains(0f, 0f, 0f);
		} finally {
			System.Globalization.CultureInfo.CurrentCulture = culture;
			UnityEngine.Object.Destroy(go);
		}
		Assert.Equal(new Rect(12.5f, -40.25f, 300.5f, 0f), prop.Constrains);
	}

	[Fact]
	public void Smashing_pays_out_the_pay_table_beanz_gold_or_an_ingredient() {
		// pinata1 pays 20 beanz from its pay table (500 + 20 = 520), and the owned one drops to
		// quantity 0.
		JSObject answer = Send("smash_pinata", "pinata_id", "pinata1", "qty", "1");
		JSObject result = answer["data"]["results"].Get<ArrayList>().Cast<JSObject>().Single();
		Assert.Equal("general", result.Get<string>("payout_type"));
		Assert.Equal(500 + 20, Balance("Beanz"));
		Assert.Equal(0, db["user_game_world_pinatas"]["pinata1"].Get<int>("quantity"));

		Send("buy_and_smash", "pinata_id", "pinata2");                 // 50 gold, pays 20 gold
		Assert.Equal(100 - 50 + 20, Balance("Zoom"));
		Assert.Equal(520, Balance("Beanz"));

		answer = Send("buy_and_smash", "pinata_id", "pinata3");        // pays an ingredient of zw4's first part
		Assert.True(answer["data"]["results"].Get<ArrayList>().Cast<JSObject>().Single().Get<bool>("is_item"));
		// pinata3 also costs 50 gold, so 70 - 50 = 20.
		Assert.Equal(20, Balance("Zoom"));
		Assert.Equal("purchased", db["user_game_world_ingredients"]["zw4_character_recipe1_1"].Get<string>("progress"));

		Assert.True(Send("buy_and_smash", "pinata_id", "pinata4").Has("error"));   // 5000 gold: not sold, and answered so
		Assert.Equal(20, Balance("Zoom"));
	}

	[Fact]
	public void The_shelf_sells_a_pinata_for_beanz_or_gold_and_answers_an_error_when_short() {
		// The quantity is read first so that the two purchases can be checked as +2.
		int had = db["user_game_world_pinatas"]["pinata2"].Get<int>("quantity");
		// With zoom false the price is paid in Beanz, and with true in gold, 50 either way.
		Assert.False(Send("buy_pinata", "pinata_id", "pinata2", "qty", "1", "zoom", "false").Has("error"));
		Assert.Equal(500 - 50, Balance("Beanz"));
		Send("buy_pinata", "pinata_id", "pinata2", "qty", "1", "zoom", "true");
		Assert.Equal(100 - 50, Balance("Zoom"));
		Assert.Equal(had + 2, db["user_game_world_pinatas"]["pinata2"].Get<int>("quantity"));

		// pinata4 costs 5000, more than the 50 gold left. The answer carries the localised
		// NotEnoughZoom text, and nothing changes.
		JSObject answer = Send("buy_pinata", "pinata_id", "pinata4", "qty", "1", "zoom", "true");
		Assert.Equal(LDB.Text("NotEnoughZoom"), answer["error"].Get<string>("message"));
		Assert.Equal(50, Balance("Zoom"));
		Assert.Equal(0, db["user_game_world_pinatas"]["pinata4"].Get<int>("quantity"));
	}

	[Fact]
	public void A_pet_bought_is_equipped_and_unequipping_clears_it_and_a_dear_pet_is_not_sold() {
		// pet1 costs 100 Beanz (500 → 400). It becomes current_pet, is added to pets_unlocked, and
		// the monster's petbeanz balance becomes 5.
		Send("buy_pet", "character_id", "zw1", "pet_id", "pet1");
		Assert.Equal(400, Balance("Beanz"));
		JSObject zw1 = db["user_game_world_characters"]["zw1"];
		Assert.Equal("pet1", zw1.Get<string>("current_pet"));
		Assert.Contains("pet1", zw1.Get<ArrayList>("pets_unlocked").Cast<object>().Select(o => o.ToString()));
		Assert.Equal(5, zw1["currencies"]["petbeanz"].Get<int>("balance"));

		// equip_pet without a pet_id clears current_pet to an empty string.
		Send("equip_pet", "character_id", "zw1");
		Assert.Equal("", db["user_game_world_characters"]["zw1"].Get<string>("current_pet"));
		// A pet the beanz cannot cover gets no answer at all, so Send returns null and the balance
		// stays at 400.
		Assert.Null(Send("buy_pet", "character_id", "zw1", "pet_id", "pet2"));
		Assert.Equal(400, Balance("Beanz"));
	}

	[Fact]
	public void Job16_the_debug_cheats_do_what_their_names_say() {
		// Each cheat goes through the server, so two frames are stepped before checking: gold
		// +1000, then beanz +50000.
		LantabexDebugTool.Give_Gold();
		Host.Frame(); Host.Frame();
		Assert.Equal(100 + 1000, Balance("Zoom"));
		LantabexDebugTool.Give_Beanz();
		Host.Frame(); Host.Frame();
		Assert.Equal(500 + 50000, Balance("Beanz"));
		LantabexDebugTool.ToggleStage2();
		Host.Frame(); Host.Frame();
		Assert.Equal("unlocked", db["user_game_world_stages"]["stage2"].Get<string>("progress"));
		LantabexDebugTool.ShopCheat();
		Assert.True(LantabexDebugTool.CheatMode);
		// FakeAdherence records the awarded pinata in metadata.pinata_given and marks
		// zw1_placeable2 as harvestable.
		LantabexDebugTool.FakeAdherence();
		Host.Frame(); Host.Frame();
		string given = db["user"]["metadata"].Get<string>("pinata_given");
		Assert.StartsWith("pinata", given);
		Assert.True(db["user_game_world_placeables"]["zw1_placeable2"].Get<bool>("harvestable_cl"));
		foreach (string id in new[] { "pinata7", "pinata8" }) db["game_world_pinatas"].Set(id, null);   // a house of two pinatas: one of them, every time
		for (int i = 0; i < 8; i++) {
			LantabexDebugTool.FakeAdherence();
			Host.Frame(); Host.Frame();
			Assert.Contains(db["user"]["metadata"].Get<string>("pinata_given"), new[] { "pinata5", "pinata6" });
		}
		string dir = HouseJobTests.Account();                                  // on a started account the third house opens with its four floors
		DataStorage.db = StartRunner.Db(dir);
		LantabexDebugTool.ToggleStage3();
		Host.Frame(); Host.Frame();
		File.WriteAllText(Path.Combine(dir, "SmallThings.json"), db.ToJSON());   // the game's own saves go to this test's folder
		// Screens splits the output at each show. The first screen must name the house and then
		// its four characters in this order.
		Assert.Matches("Inside House(?s:.)*Kip(?s:.)*Lulu(?s:.)*Milo(?s:.)*Nova", StartRunner.Screens(StartRunner.Run("wait 4\nclick [Button] stage3\nwait 3\nshow\n", dir))[0]);
	}

	[Fact]
	public void Job16_three_touches_toggle_the_debug_menu_and_four_the_admin_menu() {
		GameObject go = new GameObject("menus");
		DebugMenu menus = go.AddComponent<DebugMenu>();
		AyMenu debug = go.AddComponent<AyMenu>(), admin = go.AddComponent<AyMenu>();
		admin.type = AyMenu.MenuType.ADMIN;
		menus.menus.Add(debug);
		menus.menus.Add(admin);
		System.Reflection.FieldInfo isOpen = typeof(AyMenu).GetField("isOpen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
		Host.Execute("touches 3");
		Assert.True((bool)isOpen.GetValue(debug));
		Assert.False((bool)isOpen.GetValue(admin));
		Host.Execute("touches 4");
		// Three touches again close the debug menu while the admin menu stays open.
		Host.Execute("touches 3");
		Assert.False((bool)isOpen.GetValue(debug));
		Assert.True((bool)isOpen.GetValue(admin));
		UnityEngine.Object.Destroy(go);
	}
}

// Jobs 3-9 and 12-16: the start driven as a user drives it, on an account made at sign-up (a copy for each test).
public class HouseJobTests {
	/// <summary>
	/// The signed-up account is made once, lazily, by skipping and confirming at the start. Every
	/// test works on a copy, so none sees another's saves.
	/// </summary>
	static readonly Lazy<string> account = new Lazy<string>(() => {
		string dir = StartRunner.NewDataDir();
		StartRunner.Run("wait 3\nclick Skip\nclick Confirm\nwait 8\n", dir);
		return dir;
	});

	internal static string Account() {
		string dir = StartRunner.NewDataDir();
		// Copies every file, creating subfolders as needed, into a new data folder.
		foreach (string file in Directory.GetFiles(account.Value, "*", SearchOption.AllDirectories)) {
			string to = Path.Combine(dir, Path.GetRelativePath(account.Value, file));
			Directory.CreateDirectory(Path.GetDirectoryName(to));
			File.Copy(file, to);
		}
		return dir;
	}

	// runs the commands on a copy of the account; gives the screens `show` printed and the saved data
	static string[] Play(string commands, out JSObject db, string args = "") {
		string dir = Account();
		// Every script is prefixed with wait 4, and any output containing EXCEPTION fails the test
		// before the screens are read.
		string output = StartRunner.Run("wait 4\n" + commands, dir, args);
		Assert.DoesNotContain("EXCEPTION", output);
		db = StartRunner.Db(dir);
		return StartRunner.Screens(output);
	}

	/// <summary>
	/// Script fragments. Each tap is a click followed by a one-second wait, and Buy(n) taps Item 1
	/// to Item n in order. Smash waits, taps the pinata clone three times, shows the result and
	/// taps the given button.
	/// </summary>
	const string House = "click [Button] stage1\nwait 3\n";
	const string Menu = "click [Button] Menu\nwait 1\n";
	static string Tap(string name, int times = 1) { return string.Concat(Enumerable.Repeat("click " + name + "\nwait 1\n", times)); }
	static string Buy(int n) { return string.Concat(Enumerable.Range(1, n).Select(i => Tap("[Button] Item " + i))); }
	static string Smash(int pinata, string button) { return "wait 2\n" + Tap("pinata" + pinata + "(Clone)", 3) + "wait 2\nshow\n" + Tap(button) + "wait 1\n"; }

	[Fact]
	public void Job3_the_map_has_a_house_an_item_in_order_and_a_locked_house_says_so() {
		JSObject db;
		// Three shows: the map, the message after tapping the locked second house, and the inside
		// of the first.
		string[] s = Play("show [Panel] Map\nclick [Button] stage2\nshow\nclick [Button] Okay\n" + House + "show\n", out db);
		Assert.True(s[0].IndexOf("Maple") < s[0].IndexOf("Willow") && s[0].IndexOf("Willow") < s[0].IndexOf("???"));
		Assert.Contains("House locked!", s[1]);
		Assert.Contains("[panel] [Panel] Inside House", s[2]);
	}

	[Fact]
	public void Job3_a_house_whose_bundle_fails_to_load_leaves_the_way_home_open() {
		string dir = Account();
		// An empty bundle file makes the house fail to load; Home must still lead back to the map.
		File.WriteAllText(Path.Combine(dir, "Lantabex", "houses", "stage1.unity3d"), "");
		string output = StartRunner.Run("wait 4\n" + House + "click [Button] Home\nwait 3\nshow\n", dir);
		Assert.DoesNotContain("blocked", output);
		Assert.Contains("[panel] [Panel] Map", StartRunner.Screens(output)[0]);
	}

	[Fact]
	public void Job4_the_house_shows_its_floors_and_a_harvest_raises_the_gold_in_the_header() {
		JSObject db;
		// the monster is tapped in the frame the prop's batch_harvest goes out: its harvest goes in the next batch
		string[] s = Play(House + "show\nclick zw1_placeable1/zw1_placeable1\nwait 0.5\nclick [Button] Monster\nwait 4\nshow [CurrencyHeader]\nclick zw1_placeable3/zw1_placeable3\nshow\n", out db);
		foreach (string text in new[] { "Calvin", "Dotty", "Ezra", "Fizz", "0/5" }) Assert.Contains(text, s[0]);
		Assert.Contains("120", s[1]);
		// The prop's harvest and the monster's pay 10 gold each, so 100 + 10 + 10 = 120, the
		// figure the header shows.
		Assert.Equal(100 + 10 + 10, db["currencies"]["Zoom"].Get<int>("balance"));
		Assert.Contains("[panel] [PropSubmenu]\n  Mutate", s[2]);
	}

	[Fact]
	public void Job5_five_ingredients_unlock_a_prop_the_upgrade_raises_it_and_too_few_beanz_offer_the_pinata_game() {
		JSObject db;
		string prop4 = Tap("zw1_placeable4/zw1_placeable4");
		string[] s = Play(House + prop4 + "show [Panel] Craft\n" + Buy(5) + "wait 2\nshow\n" + prop4 + "wait 3\n" + prop4 + Tap("[Button] Mutate") + Buy(5) + "wait 2\n"
			+ "click zw1_placeable3/zw1_placeable3\n" + Tap("[Button] Mutate") + Buy(2) + "show\nclick [Button] Play Pinata\nwait 2\nshow\n", out db);
		foreach (string text in new[] { "0/5", "Nut", "Wire", "20" }) Assert.Contains(text, s[0]);
		Assert.DoesNotContain("[Panel] Craft", s[1]);
		Assert.Contains("400", s[1]);
		Assert.Equal(2, db["user_game_world_placeables"]["zw1_placeable4"]["currencies"]["level"].Get<int>("balance"));
		Assert.Contains("Out of Beanz!", s[2]);
		Assert.Contains("[panel] [Panel] Smash Pinata", s[3]);
		// Ten ingredients at 20 unlock and upgrade the prop, and one zw1_placeable3 upgrade
		// ingredient costs 200. That leaves 500 - 200 - 200 = 100, too few for the second, which
		// brings up the out-of-beanz offer.
		Assert.Equal(500 - 10 * 20 - 200, db["currencies"]["Beanz"].Get<int>("balance"));
	}

	[Fact]
	public void Job6_four_body_parts_unlock_the_monster_and_a_finished_house_opens_the_next() {
		string parts = "";
		// Each part opens its recipe, buys all five ingredients, shows the result and confirms it.
		for (int part = 1; part <= 4; part++) parts += "click zw4_character_recipe" + part + "\nwait 2\n" + Buy(5) + "wait 3\nshow\n" + Tap("[Button] Okay");
		JSObject db;
		// Finishing the prop after the monster completes the first house; going home then lets the
		// second house open.
		string[] s = Play(House + parts + Tap("zw1_placeable4/zw1_placeable4") + Buy(5) + "wait 2\nclick [Button] Home\nwait 3\nclick [Button] stage2\nwait 3\nshow\n", out db);
		Assert.Contains("Almost there...", s[0]);
		Assert.Contains("You've unlocked Fizz!", s[3]);
		Assert.Equal("unlocked", db["user_game_world_characters"]["zw4"].Get<string>("progress"));
		Assert.Equal("unlocked", db["user_game_world_stages"]["stage2"].Get<string>("progress"));
		Assert.Contains("[panel] [Panel] Inside House", s[4]);
	}

	[Fact]
	public void Job7_a_pet_is_bought_equipped_beside_its_monster_unequipped_and_a_dear_one_is_refused() {
		JSObject db;
		string monster = "click [Button] Monster\nwait 2\n";
		string[] s = Play(House + monster + monster + "show\nclick [Button] Pet 1\nclick [Button] Confirm Pet\nwait 2\nclick [Pet] zw1\nwait 3\n"
			+ monster + Tap("[Button] Pet 1") + "show\n" + Tap("[Button] Pet 1") + Tap("[Button] Pets Right") + Tap("[Button] Pets Left") + "click [Button] Pet 2\nshow\n", out db);
		// The first screen lists the pets' prices in order: 100, 5 and 5000.
		Assert.Contains("[panel] [Panel] Pet Collection\n  100\n  5\n  5000", s[0]);
		Assert.Contains("  Equip!", s[1]);
		Assert.Contains("Un-Equip!", s[2]);
		Assert.Contains("Out of Beanz!", s[2]);
		// pet1 took 100 of the 500 Beanz, and the 5000 one is refused with Out of Beanz.
		Assert.Equal(400, db["currencies"]["Beanz"].Get<int>("balance"));
		Assert.Equal(100 + 10 + 5, db["currencies"]["Zoom"].Get<int>("balance"));   // the monster's harvest and the pet's
		Assert.Equal("pet1", db["user_game_world_characters"]["zw1"].Get<string>("current_pet"));
	}

	[Fact]
	public void Job8_pinatas_are_smashed_owned_or_bought_with_gold_and_give_their_result() {
		JSObject db;
		// Seven shows: the collection, three smash results, the short-gold message, the part's jar
		// after Show Me, and the house after the collection is closed.
		string[] s = Play(House + "click [Button] Pinata\nwait 3\nshow\nclick [Button] Buy pinata1\n" + Smash(1, "[Button] Pinata OK")
			+ "click [Button] Buy pinata2\n" + Smash(2, "[Button] Pinata OK") + "click [Button] Buy pinata4\nwait 1\nshow\nclick [Button] Okay\n"
			+ "click [Button] Buy pinata3\n" + Smash(3, "[Button] Show Me") + "show\n" + Tap("[Button] Pinata") + "wait 2\n" + Tap("[Button] Close Pinata") + "wait 2\nshow\n", out db);
		Assert.Contains("Maple House 1/1", s[0]);
		Assert.Contains("You've won some beanz!", s[1]);
		Assert.Contains("You've won some gold!", s[2]);
		Assert.Contains(LDB.Text("NotEnoughZoom", string.Empty), s[3]);
		Assert.Contains("You won Nut!", s[4]);
		Assert.Contains("1/5", s[5]);                                            // Show me: the house, the part's jar
		Assert.Contains("[panel] [Panel] Inside House", s[6]);
		// Gold goes 100 - 50 for pinata2, + 20 it pays, - 50 for pinata3, giving 20. Beanz get the
		// 20 that pinata1 pays.
		Assert.Equal(100 - 50 + 20 - 50, db["currencies"]["Zoom"].Get<int>("balance"));
		Assert.Equal(520, db["currencies"]["Beanz"].Get<int>("balance"));
	}

	[Fact]
	public void Job8_bundles_that_fail_to_load_leave_the_pinata_game_usable() {
		string dir = Account();
		foreach (string bundle in new[] { "pinata_sets/stage1", "pinata/pinata1", "lantabex/zw4" })   // the shelf, an owned pinata, the monster a pinata unlocks
			File.WriteAllText(Path.Combine(dir, "Lantabex", bundle + ".unity3d"), "");
		string parts = "";
		// Parts 2 to 4 are completed, and part 1 gets ingredients 2 to 5. That leaves its first
		// ingredient, the one pinata3 pays, to finish the monster.
		for (int part = 2; part <= 4; part++) parts += "click zw4_character_recipe" + part + "\nwait 2\n" + Buy(5) + "wait 3\n" + Tap("[Button] Okay");
		parts += "click zw4_character_recipe1\nwait 2\n" + string.Concat(Enumerable.Range(2, 4).Select(i => Tap("[Button] Item " + i))) + Tap("[Button] Close Craft");
		string output = StartRunner.Run("wait 4\n" + House + parts + "click [Button] Pinata\nwait 3\nclick [Button] Buy pinata1\nwait 4\nshow\n"
			+ "click [Button] Buy pinata3\n" + Smash(3, "[Button] Pinata OK") + "show\n", dir);
		Assert.DoesNotContain("EXCEPTION", output);
		string[] s = StartRunner.Screens(output);
		JSObject db = StartRunner.Db(dir);
		Assert.Equal(0, db["user_game_world_pinatas"]["pinata1"].Get<int>("quantity"));   // the shelf's page without its bundle let the tap through
		Assert.Contains("Maple House 1/1", s[0]);                                // a pinata without its bundle goes back to the collection
		Assert.Contains("You won Nut!", s[1]);
		Assert.Equal("unlocked", db["user_game_world_characters"]["zw4"].Get<string>("progress"));
		Assert.Contains("[panel] [Panel] Pinata Collection", s[2]);              // OK goes on though the monster's bundle failed
	}

	[Fact]
	public void Job9_the_shelf_sells_a_pinata_for_beanz_or_gold_and_says_when_the_gold_is_short() {
		JSObject db;
		string buy = Tap("[Button] Buy Pinata");
		string[] s = Play(House + "click [Button] Pinata\nwait 3\nclick [Button] Pinata Shelf\nwait 3\nshow [Panel] Buy Pinatas\n" + buy
			+ "swipe Pinatas left 3\nwait 1\nshow [Panel] Buy Pinatas\nswipe Pinatas right 2\nwait 1\n" + buy + "click [Toggle] Currency\n" + buy + buy + buy + "show\n", out db);
		foreach (string text in new[] { "Aisle 1", "Aisle 2", "Star Pinata", "Big Pinata", "50 beanz / 50 gold" }) Assert.Contains(text, s[0]);
		Assert.Contains("5000 beanz / 5000 gold", s[1]);                        // the fourth, Big Pinata
		Assert.Contains("[panel] [Panel] Message(Clone)\n  " + LDB.Text("NotEnoughZoom"), s[2]);
		Assert.Equal(400, db["currencies"]["Beanz"].Get<int>("balance"));
		// Gold buys cost 50 each and use up all 100, so the last gold buy is the one refused with
		// the message.
		Assert.Equal(0, db["currencies"]["Zoom"].Get<int>("balance"));
		Assert.Equal(1 + 1, db["user_game_world_pinatas"]["pinata1"].Get<int>("quantity"));
		Assert.Equal(1 + 2, db["user_game_world_pinatas"]["pinata2"].Get<int>("quantity"));   // the second, Gold Pinata
	}

	[Fact]
	public void Job12_options_keep_the_music_setting_across_starts_and_reset_returns_to_register() {
		string dir = Account();
		string options = "wait 4\n" + Menu + Tap("[Button] Options") + "click [Checkbox] Music\n";
		StartRunner.Run(options, dir);
		// The first run's tap turns music off, and it is saved as the int 0 in playerprefs.json.
		Assert.Contains("\"PlayMusic\":[\"int\",\"0\"]", File.ReadAllText(Path.Combine(dir, "playerprefs.json")));
		StartRunner.Run(options, dir);                                         // read back as off, so this tap turns it on
		Assert.Contains("\"PlayMusic\":[\"int\",\"1\"]", File.ReadAllText(Path.Combine(dir, "playerprefs.json")));
		// Reset asks for confirmation first, then returns to Register and deletes the saved data
		// file.
		string output = StartRunner.Run(options + "click [Button] Reset Account\nshow\nclick [Button] Okay\nwait 4\nshow\n", dir);
		Assert.Contains("Do you want to reset your account?", output);
		Assert.Contains("[panel] [Panel] Register", StartRunner.Screens(output).Last());
		Assert.False(File.Exists(Path.Combine(dir, "SmallThings.json")));
	}

	[Fact]
	public void Job13_15_the_footer_menu_opens_and_closes_shows_the_version_and_opens_help() {
		JSObject db;
		// The four screens are the footer menu, help open, help closed back on the map, and the
		// menu after two taps open and shut it.
		string[] s = Play(Menu + "show [Panel] Footer Menu\nclick [Button] Help\nwait 1\nshow\nclick [Button] Close Help\nwait 1\nshow\n" + Menu + Menu + "show\n", out db);
		Assert.Contains("version 1.1.1", s[0]);
		Assert.Contains("[panel] [Panel] Help", s[1]);
		Assert.DoesNotContain("[Panel] Help", s[2]);
		Assert.Contains("[panel] [Panel] Map", s[2]);
		Assert.DoesNotContain("[Panel] Footer Menu", s[3]);
	}

	[Fact]
	public void Job14_the_adherence_link_awards_a_pinata_whose_ok_plays_it() {
		JSObject db;
		// The invoke URL is passed on the command line. The award box's OK plays the awarded
		// pinata1, which ends at quantity 0.
		string[] s = Play("show\nclick [Button] AnimBox OK\n" + Smash(1, "[Button] Pinata OK"), out db, "--invoke-url monstermanor://adherence");
		Assert.Contains("You have been awarded with\n  a pinata for tracking!", s[0]);
		Assert.Contains("You've won some beanz!", s[1]);
		Assert.Equal(0, db["user_game_world_pinatas"]["pinata1"].Get<int>("quantity"));
	}

	[Fact]
	public void Job16_four_touches_or_key_d_leave_the_debug_tool_shut_in_production() {
		JSObject db;
		// Neither four touches nor the D key opens the debug panel, and the map stays on screen.
		string[] s = Play("touches 4\nkey D\nshow\n", out db);
		Assert.DoesNotContain("[Panel] Debug", s[0]);
		Assert.Contains("[panel] [Panel] Map", s[0]);
	}
}
