/*
 * Exercises the program's public calls the way outside code uses them: the command-line console,
 * collectable models over the shared data store, the sample purchase store, the exception catcher
 * and a set of utilities. All five classes join the "statics" collection, so xUnit runs them one
 * after another rather than in parallel. That matters because they touch static state: the
 * console's log callback and registries, DataStorage.db and the model cache, the application log
 * callback, MenuManager.Ins and saved preferences. Each class that changes such state puts it back
 * in Dispose or a finally block. Delays and end-of-frame work are checked by stepping Host.Frame
 * or Host.Wait explicitly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

// Jobs 20-24: the first commit's calls offered to other code, used the way a caller uses them.

// Job 20: CommandLineInterface, initialised by CliTester.
[Collection("statics")]
public class CallsCliTests : IDisposable {
	/// <summary>
	/// Every line passed to the console's log callback, in order; tests read the newest with Last()
	/// or search the whole list.
	/// </summary>
	readonly List<string> logged = new List<string>();
	/// <summary>
	/// Captured when the field is initialised, before the constructor swaps in logged.Add, so
	/// Dispose can restore whatever callback was there before.
	/// </summary>
	readonly Action<string> savedLog = CommandLineInterface.logCallback;

	/// <summary>
	/// xUnit builds a new instance for each test, so every test starts with a freshly initialised
	/// console and an empty log list.
	/// </summary>
	public CallsCliTests() {
		CommandLineInterface.logCallback = logged.Add;
		var tester = new GameObject("CliTester");
		tester.AddComponent<CliTester>();
		Host.Frame();                                   // CliTester.Start → CommandLineInterface.Initialize()
		// Destroy only queues the object for the end of the frame, so the second frame is what
		// removes the tester before the test body runs.
		UnityEngine.Object.Destroy(tester);
		Host.Frame();
	}

	/// <summary>
	/// Empties the private command and conversion dictionaries and sets the initialised flag back
	/// to false. The next test's constructor then starts from an uninitialised console, without the
	/// say or half commands that an earlier test added.
	/// </summary>
	public void Dispose() {
		CommandLineInterface.logCallback = savedLog;                   // back to the first state: not initialised
		foreach (string name in new[] { "_commands", "_conversions" }) ((IDictionary) Field(name).GetValue(null)).Clear();
		Field("_initialized").SetValue(null, false);
	}

	/// <summary>
	/// Looks up a private static field by name through reflection. GetField gives null for a name
	/// that does not exist, and the GetValue or SetValue call that follows would then throw.
	/// </summary>
	static FieldInfo Field(string name) {
		return typeof(CommandLineInterface).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
	}

	[Fact]
	public void Job20_echo_logs_and_help_lists_the_commands() {
		// string is supported without any conversion being added, which echo relies on for its one
		// argument.
		Assert.True(CommandLineInterface.IsTypeSupported<string>());
		Assert.Equal(CommandLineInterface.Result.SUCCESS, CommandLineInterface.ProcessCommand("echo hello"));
		Assert.Equal("hello", logged.Last());
		Assert.Equal(CommandLineInterface.Result.SUCCESS, CommandLineInterface.ProcessCommand("help"));
		// Assert.Contains compares whole entries, so these are the exact lines that help logs for
		// echo and for itself.
		Assert.Contains("echo.  System.String  ", logged);
		Assert.Contains("help.  ", logged);
	}

	[Fact]
	public void Several_words_become_one_string_and_names_ignore_case() {
		// Outer spaces are dropped and the name matches whatever its case. Because echo takes a
		// single string, the three remaining words are joined by single spaces into that one
		// argument.
		Assert.Equal(CommandLineInterface.Result.SUCCESS, CommandLineInterface.ProcessCommand("  ECHO hello big world "));
		Assert.Equal("hello big world", logged.Last());
	}

	[Fact]
	public void A_quoted_group_is_one_argument_converted_by_type() {
		string got = null;
		CommandLineInterface.AddCommand<int, string>("say", (n, s) => got = n * 2 + ":" + s, "say twice");
		// "21" is converted to int, and 21 * 2 = 42. The quoted "big world" stays one argument
		// with its quotes removed, which gives "42:big world".
		Assert.Equal(CommandLineInterface.Result.SUCCESS, CommandLineInterface.ProcessCommand("say 21 \"big world\""));
		Assert.Equal("42:big world", got);
		CommandLineInterface.ProcessCommand("help");
		Assert.Contains("say.  say twice", logged);
	}

	[Fact]
	public void Wrong_argument_count_unknown_name_and_missing_converter_give_their_Result() {
		Assert.Equal(CommandLineInterface.Result.ERROR__ARGUMENT_COUNT_MISMATCH, CommandLineInterface.ProcessCommand("echo"));
		// help takes no arguments, so one extra word is a count mismatch, just as a missing word
		// is for echo.
		Assert.Equal(CommandLineInterface.Result.ERROR__ARGUMENT_COUNT_MISMATCH, CommandLineInterface.ProcessCommand("help me"));
		Assert.Equal(CommandLineInterface.Result.ERROR__NO_FUNCTION_OF_THAT_NAME, CommandLineInterface.ProcessCommand("jump 3"));
		// With no space, the whole token echo"hello" is taken as the command name, and no command
		// has that name.
		Assert.Equal(CommandLineInterface.Result.ERROR__NO_FUNCTION_OF_THAT_NAME, CommandLineInterface.ProcessCommand("echo\"hello\""));   // a quote, no space
		bool ran = false;
		// AddCommand accepts a double parameter even though double has no converter. The failure
		// only shows when the command is called, and then the delegate never runs.
		CommandLineInterface.AddCommand<double>("half", d => ran = true);
		Assert.False(CommandLineInterface.IsTypeSupported<double>());
		Assert.Equal(CommandLineInterface.Result.ERROR__TYPE_CONVERSION_MISSING, CommandLineInterface.ProcessCommand("half 3"));
		Assert.False(ran);
	}
}

// Job 21: the caller's own models over DataStorage.db (as the comments in CollectableModel.cs show: their constructors not public).
[Collection("statics")]
public class CallsModelTests : IDisposable {
	/// <summary>
	/// Public nested models with private constructors that take the raw record. Each passes itself
	/// as the base class's type argument, so Find, All and the cross-model calls hand back Pinata
	/// or UserPinata.
	/// </summary>
	public class Pinata : CollectableModel<Pinata>, IDerived {
		Pinata(JSObject collectable) : base(collectable) { }
		public string Name { get { return Get<string>("name"); } }
	}
	public class UserPinata : UserCollectableModel<UserPinata>, IDerived {
		UserPinata(JSObject userCollectable) : base(userCollectable) { }
		public string Progress { get { return Get<string>("progress"); } }
	}

	/// <summary>
	/// Saved before the constructor replaces the global store, and restored in Dispose.
	/// </summary>
	readonly JSObject savedDb = DataStorage.db;

	public CallsModelTests() {
		// Three game records, and three user records keyed by the same ids, listed in a different
		// order. p2 is the only one whose progress is not purchased.
		DataStorage.db = JSObject.FromJSON("{\"game_world_pinatas\":{"
			+ "\"p1\":{\"id\":\"p1\",\"name\":\"Star\"},\"p2\":{\"id\":\"p2\",\"name\":\"Moon\"},\"p3\":{\"id\":\"p3\",\"name\":\"Sun\"}},"
			+ "\"user_game_world_pinatas\":{\"p1\":{\"id\":\"p1\",\"type\":\"Pinata\",\"progress\":\"purchased\"},"
			+ "\"p3\":{\"id\":\"p3\",\"type\":\"Pinata\",\"progress\":\"purchased\"},\"p2\":{\"id\":\"p2\",\"type\":\"Pinata\",\"progress\":\"hidden\"}}}");
		// All keeps its result until ExpireCache, so a list cached by an earlier test is cleared
		// first.
		Pinata.ExpireCache();
	}

	public void Dispose() {
		DataStorage.db = savedDb;
		Pinata.ExpireCache();
	}

	[Fact]
	public void Job21_find_list_filter_and_cross_to_the_user_model() {
		Assert.Equal("Moon", Pinata.Find("p2").Name);
		Assert.Equal(new[] { "Star", "Moon", "Sun" }, Pinata.All().Select(p => p.Name));
		Assert.Equal(new[] { "Star", "Sun" }, Pinata.All("purchased").Select(p => p.Name));
		// Starting from a game model, UserCollectable reaches the user record with the same id.
		Assert.Equal("hidden", Pinata.Find("p2").UserCollectable<UserPinata>().Progress);
		UserPinata mine = UserPinata.Find("p3");
		Assert.Equal("purchased", mine.Progress);
		// The user record written above has no collectable_id key, yet Get gives p3.
		Assert.Equal("p3", mine.Get<string>("collectable_id"));
		Assert.Equal("Sun", mine.Collectable<Pinata>().Name);
	}

	[Fact]
	public void All_is_kept_until_ExpireCache_while_progress_is_read_fresh() {
		Assert.Equal(3, Pinata.All().Count);
		// Indexing builds the missing p4 node, so this adds a fourth game record that holds only
		// an id.
		DataStorage.db["game_world_pinatas"]["p4"].Set("id", "p4");
		DataStorage.db["user_game_world_pinatas"]["p2"].Set("progress", "purchased");
		Assert.Equal(3, Pinata.All().Count);
		// Still 3, because the cached list without p4 is reused. The 3 now comes from p1, p2 and
		// p3: p2's new progress is read from its user record at call time.
		Assert.Equal(3, Pinata.All("purchased").Count);
		Pinata.ExpireCache();
		// After ExpireCache the list is rebuilt from the table and includes p4.
		Assert.Equal(4, Pinata.All().Count);
	}
}

// Job 22: SampleInAppPurchaseStore, answered by the project's AndroidPaymentMethod (UNITY_ANDROID).
[Collection("statics")]
public class CallsStoreTests {
	[Fact]
	public void Job22_a_known_item_is_answered_a_second_later_by_the_android_method() {
		var answers = new List<PaymentResponse>();
		var store = new SampleInAppPurchaseStore();
		// true means the purchase was accepted. The answer arrives later through the callback:
		// there is none at 0.9 s and exactly one by 1.1 s.
		Assert.True(store.BuyItem(SampleInAppPurchaseStore.StoreItemType.BICYCLE, answers.Add));
		Host.Wait(0.9f);
		Assert.Empty(answers);
		Host.Wait(0.2f);
		PaymentResponse answer = Assert.Single(answers);
		Assert.Equal(PaymentResponse.Type.SUCCESSFUL, answer.type);
		Assert.Equal("android.bike", answer.storeIdentifier);
		Assert.NotNull(answer.verification);
		// GetCost is looked up by item type; CAR costs 2.99.
		Assert.Equal(2.99f, store.GetCost(SampleInAppPurchaseStore.StoreItemType.CAR));
	}

	[Fact]
	public void Unknown_item_no_callback_and_a_second_while_pending_give_false() {
		var answers = new List<PaymentResponse>();
		var store = new SampleInAppPurchaseStore();
		// Casting 9 to the enum gives a type with no store entry, so BuyItem refuses it and
		// GetCost gives 0.
		Assert.False(store.BuyItem((SampleInAppPurchaseStore.StoreItemType) 9, answers.Add));
		Assert.Equal(0f, store.GetCost((SampleInAppPurchaseStore.StoreItemType) 9));
		// A purchase without a callback is refused.
		Assert.False(store.BuyItem(SampleInAppPurchaseStore.StoreItemType.CAR, null));
		Assert.True(store.BuyItem(SampleInAppPurchaseStore.StoreItemType.MOTORCYCLE, answers.Add));
		// While the MOTORCYCLE purchase is pending, a second purchase is refused, even for another
		// item. Once its answer has arrived, the CAR purchase is accepted.
		Assert.False(store.BuyItem(SampleInAppPurchaseStore.StoreItemType.CAR, answers.Add));
		Host.Wait(1.1f);
		Assert.Equal("android.motorbike", Assert.Single(answers).storeIdentifier);
		Assert.True(store.BuyItem(SampleInAppPurchaseStore.StoreItemType.CAR, answers.Add));
		Host.Wait(1.1f);
		Assert.Equal("android.car", answers.Last().storeIdentifier);
	}
}

// Job 23: AyExceptionCatcher reports errors as LogInfo; an exception quits once; LogInfo files.
[Collection("statics")]
public class CallsExceptionTests : IDisposable {
	/// <summary>
	/// Clears the application log callback after each test, so a catcher made in one test does not
	/// receive the next test's messages.
	/// </summary>
	public void Dispose() { Application.RegisterLogCallback(null); }

	[Fact]
	public void Job23_an_error_is_reported_as_a_LogInfo() {
		var reports = new List<LogInfo>();
		// Constructing the catcher is enough for it to receive log calls. Reports go to the
		// delegate passed in and are tagged with the given instance id.
		var catcher = new AyExceptionCatcher(reports.Add, "run-7");
		Debug.LogError("boom");
		// Filtered by message, so any other report in the list does not break the test.
		LogInfo report = reports.Single(r => r.message == "boom");
		Assert.Equal("Error", report.type);
		Assert.Equal("run-7", report.instanceId);
		// The report text is "During instance " + id + " [" + type + "]: '" + message + "' @"
		// followed by the call stack.
		Assert.Equal("During instance run-7 [Error]: 'boom' @" + report.callstack, report.ToLogMessage());
		Assert.False(catcher.alreadyQuit);
	}

	[Fact]
	public void Logs_and_warnings_are_not_reported_and_an_exception_quits_once() {
		var reports = new List<LogInfo>();
		var catcher = new AyExceptionCatcher(reports.Add, "run-8");
		Debug.Log("fine");
		Debug.LogWarning("careful");
		Assert.DoesNotContain(reports, r => r.message == "fine" || r.message == "careful");
		int quitsBefore = QuitCount();
		// Both exceptions are reported with type "Exception", but alreadyQuit is set by the first
		// one. After two frames the output holds exactly one more Application.Quit line than
		// before.
		Debug.LogException(new InvalidOperationException("bad"));
		Debug.LogException(new InvalidOperationException("worse"));
		Assert.True(catcher.alreadyQuit);
		Assert.Equal(new[] { "Exception", "Exception" }, reports.Where(r => r.message.Contains("bad") || r.message.Contains("worse")).Select(r => r.type));
		Host.Frame();
		Host.Frame();
		Assert.Equal(quitsBefore + 1, QuitCount());
	}

	[Fact]
	public void An_exception_with_quitOnException_off_does_not_quit() {
		// A null report delegate is accepted. With quitOnException off, an exception neither sets
		// alreadyQuit nor adds a quit line.
		var catcher = new AyExceptionCatcher(null, "run-9") { quitOnException = false };
		int quitsBefore = QuitCount();
		Debug.LogException(new InvalidOperationException("bad"));
		Host.Frame();
		Assert.False(catcher.alreadyQuit);
		Assert.Equal(quitsBefore, QuitCount());
	}

	[Fact]
	public void LogInfo_saves_to_and_loads_from_a_file() {
		// A new name on every run keeps leftover files from clashing; the finally deletes the file
		// whether or not the asserts pass.
		string file = "calls-crash-" + Guid.NewGuid().ToString("N") + ".json";
		try {
			// The message contains quotes and the call stack a newline, so the round trip checks
			// that both are escaped on save and restored on load.
			LogInfo.Build("run-7", "Exception", "bad \"thing\"", "at A.B()\nat C.D()").SaveToFile(file);
			var loaded = new LogInfo();
			loaded.PopulateFromFile(file);
			Assert.Equal(new[] { "run-7", "Exception", "bad \"thing\"", "at A.B()\nat C.D()" },
				new[] { loaded.instanceId, loaded.type, loaded.message, loaded.callstack });
		} finally {
			File.Delete(AyIO.FullPath(file));
		}
	}

	/// <summary>
	/// Counts output lines equal to "Application.Quit", taking a snapshot with ToArray before
	/// querying it.
	/// </summary>
	static int QuitCount() { return Host.Output.ToArray().Count(line => line == "Application.Quit"); }
}

// Job 24: utilities.
[Collection("statics")]
public class CallsUtilTests {
	[Fact]
	public void Job24_signed_request_is_the_HMAC_SHA256_of_its_encoded_payload() {
		// The result has two parts separated by a dot. The first is the URL-safe Base64 of the
		// HMAC-SHA256 of the second part, keyed with the secret. The second is the URL-safe Base64
		// of the JSON payload.
		string signed = AyUtil.GenerateSignedRequest("42", "{\"name\":\"Ann\"}", "belvavia", "s3cret");
		string[] parts = signed.Split('.');
		byte[] mac = new HMACSHA256(Encoding.UTF8.GetBytes("s3cret")).ComputeHash(Encoding.UTF8.GetBytes(parts[1]));
		// URL-safe here means '+' becomes '-' and '/' becomes '_'. Trailing '=' padding is not
		// trimmed, because the expected value keeps it.
		Assert.Equal(Convert.ToBase64String(mac).Replace('+', '-').Replace('/', '_'), parts[0]);
		// The mapping is reversed before decoding. FromBase64String needs the padding, which the
		// signed text keeps.
		JSObject payload = JSObject.FromJSON(Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/'))));
		// The payload holds the user id, the parsed user JSON under "user", the algorithm name and
		// the vendor.
		Assert.Equal("42", payload.Get<string>("user_id"));
		Assert.Equal("Ann", payload["user"].Get<string>("name"));
		Assert.Equal("HMAC-SHA256", payload.Get<string>("algorithm"));
		Assert.Equal("belvavia", payload.Get<string>("vendor"));
	}

	[Fact]
	public void Seconds_to_minutes_pads_the_seconds() {
		// Minutes are not padded and seconds always take two digits: 65 is 1 minute and 5 seconds,
		// giving "1:05", and 720 gives "12:00".
		Assert.Equal("0:07", AyUtil.FormatString_SecondsToMinutes(7));
		Assert.Equal("1:05", AyUtil.FormatString_SecondsToMinutes(65));
		Assert.Equal("12:00", AyUtil.FormatString_SecondsToMinutes(720));
	}

	[Fact]
	public void CallNext_runs_on_the_next_frame_and_CallLater_after_its_delay() {
		var calls = new List<string>();
		// Two delayed calls and one next-frame call are scheduled; none of them runs before a
		// frame is stepped.
		AyUtil.CallLater(0.5f, () => calls.Add("later"));
		AyUtil.CallLater(0.2f, s => calls.Add(s), "later with arg");
		AyUtil.CallNext(() => calls.Add("next"));
		Assert.Empty(calls);
		Host.Frame();
		Assert.Equal(new[] { "next" }, calls);
		// By 0.3 s the 0.2 s call has run with its argument; the 0.5 s call runs only after the
		// second wait.
		Host.Wait(0.3f);
		Assert.Equal(new[] { "next", "later with arg" }, calls);
		Host.Wait(0.3f);
		Assert.Equal(new[] { "next", "later with arg", "later" }, calls);
	}

	[Fact]
	public void FormatMessage_breaks_lines_before_the_limit() {
		// With a limit of 15, no output line reaches 15 characters. "The quick brown" would be
		// exactly 15, so "brown" starts the next line, while "jumps over the" at 14 stays whole.
		Assert.Equal("The quick\nbrown fox\njumps over the\nlazy dog", BelvaviaUtil.FormatMessage("The quick brown fox\njumps over the lazy dog", 15));
		Assert.Equal("Hello there", BelvaviaUtil.FormatMessage("Hello there"));
		// A short text with the default limit comes back unchanged, and null gives an empty
		// string.
		Assert.Equal(string.Empty, BelvaviaUtil.FormatMessage(null));
	}

	[Fact]
	public void EmailOrKikPrompt_offers_KIK_IT_and_E_MAIL_which_opens_a_mail() {
		GameObject box = new GameObject("[Panel] Message");             // MenuManager.MessageBoxPrefab: an inactive template
		// Kept inactive as a template; the box the prompt shows is found later under the
		// MenuManager's object.
		box.SetActive(false);
		MessageBox template = box.AddComponent<MessageBox>();
		// Wires the fields a MessageBox reads: the message label, the close button, and two
		// buttons, each with its own label.
		template.MessageText = Child<LabelStroke>(box, "Text");
		template.CloseButton = Button(box, "[Button] Close Message");
		template.Button1 = Button(box, "[Button] Message Left");
		template.Button2 = Button(box, "[Button] Message Right");
		template.Button1Text = Child<LabelStroke>(template.Button1.gameObject, "Text");
		template.Button2Text = Child<LabelStroke>(template.Button2.gameObject, "Text");
		// MenuManager.Ins is static, so it is saved here and put back in finally for later tests.
		MenuManager savedIns = MenuManager.Ins;
		MenuManager menus = new GameObject("MenuManager").AddComponent<MenuManager>();
		menus.enabled = false;                                          // its Start (camera, harvest) is not part of this
		menus.MessageBoxPrefab = box.transform;
		try {
			BelvaviaUtil.EmailOrKikPrompt("Share your readings with your parents?", subject: "My readings", body: "5.5 today");
			Host.Frame();
			MessageBox shown = menus.GetComponentInChildren<MessageBox>();
			// The title is broken after "with", two lines before any limit is reached, and the
			// buttons read KIK IT and E-MAIL.
			Assert.Equal(new[] { "Share your readings with\nyour parents?", "KIK IT", "E-MAIL" },
				new[] { shown.MessageText.text, shown.Button1Text.text, shown.Button2Text.text });
			Host.Execute("click [Button] Message Right");
			// Choosing E-MAIL opens a mailto link with no recipient, and spaces in the subject and
			// body become %20.
			Assert.Contains("OPENURL: mailto:?subject=My%20readings&body=5.5%20today", Host.Output.ToArray());
			// After a choice the shown box sits at (1000, 1000, 1000).
			Assert.Equal(new Vector3(1000, 1000, 1000), shown.transform.position);
			BelvaviaUtil.EmailOrKikPrompt("Share your readings?", subject: "Lunch & dinner", body: "5.5 before lunch & 6.1 after");
			Host.Frame();
			Host.Execute("click [Button] Message Right");
			// '&' is also encoded, as %26, so it cannot split the mailto query: "Lunch & dinner"
			// becomes Lunch%20%26%20dinner.
			Assert.Contains("OPENURL: mailto:?subject=Lunch%20%26%20dinner&body=5.5%20before%20lunch%20%26%206.1%20after", Host.Output.ToArray());
		} finally {
			MenuManager.Ins = savedIns;
			// Destroy only queues both objects; the following frame removes them.
			UnityEngine.Object.Destroy(menus.gameObject);
			UnityEngine.Object.Destroy(box);
			Host.Frame();
		}
	}

	/// <summary>
	/// Creates a named child under parent and adds T to it. The name is what Find and the click
	/// commands match.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component {
		var go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	/// <summary>
	/// A button is a named child with a MeshRenderer and a BoxCollider. It is returned through
	/// Find, which matches a direct child by name.
	/// </summary>
	static Transform Button(GameObject parent, string name) {
		Child<MeshRenderer>(parent, name).gameObject.AddComponent<BoxCollider>();
		return parent.transform.Find(name);
	}

	[Fact]
	public void ParseInvokeURL_gives_scheme_segments_query_and_fragment() {
		// The bare "flag" has no '=' and is left out of the query dictionary. The trailing slash
		// adds no empty segment, and the fragment loses its '#'.
		Dictionary<string, object> info = BelvaviaClient.ParseInvokeURL("monstermanor://adherence/award/pinata/?id=p1&n=2&flag#top");
		Assert.Equal("monstermanor", info["scheme"]);
		Assert.Equal(new[] { "adherence", "award", "pinata" }, (List<string>) info["segments"]);
		Assert.Equal(new Dictionary<string, string> { { "id", "p1" }, { "n", "2" } }, (Dictionary<string, string>) info["query"]);
		Assert.Equal("top", info["fragment"]);
		// With no query or fragment, the query is an empty dictionary and the fragment is ""
		// rather than null.
		info = BelvaviaClient.ParseInvokeURL("monstermanor://adherence");
		Assert.Equal(new[] { "adherence" }, (List<string>) info["segments"]);
		Assert.Empty((Dictionary<string, string>) info["query"]);
		Assert.Equal("", info["fragment"]);
		// Without "://" the text is not a valid absolute URI, and the UriFormatException from
		// parsing reaches the caller.
		Assert.Throws<UriFormatException>(() => BelvaviaClient.ParseInvokeURL("monstermanor//adherence"));
	}

	[Fact]
	public void AyPrefs_keeps_typed_values_and_refuses_a_key_reused_with_another_type() {
		// The stored ayprefs_keys value is saved first, null if absent. The finally restores it,
		// or deletes it if it was absent.
		string savedKeys = PlayerPrefs.GetString("ayprefs_keys", null);
		string[] keys = { "calls_count", "calls_name", "calls_ratio", "calls_sound", "calls_scale" };
		try {
			// Keys are not case-sensitive: the value is set as Calls_Count and read back as
			// CALLS_COUNT, and the finally deletes calls_count.
			Assert.True(AyPrefs.SetInt("Calls_Count", 3));
			Assert.True(AyPrefs.SetString("calls_name", "Ann"));
			Assert.True(AyPrefs.SetFloat("calls_ratio", 0.5f));
			Assert.True(AyPrefs.SetBool("calls_sound", true));
			// A double given to SetObject is kept as a float. GetFloat reads 1.5, and after
			// RefreshKeys the key is listed with type FLOAT.
			Assert.True(AyPrefs.SetObject("calls_scale", 1.5));
			Assert.Equal(3, AyPrefs.GetInt("CALLS_COUNT"));
			Assert.Equal("Ann", AyPrefs.GetString("calls_name"));
			Assert.Equal(0.5f, AyPrefs.GetFloat("calls_ratio"));
			Assert.True(AyPrefs.GetBool("calls_sound"));
			Assert.Equal(1.5f, AyPrefs.GetFloat("calls_scale"));
			Assert.Null(AyPrefs.GetString("calls_missing"));

			// A key keeps the type it was first set with, so storing a string under the int key is
			// refused and 3 remains.
			Assert.False(AyPrefs.SetString("calls_count", "three"));
			Assert.Equal(3, AyPrefs.GetInt("calls_count"));
			AyPrefs.RefreshKeys();
			Assert.Equal(AyPrefs.DataType.FLOAT, AyPrefs.KeyList.Single(k => k.key == "calls_scale").type);
		} finally {
			foreach (string key in keys) PlayerPrefs.DeleteKey(key);
			if (savedKeys == null) PlayerPrefs.DeleteKey("ayprefs_keys"); else PlayerPrefs.SetString("ayprefs_keys", savedKeys);
			AyPrefs.RefreshKeys();
		}
	}
}
