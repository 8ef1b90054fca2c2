using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

// Jobs 1, 2 and 17 of JOBS.md: sign-up against the game server stand-in, the returning start and the
// analytics queue, each driven through the start as a user drives it (one process a run).
public class ServerJobTests {
	// Splash (2 s), then Register; Confirm on the EULA signs in and loads the game scene.
	const string Splash = "wait 3\nshow\n";
	/// <summary>
	/// The eight seconds cover signing in and loading the game scene.
	/// </summary>
	const string GameOpens = "click Confirm\nwait 8\nshow\n";

	static JsonElement Db(string dir) {
		// The database is the JSON on the file's first line, and only that line is parsed.
		return JsonDocument.Parse(File.ReadAllLines(Path.Combine(dir, "SmallThings.json"))[0]).RootElement;
	}

	static void NoException(string output) {
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void Job1_EmptyOrMalformedEmailIsRefused_SkipCreatesTheAccountAndOpensTheMap() {
		string dir = StartRunner.NewDataDir();
		// Each "show" adds one screen: register, the empty-email refusal, the "kid@" refusal, the
		// licence, then the map.
		string output = StartRunner.Run(Splash + "click Sign Up\nshow\nclick [Button] Okay\ntype Email kid@\nclick Sign Up\nshow\n"
			+ "click [Button] Okay\nclick Skip\nshow\n" + GameOpens, dir);
		string[] screens = StartRunner.Screens(output);
		NoException(output);
		Assert.Contains("[Panel] Register", screens[0]);
		// An empty and a malformed email get the same message, and neither reaches the licence.
		foreach (string refused in new[] { screens[1], screens[2] }) {
			Assert.Contains("Login Problem!", refused);
			Assert.Contains("Please enter an email address!", refused);
			Assert.DoesNotContain("End User License Agreement", refused);
		}
		Assert.Contains("End User License Agreement", screens[3]);
		Assert.Contains("[panel] [Panel] Map", screens[4]);
		Assert.DoesNotContain("[Panel] Register", screens[4]);

		JsonElement db = Db(dir);
		// Skip without an email still gets an account and a signed request.
		Assert.False(string.IsNullOrEmpty(db.GetProperty("user").GetProperty("signed_request").GetString()));
		Assert.Equal(1, db.GetProperty("user").GetProperty("id").GetInt32());
		Assert.Equal(500, db.GetProperty("currencies").GetProperty("Beanz").GetProperty("balance").GetInt32());
		Assert.Equal(100, db.GetProperty("currencies").GetProperty("Zoom").GetProperty("balance").GetInt32());
		Assert.Equal("unlocked", db.GetProperty("user_game_world_stages").GetProperty("stage1").GetProperty("progress").GetString());
		Assert.Equal("hidden", db.GetProperty("user_game_world_stages").GetProperty("stage2").GetProperty("progress").GetString());
		Assert.Equal(12, db.GetProperty("game_world_pinatas").EnumerateObject().Count());
		// the first start's adherence point made every prop harvestable
		Assert.True(db.GetProperty("user_game_world_placeables").GetProperty("zw1_placeable1").GetProperty("harvestable_cl").GetBoolean());
		foreach (string flag in new[] { "game_world", "user_game_world", "user", "globals" })
			Assert.Equal(1, db.GetProperty("timestamps").GetProperty(flag).GetInt32());
	}

	[Fact]
	public void Job2_ReturningStartOpensTheGameWithoutAnAccountRequest() {
		string dir = StartRunner.NewDataDir();
		string first = StartRunner.Run(Splash + "type Email kid@example.com\nclick Sign Up\n" + GameOpens, dir);
		Assert.Contains("create_account.json", first);
		string signedRequest = Db(dir).GetProperty("user").GetProperty("signed_request").GetString();

		// There are no clicks this time: the saved signed request alone opens the map.
		string second = StartRunner.Run("wait 8\nshow\n", dir);
		NoException(second);
		Assert.DoesNotContain("create_account", second);
		Assert.DoesNotContain("timestamps.json", second);
		Assert.DoesNotContain("[Panel] Register", second);
		Assert.Contains("[panel] [Panel] Map", StartRunner.Screens(second).Last());
		// The signed request from the first start is kept unchanged.
		Assert.Equal(signedRequest, Db(dir).GetProperty("user").GetProperty("signed_request").GetString());
	}

	[Fact]
	public void Job17_AnalyticsQueueIsSentInOneBatchAndEmptied() {
		string dir = StartRunner.NewDataDir();
		StartRunner.Run(Splash + "click Skip\n" + GameOpens, dir);
		string queue = Path.Combine(dir, "AnalyticsQueue.dat");
		// an event left from an earlier start that could not reach the server
		File.WriteAllText(queue, "{\"baseData\":{\"api_version\":\"1.0\",\"action\":\"TRACKING\",\"object_name\":\"99\"},\"metadata\":{}}\n");

		// job 10's glucose entry: Save queues an analytics event and sends the queue
		string output = StartRunner.Run("wait 8\nclick [Button] Menu\nclick [Button] Tracker\ntype GlucoseInput 123\nclick ActionButton\nwait 2\n", dir);
		NoException(output);
		// One request carries both the leftover event and the new one.
		Assert.Single(Regex.Matches(output, "analytics.json -> "));
		// Once the answer is in, the queue file holds nothing.
		Assert.Equal(string.Empty, File.ReadAllText(queue).Trim());
	}
}

// Jobs 1, 2 and 17 in process, against the server stand-in: what the sign-in and the analytics queue
// do between one answer and the next.
[Collection("statics")]
public class ServerRuleTests : IDisposable {
	readonly string oldData = Environment.GetEnvironmentVariable("SMALLTHINGS_DATA");
	readonly string oldPrefix = AyIO.filePrefix, oldUrl = Request.urlPrefix;
	readonly JSObject oldDb = DataStorage.db;
	readonly string dir = StartRunner.NewDataDir();

	public ServerRuleTests() {
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", dir);
		AyIO.filePrefix = dir + "/";
		// Requests go to the local server that Start brings up, under the context's game path.
		Request.urlPrefix = GameServer.Server.Start() + "/" + Request.context + "/game";
	}

	public void Dispose() {
		while (ThreadPool.PendingWorkItemCount > 0) Thread.Sleep(10);   // queued saves
		Thread.Sleep(50);
		DataStorage.db = oldDb ?? new JSObject();
		Request.urlPrefix = oldUrl;
		AyIO.filePrefix = oldPrefix;
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", oldData);
	}

	static void Frames() {
		// Ten frames leave room for up to ten requests.
		for (int i = 0; i < 10; i++) Host.Frame();   // Processor sends one request a frame
	}

	[Fact]
	public void Job1_2_the_database_and_the_user_get_ready_once_and_a_returning_user_is_not_kept_waiting() {
		bool dbReady = false;
		int userReady = 0;
		DataStorage.DatabaseReady onDb = () => dbReady = DataStorage.ready();
		BelvaviaClient.UserReady onUser = () => userReady++;
		DataStorage.onDatabaseReady += onDb;
		BelvaviaClient.onUserReady += onUser;
		try {
			DataStorage.initialize("SmallThings.json");   // a first start: no database file yet
			Assert.True(dbReady);

			// a new user: each outdated flag is asked for; when the last answer is in, the user is ready, once
			PlayerPrefs.SetInt("LoggedIn", 0);
			// Both flags are newer than the empty local copy, so two requests go out. The user is
			// ready once, after the last answer.
			BelvaviaClient.UpdateTimestamps(JSObject.FromJSON("{\"timestamps\":{\"globals\":1,\"user\":1}}"), new JSObject());
			Frames();
			Assert.Equal(1, userReady);
			Assert.False(BelvaviaClient.updateInProgress);

			// a returning user (LoggedIn 1) is not sent the user's newer flag, and the start does not wait for it
			PlayerPrefs.SetInt("LoggedIn", 1);
			// The user flag is outdated here but not requested, so nothing stays in progress.
			BelvaviaClient.UpdateTimestamps(JSObject.FromJSON("{\"timestamps\":{\"user\":2}}"), JSObject.FromJSON("{\"user\":1}"));
			Frames();
			Assert.False(BelvaviaClient.updateInProgress);
		} finally {
			DataStorage.onDatabaseReady -= onDb;
			BelvaviaClient.onUserReady -= onUser;
		}
	}

	static JSObject Reading(string glucose) {
		return new JSObject().Set("object_type", "BLOOD_GLUCOSE").Set("object_name", glucose).Set("time", DateTime.UtcNow);
	}

	[Fact]
	public void Job17_an_event_queued_while_the_batch_is_out_stays_in_the_queue() {
		DataStorage.db = new JSObject();   // Processor hands an answer on only when there is a database
		Analytics.SendRequest("TRACKING", Reading("5.5"));
		// This event is queued after the batch left, so the answer to that batch must not clear
		// it.
		Analytics.QueueRequest("TRACKING", Reading("6.1"));   // before the server answered
		Frames();
		string queue = File.ReadAllText(Path.Combine(dir, "AnalyticsQueue.dat"));
		Assert.DoesNotContain("\"5.5\"", queue);
		Assert.Contains("\"6.1\"", queue);
	}
}
