/*
 * Checks the glucose entry and the Logs screen in two ways. The job tests drive them through
 * StartRunner.Run, which takes a newline-separated script of wait, click, type and show steps plus
 * a data directory, and returns the printed output; the asserts then read that output and the
 * files left in the directory. LogRuleTests calls the static rules directly: the tag and hour
 * mapping, glucose colours, email checks and the string table. LogStaticsTests points
 * AyIO.filePrefix at a fresh directory and re-runs LogHistory.Init around each test, so every test
 * starts with an empty history and the old prefix is loaded again afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// Jobs 10 (glucose entry) and 11 (logs), each driven as a user through the start, and the rules under them.
public class LogJobTests {
	/// <summary>
	/// Skips the email, confirms, then waits so that later steps find the game scene loaded.
	/// </summary>
	const string SignUp = "wait 3\nclick Skip\nwait 1\nclick Confirm\nwait 5\n";
	const string OpenLogs = "click [Button] Menu\nclick [Button] Logs\nwait 2\n";

	// a cell of today's row: OrderedGrid's order prefix (1 + the tag's column), the day and the tag
	static string Cell(string tag) {
		// IndexOf plus one, padded to five digits, builds the bracketed prefix: a tag at index 0
		// gives "[00001]", and a tag missing from TAGS gives -1 + 1, so "[00000]".
		return "click [" + (Log.TAGS.IndexOf(tag) + 1).ToString("00000") + "] " + DateTime.Now.ToString("yyyy-MM-dd") + " " + tag + "\nwait 1\n";
	}

	[Fact]
	public void Job10_EntryChecksSavesAndKeepsAReading() {
		string dir = StartRunner.NewDataDir();
		// The first ActionButton press has no glucose and must raise the dialog. The 25 backspaces
		// clear the time field before "8:30 AM" is typed. The final part types 7 and leaves with
		// EntryRightButton, which should ask whether to discard it.
		string output = StartRunner.Run(SignUp +
			"click [Button] Menu\nclick [Button] Tracker\nwait 1\nshow [Panel] Entry\n" +
			"click ActionButton\nwait 1\nshow [Dialog] Generic\nclick [Button] Okay\n" +      // empty glucose
			"type GlucoseInput 5.6x.78\nclick MealTime\nclick Pre-Lunch\n" +                // the validator keeps "5.67"
			"type NoteInput after soccer\ntype TimeInput " + new string('\b', 25) + "8:30 AM\nshow [Panel] Entry\nclick ActionButton\nwait 2\n" +
			"click [Button] Menu\nclick [Button] Tracker\nwait 1\ntype GlucoseInput 7\nclick EntryRightButton\nwait 1\nshow [Dialog] Generic\n", dir);

		Assert.Contains("New Entry", output);
		Assert.Contains("Please enter your blood glucose reading as a number.", output);
		// The \s+ gaps let the check pass whatever whitespace the screen dump puts between fields.
		Assert.Matches("5\\.67\\s+Glucose\\s+mmol/L\\s+Pre-Lunch\\s+.*\\s+after soccer", output);
		Assert.Contains("\"object_type\":\"BLOOD_GLUCOSE\",\"object_name\":\"5.67\"", output);   // the analytics event
		Assert.Contains("Discard Entry?", output);
		JSObject pinatas = StartRunner.Db(dir)["user_game_world_pinatas"];
		// Summing quantity over every pinata id makes the check hold whichever pinata the award
		// went to.
		Assert.Equal(2, pinatas.GetKeys().Cast<string>().Sum(id => pinatas[id].Get<int>("quantity")));   // the adherence award: one pinata more
		string history = File.ReadAllText(Path.Combine(dir, "LogHistory.json"));
		Assert.Contains("\"glucose\":\"5.67\",\"tag\":\"Pre-Lunch\",\"note\":\"after soccer\",\"date\":\"" + DateTime.Now.ToString("yyyy-MM-dd") + "T08:30:00", history);   // a typed time keeps the day

		// the next start shows it in its cell on the Logs screen
		output = StartRunner.Run("wait 3\n" + OpenLogs + "show [Panel] Logs\n", dir);
		// The day label in "ddd d" form is followed by two empty "+" cells, so the reading sits in
		// the third column, which is Pre-Lunch's.
		Assert.Matches(DateTime.Now.ToString("ddd d") + "\\s+\\+\\s+\\+\\s+5\\.67\\s", output);
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void Job11_LogsViewEditDeleteAndMonths() {
		string dir = StartRunner.NewDataDir();
		// The first Logs visit shows two dialogs, which hold the help texts checked below. Both
		// must be dismissed before a cell can be clicked.
		string output = StartRunner.Run(SignUp + OpenLogs +
			"show [Dialog] Generic\nclick [Button] Okay\nwait 1\nshow [Dialog] Generic\nclick [Button] Okay\nwait 1\n" +
			Cell("Other") + "show [Panel] Entry\ntype GlucoseInput 12\nclick ActionButton\nwait 2\n" +   // empty cell: a new entry for it
			Cell("Other") + "show [Panel] Entry\n" +                                                     // filled cell: view it
			"click ActionButton\nclick MealTime\nclick Post-Dinner\nclick ActionButton\nwait 2\nshow [Panel] Logs\n" +
			Cell("Post-Dinner") + "click EntryRightButton\nwait 1\nshow [Dialog] Generic\nclick [Button] Okay\nwait 2\n" +
			"click NextMonth\nclick PrevMonth\nwait 2\nshow [Panel] Logs\n", dir);

		Assert.Contains("Scroll up or down to view them", output);
		Assert.Contains("tap a [+] to log an old reading", output);
		// InvariantCulture keeps the month abbreviation in English. A new entry opened from an
		// empty Other cell shows today at 10:00 PM.
		Assert.Matches("New Entry\\s+Glucose\\s+mmol/L\\s+Other\\s+" + DateTime.Now.ToString("MMM d, yyyy", System.Globalization.CultureInfo.InvariantCulture) + " 10:00 PM", output);
		Assert.Matches("View Entry\\s+12\\s+Glucose\\s+mmol/L\\s+Other", output);
		// Five empty cells, then 12, then one more empty cell: Post-Dinner is the sixth of the
		// seven columns.
		Assert.Matches(DateTime.Now.ToString("ddd d") + "(\\s+\\+){5}\\s+12\\s+\\+\\s", output);   // moved to Post-Dinner
		Assert.Contains("Delete Entry?", output);
		// After the delete, no "glucose" key is left anywhere in the file, so the history holds no
		// entries.
		Assert.DoesNotContain("glucose", File.ReadAllText(Path.Combine(dir, "LogHistory.json")));
		Assert.Contains("click: NextMonth not found", output);   // disabled beyond this month
		// PrevMonth then shows last month's name in the current culture's "MMMM yyyy" form.
		Assert.Contains(DateTime.Now.AddMonths(-1).ToString("MMMM yyyy"), output);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}

public class LogRuleTests {
	[Fact]
	public void EachTagsSampleHourMapsBackToItAndEveryHourHasATag() {
		// Each tag's sample hour must map back to the same tag. Otherwise a new entry opened from
		// a cell would land under a different tag.
		foreach (string tag in Log.TAGS) Assert.Equal(tag, Log.GetSampleTagForHour(Log.GetSampleHourForTag(tag)));
		Assert.Equal("Other", Log.GetSampleTagForHour(3));
		Assert.Equal("Pre-Breakfast", Log.GetSampleTagForHour(4));
		Assert.Equal("Post-Breakfast", Log.GetSampleTagForHour(8));
		Assert.Equal("Other", Log.GetSampleTagForHour(21));
		Assert.Equal(7, Log.TAGS.Count);
		// An empty tag gets hour 0 rather than an exception.
		Assert.Equal(0, Log.GetSampleHourForTag(string.Empty));
	}

	[Fact]
	public void GlucoseColoursAreLowInRangeAndHigh() {
		// These values bracket the range edges: 3.9 is low, 4 and 10 are in range, and 10.1 is
		// high. Text that is not a number gets the low colour.
		Color low = Log.GetColorForGlucoseVal("3.9", true), inRange = Log.GetColorForGlucoseVal("4", true);
		Color high = Log.GetColorForGlucoseVal("10.1", true);
		Assert.NotEqual(low, inRange);
		Assert.NotEqual(high, inRange);
		Assert.Equal(inRange, Log.GetColorForGlucoseVal("10", true));
		Assert.Equal(low, Log.GetColorForGlucoseVal("abc", true));
		Assert.NotEqual(inRange, Log.GetColorForGlucoseVal("4", false));   // the table's lighter colours
	}

	[Fact]
	public void EmailsForSignUp() {
		Assert.True(RegexUtilities.IsValidEmail("kid.parent@example.org"));
		Assert.False(RegexUtilities.IsValidEmail("kid@example"));
		Assert.False(RegexUtilities.IsValidEmail("kid..parent@example.org"));
		Assert.False(RegexUtilities.IsValidEmail(""));
	}

	[Fact]
	public void StringsFileHoldsEveryKeyTheScriptsAskFor() {
		// This walks up from the test binary, one parent at a time, until it reaches the folder
		// that holds SmallThings.sln.
		string src = AppContext.BaseDirectory;
		while (!File.Exists(Path.Combine(src, "SmallThings.sln"))) src = Path.GetDirectoryName(src);
		// The regex takes the first string-literal argument of each LDB.Text call that is followed
		// by a comma or a closing parenthesis. The Concat adds keys that no such literal call
		// names.
		var keys = Directory.GetFiles(Path.Combine(src, "src"), "*.cs")
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), "LDB\\.Text\\(\\s*\"([^\"]+)\"\\s*[,)]").Select(m => m.Groups[1].Value))
			.Concat(new[] { "ForceUpdate", "NotifyUpdate", "Breakfast", "Lunch", "Dinner", "Pre", "Post" });
		// With null as the fallback, a missing key comes back as null.
		foreach (string key in keys.Distinct()) Assert.True(LDB.Text(key, null) != null, "missing key " + key);
		Assert.Equal("Missing", LDB.Text("no such key", "Missing"));
		// "9" fills {0}, and the 45 makes the text break into lines, so the Replace joins the
		// lines again before the text is compared.
		string update = LDB.Text("NotifyUpdate", new string[0], new[] { "9" }, "", 45);   // {0} replaced, lines broken
		Assert.Equal("Version 9 of Small Things is out. Update now to get the newest things!", update.Replace("\n", " "));
		Assert.Contains("\n", update);
		Assert.Equal("Saved!", LDB.Text("EntrySaved", "", false, 3));
	}
}

/// <summary>
/// Tests in the "statics" collection never run in parallel with each other, because they share
/// AyIO.filePrefix, LogHistory and other static state.
/// </summary>
[Collection("statics")]
public class LogStaticsTests : IDisposable {
	/// <summary>
	/// Field initialisers run before the constructor, so the old prefix is saved before it is
	/// replaced.
	/// </summary>
	readonly string oldPrefix = AyIO.filePrefix;
	readonly string dir = StartRunner.NewDataDir();

	public LogStaticsTests() {
		AyIO.filePrefix = dir + "/";
		LogHistory.Init();
	}

	public void Dispose() {
		AyIO.filePrefix = oldPrefix;
		// Init runs again so that later tests load the history from the restored prefix.
		LogHistory.Init();
		Directory.Delete(dir, true);
	}

	static Log NewLog(string glucose, string tag, DateTime date) {
		return new Log { Glucose = glucose, Tag = tag, Note = "n", Date = date, TimeOfEntry = DateTime.UtcNow };
	}

	[Fact]
	public void HistoryAddsUpdatesDeletesAndIsThereAtTheNextStart() {
		var events = new List<string>();
		// The handlers are kept in variables so that the finally block can remove these exact
		// delegates.
		LogHistory.OnLogChangedDel added = l => events.Add("added " + l.Glucose), updated = l => events.Add("updated " + l.Glucose),
			deleted = l => events.Add("deleted " + l.Glucose);
		LogHistory.OnLogAdded += added; LogHistory.OnLogUpdated += updated; LogHistory.OnLogDeleted += deleted;
		try {
			DateTime day = new DateTime(2026, 3, 14, 12, 30, 0);
			Log a = NewLog("5.5", "Pre-Lunch", day), b = NewLog("9", "Other", day.AddHours(10));
			LogHistory.AddLog(a);
			LogHistory.AddLog(b);
			a.Glucose = "6";
			LogHistory.UpdateLog(a);
			LogHistory.DeleteLog(b);
			Assert.Equal(new[] { "added 5.5", "added 9", "updated 6", "deleted 9" }, events);

			LogHistory.Init();   // read back from the file, as at the next start
			Log kept = Assert.Single(LogHistory.GetLogsForDate(day));
			// The tuple compares glucose, tag, note and date in one assert against what was saved.
			Assert.Equal(("6", "Pre-Lunch", "n", day), (kept.Glucose, kept.Tag, kept.Note, kept.Date));
			LogHistory.AddLog(NewLog("7", "Other", day));
			Assert.Equal(4, events.Count);   // Init drops the listeners of a scene loaded before
		} finally {
			LogHistory.OnLogAdded -= added; LogHistory.OnLogUpdated -= updated; LogHistory.OnLogDeleted -= deleted;
		}
	}

	[Fact]
	public void ALogLandsOnTheDayOfItsLocalDateAndSortsByTime() {
		DateTime late = new DateTime(2026, 3, 14, 23, 59, 0);
		// l2 falls at midnight on the next day, and l3 at 22:59 on the same day as l1.
		Log l1 = NewLog("4", "Other", late), l2 = NewLog("5", "Other", late.AddMinutes(1)), l3 = NewLog("6", "Other", late.AddMinutes(-60));
		LogHistory.AddLog(l1); LogHistory.AddLog(l2); LogHistory.AddLog(l3);
		List<Log> day = LogHistory.GetLogsForDate(late.Date);
		// The day's list comes back in the order the logs were added. Sorting with CompareLogs
		// then puts the earlier time first.
		Assert.Equal(new[] { l1, l3 }, day);
		Assert.Equal(new[] { l2 }, LogHistory.GetLogsForDate(late.AddDays(1)));
		day.Sort(LogHistory.CompareLogs);
		Assert.Equal(new[] { l3, l1 }, day);
	}

	[Fact]
	public void EntryRefusesEmptyOrNonNumericGlucoseAndAMissingMealTag() {
		// The current MenuManager.Ins is restored in finally because this test adds a MenuManager
		// of its own.
		MenuManager oldMenus = MenuManager.Ins;
		var go = new GameObject("entry fields");
		try {
			go.AddComponent<MenuManager>();
			GlucoseField glucose = go.AddComponent<GlucoseField>();
			glucose.Input = go.AddComponent<UIInput>();
			glucose.Input.label = go.AddComponent<UILabel>();
			MealTagField meal = go.AddComponent<MealTagField>();
			meal.Selection = go.AddComponent<UILabel>();
			// Empty text, letters and a lone point are all refused, but a trailing point as in
			// "5." passes.
			foreach (string text in new[] { "", "abc", "." }) {
				glucose.Input.text = text;
				Assert.False(glucose.IsValid());
			}
			glucose.Input.text = "5.";
			Assert.True(glucose.IsValid());
			Assert.False(meal.IsValid());
			// Setting the selection to a known tag is enough to make the meal field valid.
			meal.selection = "Other";
			Assert.True(meal.IsValid());
		} finally {
			UnityEngine.Object.DestroyImmediate(go);
			MenuManager.Ins = oldMenus;
		}
	}

	[Fact]
	public void GlucoseValidatorKeepsDigitsAndOnePointUpToFourCharacters() {
		var go = new GameObject("glucose");
		try {
			GlucoseField field = go.AddComponent<GlucoseField>();
			field.Input = go.AddComponent<UIInput>();
			field.Input.label = go.AddComponent<UILabel>();
			// Validator is a non-public instance method, so it is reached by reflection. It
			// returns the character it accepts, or '\0' to refuse one.
			MethodInfo validator = typeof(GlucoseField).GetMethod("Validator", BindingFlags.NonPublic | BindingFlags.Instance);
			Func<string, char, char> v = (text, ch) => (char)validator.Invoke(field, new object[] { text, ch });
			// These calls cover the rules: no leading point, at most one point, digits only, and
			// no more than four characters, so "12.5" is full.
			Assert.Equal('5', v("", '5'));
			Assert.Equal('\0', v("", '.'));
			Assert.Equal('.', v("12", '.'));
			Assert.Equal('\0', v("1.2", '.'));
			Assert.Equal('\0', v("12", 'a'));
			Assert.Equal('\0', v("12.5", '1'));
			// The label's colour is the one for "12.", the text made by the last character
			// accepted above.
			Assert.Equal(Log.GetColorForGlucoseVal("12.", true), field.Input.label.color);
		} finally {
			UnityEngine.Object.DestroyImmediate(go);
		}
	}
}
