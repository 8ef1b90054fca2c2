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
	readonly string oldData = Environment.GetEnvironmentVariable("SMALLTHINGS_DATA");
	readonly JSObject oldDb = DataStorage.db;
	readonly GameObject server;

	static readonly string dataDir = Path.Combine(Path.GetTempPath(), "house-" + Guid.NewGuid().ToString("N"));

	public HouseRuleTests() {
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", dataDir);   // one file for all: DataStorage saves on the thread pool
		DataStorage.initialize("SmallThings.json");
		JSObject file = JSObject.FromJSON(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "game_world.json")));
		DataStorage.parseData(JSObject.FromJSON("{\"timestamps\":{\"game_world\":1,\"user_game_world\":1,\"user\":1},\"game_world\":" + file["game_world"].ToJSON()
			+ ",\"user_game_world\":" + file["new_user"]["user_game_world"].ToJSON() + ",\"currencies\":" + file["new_user"]["currencies"].ToJSON() + "}"), false);
		server = new GameObject("server");
		server.AddComponent<FakeServer>();
	}

	public void Dispose() {
		UnityEngine.Object.Destroy(server);
		Host.Frame();
		FakeServer.ins = null;
		LantabexDebugTool.CheatMode = false;
		while (System.Threading.ThreadPool.PendingWorkItemCount > 0) System.Threading.Thread.Sleep(10);   // queued saves
		System.Threading.Thread.Sleep(50);
		DataStorage.db = oldDb ?? new JSObject();
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", oldData);
	}

	static JSObject db { get { return DataStorage.db; } }
	static int Balance(string currency) { return db["currencies"][currency].Get<int>("balance"); }

	// sends a request to FakeServer as the game does and returns its answer (null: it never answered)
	static JSObject Send(string name, params string[] fields) {
		Request r = new Request(name, false);
		for (int i = 0; i < fields.Length; i += 2) r.Add(fields[i], fields[i + 1]);
		JSObject answer = null;
		FakeServer.SendRequest(r, (text, obj) => answer = obj);
		Host.Frame();
		Host.Frame();
		return answer;
	}

	// CraftMenu buys one ingredient a tap through BuyUtil
	static JSObject Buy(string ingredient) {
		return Send("batch_buy_items", "items_json", "{\"" + ingredient + "\":{\"type\":\"Ingredient\"}}");
	}

	[Fact]
	public void A_recipe_costs_its_five_ingredients_and_the_fifth_unlocks_the_prop_then_the_upgrade_raises_it() {
		for (int i = 1; i <= 4; i++) Assert.NotNull(Buy("zw1_p4_" + i));
		Assert.Equal(500 - 4 * 20, Balance("Beanz"));
		Assert.Equal("available", db["user_game_world_recipes"]["zw1_p4"].Get<string>("progress"));
		Assert.Equal("purchased", db["user_game_world_ingredients"]["zw1_p4_4"].Get<string>("progress"));

		Buy("zw1_p4_5");
		Assert.Equal(400, Balance("Beanz"));
		Assert.Equal("completed", db["user_game_world_recipes"]["zw1_p4"].Get<string>("progress"));
		Assert.Equal("available", db["user_game_world_recipes"]["zw1_p4_up"].Get<string>("progress"));
		JSObject prop = db["user_game_world_placeables"]["zw1_placeable4"];
		Assert.Equal("unlocked", prop.Get<string>("progress"));
		Assert.Equal(1, prop["currencies"]["level"].Get<int>("balance"));
		Assert.Equal(10, prop["currencies"]["beanz"].Get<int>("balance"));

		for (int i = 1; i <= 5; i++) Buy("zw1_p4_up_" + i);
		Assert.Equal(300, Balance("Beanz"));
		Assert.Equal("completed", db["user_game_world_recipes"]["zw1_p4_up"].Get<string>("progress"));
		Assert.Equal(2, db["user_game_world_placeables"]["zw1_placeable4"]["currencies"]["level"].Get<int>("balance"));
	}

	[Fact]
	public void An_ingredient_the_beanz_do_not_cover_is_not_sold() {
		Assert.NotNull(Buy("zw1_p3_up_1"));
		Assert.NotNull(Buy("zw1_p3_up_2"));
		Assert.Null(Buy("zw1_p3_up_3"));
		Assert.Equal(100, Balance("Beanz"));
		Assert.NotEqual("purchased", db["user_game_world_ingredients"]["zw1_p3_up_3"].Get<string>("progress"));
	}

	[Fact]
	public void Four_body_parts_of_five_ingredients_unlock_the_monster() {
		for (int part = 1; part <= 4; part++) {
			for (int i = 1; i <= 5; i++) Buy("zw4_character_recipe" + part + "_" + i);
			Assert.Equal("completed", db["user_game_world_recipes"]["zw4_character_recipe" + part].Get<string>("progress"));
			Assert.Equal(part < 4 ? "hidden" : "unlocked", db["user_game_world_characters"]["zw4"].Get<string>("progress"));
		}
		Assert.Equal(500 - 20 * 20, Balance("Beanz"));
		Assert.Equal("completed", db["user_game_world_collectable_sets"]["zw4_set"].Get<string>("progress"));
	}

	[Fact]
	public void A_harvest_pays_its_beanz_in_gold_and_empties_what_was_harvested() {
		JSObject answer = Send("batch_harvest", "items_json", "{\"zw1_placeable1\":{\"type\":\"Placeable\",\"amount\":10},\"zw1\":{\"type\":\"Character\",\"amount\":15}}");
		Assert.False(answer.Has("error"));
		Assert.Equal(100 + 25, Balance("Zoom"));
		Assert.Equal(0, db["user_game_world_placeables"]["zw1_placeable1"]["currencies"]["beanz"].Get<int>("balance"));
		Assert.Equal(0, db["user_game_world_characters"]["zw1"]["currencies"]["beanz"].Get<int>("balance"));
	}

	[Fact]
	public void Smashing_pays_out_the_pay_table_beanz_gold_or_an_ingredient() {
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
		Assert.Equal(20, Balance("Zoom"));
		Assert.Equal("purchased", db["user_game_world_ingredients"]["zw4_character_recipe1_1"].Get<string>("progress"));

		Assert.Null(Send("buy_and_smash", "pinata_id", "pinata4"));   // 5000 gold: not sold
		Assert.Equal(20, Balance("Zoom"));
	}

	[Fact]
	public void The_shelf_sells_a_pinata_for_beanz_or_gold_and_answers_an_error_when_short() {
		int had = db["user_game_world_pinatas"]["pinata2"].Get<int>("quantity");
		Assert.False(Send("buy_pinata", "pinata_id", "pinata2", "qty", "1", "zoom", "false").Has("error"));
		Assert.Equal(500 - 50, Balance("Beanz"));
		Send("buy_pinata", "pinata_id", "pinata2", "qty", "1", "zoom", "true");
		Assert.Equal(100 - 50, Balance("Zoom"));
		Assert.Equal(had + 2, db["user_game_world_pinatas"]["pinata2"].Get<int>("quantity"));

		JSObject answer = Send("buy_pinata", "pinata_id", "pinata4", "qty", "1", "zoom", "true");
		Assert.Equal(LDB.Text("NotEnoughZoom"), answer["error"].Get<string>("message"));
		Assert.Equal(50, Balance("Zoom"));
		Assert.Equal(0, db["user_game_world_pinatas"]["pinata4"].Get<int>("quantity"));
	}

	[Fact]
	public void A_pet_bought_is_equipped_and_unequipping_clears_it_and_a_dear_pet_is_not_sold() {
		Send("buy_pet", "character_id", "zw1", "pet_id", "pet1");
		Assert.Equal(400, Balance("Beanz"));
		JSObject zw1 = db["user_game_world_characters"]["zw1"];
		Assert.Equal("pet1", zw1.Get<string>("current_pet"));
		Assert.Contains("pet1", zw1.Get<ArrayList>("pets_unlocked").Cast<object>().Select(o => o.ToString()));
		Assert.Equal(5, zw1["currencies"]["petbeanz"].Get<int>("balance"));

		Send("equip_pet", "character_id", "zw1");
		Assert.Equal("", db["user_game_world_characters"]["zw1"].Get<string>("current_pet"));
		Assert.Null(Send("buy_pet", "character_id", "zw1", "pet_id", "pet2"));
		Assert.Equal(400, Balance("Beanz"));
	}

	[Fact]
	public void Job16_the_debug_cheats_do_what_their_names_say() {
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
		LantabexDebugTool.FakeAdherence();
		Host.Frame(); Host.Frame();
		string given = db["user"]["metadata"].Get<string>("pinata_given");
		Assert.StartsWith("pinata", given);
		Assert.True(db["user_game_world_placeables"]["zw1_placeable2"].Get<bool>("harvestable_cl"));
	}
}
