/*
 * Pins down the JSObject behaviour the rest of the tests lean on: reading missing paths, building
 * paths with Set, removing keys with null, conversions in Get, arrays, JSON round trips and bad
 * input. It also covers how a Request forms its URL, reports an unreachable server and collects
 * form fields. JSObjectTests touches no shared state. RequestTests joins the "statics" collection
 * because it changes Request.urlPrefix and subscribes to Processor.OnRequestError.
 */
using System;
using System.Collections;
using Xunit;

// JSObject rules the jobs rest on, and how a Request names its URL.
public class JSObjectTests {
	[Fact]
	public void ReadingMissingPathsLeavesTheTreeAsItWas() {
		var db = JSObject.FromJSON("{\"user\":{\"id\":\"7\"}}");
		// Indexing through missing keys yields a node that can be read from: reads give defaults
		// (0, null), and the tree's JSON stays as it was.
		JSObject deep = db["user_game_world"]["zw1"]["currencies"];
		Assert.False(db.Has("user_game_world"));
		Assert.Equal(0, deep.Get<int>("balance"));
		Assert.Null(db["user"]["missing"].Get<string>());
		Assert.Equal("{\"user\":{\"id\":\"7\"}}", db.ToJSON());
	}

	[Fact]
	public void SetBuildsTheWholePathAndReturnsTheNode() {
		var js = new JSObject();
		// Set returns the node it was called on, so calls chain, and setting on a missing path
		// creates every level of it.
		JSObject node = js["user_game_world"]["zw1"]["currencies"]["beanz"].Set("balance", 0).Set("schedule", "x");
		Assert.Equal("{\"user_game_world\":{\"zw1\":{\"currencies\":{\"beanz\":{\"balance\":0,\"schedule\":\"x\"}}}}}", js.ToJSON());
		Assert.Same(node, js["user_game_world"]["zw1"]["currencies"]["beanz"]);
		js["user_game_world"]["zw1"].Set("type", "Character");
		Assert.Equal("Character", js["user_game_world"]["zw1"].Get<string>("type"));
		// Get also takes a dotted path and walks one key per segment.
		Assert.Equal(0, js.Get<int>("user_game_world.zw1.currencies.beanz.balance"));
	}

	[Fact]
	public void NullRemovesAKey() {
		var js = JSObject.FromJSON("{\"a\":1,\"b\":{\"c\":2},\"d\":3}");
		// Set with null and assigning null through the indexer both remove the key; removing a key
		// that is absent is accepted.
		js.Set("a", null);
		js["b"] = null;
		js["nothing"] = null;
		Assert.False(js.Has("a"));
		Assert.Equal("{\"d\":3}", js.ToJSON());
		// length and Length both count the direct keys.
		Assert.Equal(1, js.length);
		js.Clear();
		Assert.Equal(0, js.Length);
	}

	[Fact]
	public void GetConvertsNumbersStringsAndBools() {
		var js = JSObject.FromJSON("{\"n\":12,\"f\":0.5,\"s\":\"40\",\"sf\":\"2.5\",\"w\":\"abc\",\"t\":true,\"one\":\"1\",\"ts\":\"false\"}");
		Assert.Equal(12, js.Get<int>("n"));
		Assert.Equal(12L, js.Get<long>("n"));
		Assert.Equal(0.5f, js.Get<float>("f"));
		Assert.Equal(0.5, js.Get<double>("f"));
		Assert.Equal("12", js.Get<string>("n"));
		Assert.Equal("0.5", js.Get<string>("f"));
		// A numeric string converts to int or float, and a non-numeric one gives 0 instead of
		// throwing.
		Assert.Equal(40, js.Get<int>("s"));
		Assert.Equal(2.5f, js.Get<float>("sf"));
		Assert.Equal(0, js.Get<int>("w"));
		Assert.True(js.Get<bool>("t"));
		Assert.Equal("true", js.Get<string>("t"));
		// "1" reads as true and "false" as false, and the number 12 reads back as the string "12".
		Assert.True(js.Get<bool>("one"));
		Assert.False(js.Get<bool>("ts"));
		Assert.Equal(0, js.Get<int>("missing"));
		Assert.Null(js.Get<string>("missing"));
		// A missing key gives the type's default: 0 for int, and null for string, for JSObject and
		// for the untyped Get.
		Assert.Null(js.Get<JSObject>("missing"));
		Assert.Null(js.Get("missing"));
		Assert.Equal("40", js["s"].Get<string>());
		Assert.Equal(12, js["n"].Get<int>());
	}

	[Fact]
	public void DateTimeSurvivesTheRoundTrip() {
		var when = new DateTime(2026, 12, 11, 5, 30, 0, DateTimeKind.Utc);
		var js = new JSObject().Set("time", when);
		Assert.Equal(when, js.Get<DateTime>("time"));
		var back = JSObject.FromJSON(js.ToJSON());
		// After ToJSON and FromJSON the value is the same UTC moment when formatted with "u".
		Assert.Equal("2026-12-11 05:30:00Z", back.Get<DateTime>("time").ToString("u"));
	}

	[Fact]
	public void ObjectsAndArraysComeBackAsNodes() {
		var js = JSObject.FromJSON("{\"pay_table\":[{\"chance\":\"40\"},{\"chance\":\"60\"}],\"tags\":[\"a\",3],\"data\":{\"x\":1}}");
		// An array comes back as an ArrayList holding a JSObject for each object and a double for
		// each number, so 3 reads as 3.0.
		ArrayList table = js.Get<ArrayList>("pay_table");
		Assert.Equal(2, table.Count);
		Assert.Equal("60", ((JSObject)table[1]).Get<string>("chance"));
		Assert.Equal(new object[] { "a", 3.0 }, js.Get<ArrayList>("tags").ToArray());
		// An array node's keys are its indexes as strings, which is how the dotted path
		// pay_table.0.chance reaches into it.
		Assert.Equal(new object[] { "0", "1" }, new ArrayList(js["pay_table"].GetKeys()).ToArray());
		Assert.Equal("40", js.Get<string>("pay_table.0.chance"));
		Assert.Same(js["data"], js.Get<JSObject>("data"));
		Assert.Same(js["data"], js.Get("data"));
		// Asking for an object as a string gives its JSON text.
		Assert.Equal("{\"x\":1}", js.Get<string>("data"));
		Assert.Equal("[\"a\",3]", js["tags"].ToJSON());
	}

	[Fact]
	public void IndexGivesTheChildWithItsName() {
		var js = new JSObject();
		js["zw1"].Set("balance", 3);
		js["zw2"].Set("balance", 4);
		// An integer index picks the child by insertion order, and the child carries its key as
		// its name.
		JSONNode node = js[1];
		Assert.Equal("zw2", node.name);
		Assert.Equal(4, node["balance"].Get<int>());
		Assert.Equal(2, js.Length);
	}

	[Fact]
	public void SetTakesListsAndNodes() {
		var results = new ArrayList { new JSObject().Set("win", true).Set("winnings", "20") };
		var js = new JSObject();
		js["data"].Set("results", results);
		// Setting a node under another key writes its contents there, so the JSON shows the same
		// results twice.
		js.Set("copy", js["data"]);
		Assert.Equal("{\"data\":{\"results\":[{\"win\":true,\"winnings\":\"20\"}]},\"copy\":{\"results\":[{\"win\":true,\"winnings\":\"20\"}]}}", js.ToJSON());
		Assert.True(js["data"]["results"][0]["win"].Get<bool>());
	}

	[Fact]
	public void ToJSONIsOneLineThatParsesBack() {
		var js = new JSObject().Set("note", "two\nlines \"quoted\" \\ tab\t").Set("n", 1.25);
		string json = js.ToJSON();
		// Newlines, quotes, backslashes and tabs are escaped so the JSON stays on one line, and
		// ToString gives the same text.
		Assert.DoesNotContain("\n", json);
		Assert.Equal(json, js.ToString());
		var back = JSObject.FromJSON(json);
		Assert.Equal("two\nlines \"quoted\" \\ tab\t", back.Get<string>("note"));
		Assert.Equal(1.25, back.Get<double>("n"));
		string ordered = "{\"zw3\":1,\"a\":[true,\"x\"],\"m\":{\"z\":null,\"b\":2.5},\"k\":\"v\"}";
		// Keys keep their input order, and a key whose value is null does not appear in the
		// output.
		Assert.Equal(ordered.Replace("\"z\":null,", ""), JSObject.FromJSON(ordered).ToJSON());
	}

	[Theory]
	[InlineData("{bad")]
	[InlineData("")]
	[InlineData(null)]
	[InlineData("{\"a\":}")]
	public void BadJsonGivesNull(string text) {
		// Unparsable, empty or null text gives null rather than an exception, so callers must
		// check for null.
		Assert.Null(JSObject.FromJSON(text));
	}

	[Fact]
	public void SerializeGivesAJsonArray() {
		// Serialize turns a string array into a JSON array, and arrayListFromJson reads it back in
		// the same order.
		string json = new[] { "user_game_world_characters", "user_game_world_placeables" }.Serialize();
		Assert.Equal(new object[] { "user_game_world_characters", "user_game_world_placeables" }, json.arrayListFromJson().ToArray());
	}
}

[Collection("statics")]
public class RequestTests {
	[Fact]
	public void ANameGoesUnderTheGamePrefixAndAFullUrlStays() {
		string prefix = Request.urlPrefix;
		try {
			// The prefix is changed for this test only and restored in finally. A bare name goes
			// under the prefix with ".json" appended.
			Request.urlPrefix = "http://127.0.0.1:1/" + Request.context + "/game";
			// With true as the second argument, the request reports IsOnlineData and goes as POST.
			var req = new Request("user_timestamps", true);
			Assert.Equal("http://127.0.0.1:1/" + Request.context + "/game/user_timestamps.json", req.requestUrl);
			Assert.True(req.IsOnlineData);
			Assert.Equal(Request.Type.POST, req.ReqType);
			// A text that is already a full URL is used as given, with no prefix and no extra
			// ".json".
			Assert.Equal("http://x/game_world/3/game_world.json", new Request("http://x/game_world/3/game_world.json").requestUrl);
			// login_url is Config.url with "/create_account.json" appended.
			Assert.Equal(Config.url + "/create_account.json", Config.login_url);
		} finally {
			Request.urlPrefix = prefix;
		}
	}

	[Fact]
	public void AnUnreachableServerRaisesOnRequestErrorAndNoCallback() {
		RequestErrorType? error = null;
		bool called = false;
		Processor.RequestError onError = (type, ldbText, fatal) => error = type;
		// The handler is added before sending and removed in finally, so it cannot pick up errors
		// from later tests.
		Processor.OnRequestError += onError;
		try {
			Assert.True(JSONClient.SendRequest(new Request("http://127.0.0.1:1/user_timestamps.json"), (text, answer) => called = true));
			for (int i = 0; i < 10; i++) UnityEngine.Host.Frame();   // one request a frame; others may be queued before it
		} finally {
			Processor.OnRequestError -= onError;
		}
		// The failed connection is reported as ConnectionError through the event, and the
		// request's own callback is never called.
		Assert.Equal(RequestErrorType.ConnectionError, error);
		Assert.False(called);
	}

	[Fact]
	public void ParametersAndSetDataBecomeFormFields() {
		var req = new Request("batch_harvest");
		req.Add("items_json", "{}");
		// Adding the same name twice keeps the later value. setData turns each field into a text
		// form field, so the number 2 becomes "2".
		req.Add("items_json", "{\"a\":1}");
		req.setData(new JSObject().Set("categories", "[\"a\"]").Set("n", 2));
		Assert.Equal("{\"a\":1}", req.parameters["items_json"]);
		Assert.Equal("[\"a\"]", req.parameters["categories"]);
		Assert.Equal("2", req.parameters["n"]);
	}
}
