using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

// Runs the start (Start.dll, built beside the tests) as its own process, the way a user does:
// typed commands on standard input, a data folder of its own; returns everything it printed but the screens'
// "> " lines (what can be tapped there): the tests read the screen's text.
public static class StartRunner {
	public static string NewDataDir() {
		string dir = Path.Combine(Path.GetTempPath(), "smallthings-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	// The screens `show` printed, in order.
	public static string[] Screens(string output) {
		return output.Split("== screen ==").Skip(1).Select(s => s.Substring(0, s.IndexOf("== end =="))).ToArray();
	}

	// The game's database (SmallThings.json) as the game saved it.
	public static JSObject Db(string dataDir) {
		return JSObject.FromJSON(File.ReadAllLines(Path.Combine(dataDir, "SmallThings.json"))[0]);
	}

	public static string Run(string commands, string dataDir = null, string args = "") {
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Start.dll") + "\" " + args) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.Environment["SMALLTHINGS_DATA"] = dataDir ?? NewDataDir();
		// The child inherits our environment, so this variable is removed.
		info.Environment.Remove("SMALLTHINGS_SERVER");
		using (var process = Process.Start(info)) {
			// Both streams are read before any input is written, so a child filling its output or
			// error pipe can't block while we wait on it.
			var error = process.StandardError.ReadToEndAsync();
			var output = process.StandardOutput.ReadToEndAsync();
			// The trailing quit ends the run even when the commands don't; carriage returns are
			// dropped so typed lines end in bare newlines.
			process.StandardInput.Write(commands.Replace("\r", "") + "\nquit\n");
			process.StandardInput.Close();
			// 120000 ms is two minutes; Kill(true) also ends the child's own processes.
			if (!process.WaitForExit(120000)) { process.Kill(true); throw new TimeoutException(output.Result); }
			return Regex.Replace(output.Result, "\n  > [^\n]*", "") + error.Result;
		}
	}
}
