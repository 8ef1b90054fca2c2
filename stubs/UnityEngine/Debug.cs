// Stand-in for Unity 4's Debug: log lines printed to stdout (LOG:/WARNING:/ERROR:/EXCEPTION:) and passed to the log callback.
using System;
using System.Text;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Write(LogType.Log, Str(message), Environment.StackTrace); }
		/// <summary>
		/// The context is dropped. In Unity it only marks which object the editor highlights, so
		/// the printed line is the same.
		/// </summary>
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Write(LogType.Warning, Str(message), Environment.StackTrace); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Write(LogType.Error, Str(message), Environment.StackTrace); }
		public static void LogError(object message, Object context) { LogError(message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, ScriptFrames(exception.StackTrace)); }

		static string Str(object message) { return message == null ? "Null" : message.ToString(); }

		// The script's frames, without the reflection frames of the stand-in's message calls.
		static string ScriptFrames(string trace)
		{
			if (trace == null) return "";
			StringBuilder sb = new StringBuilder();
			foreach (string line in trace.Split('\n'))
				if (line.IndexOf("System.Reflection.", StringComparison.Ordinal) < 0 && line.IndexOf("InvokeStub_", StringComparison.Ordinal) < 0)
					sb.Append(line.TrimEnd('\r')).Append('\n');
			return sb.ToString().TrimEnd();
		}

		static void Write(LogType type, string condition, string stackTrace)
		{
			string prefix = type == LogType.Log ? "LOG: " : type == LogType.Warning ? "WARNING: " : type == LogType.Exception ? "EXCEPTION: " : "ERROR: ";
			Host.Print(prefix + condition + (type == LogType.Exception && stackTrace.Length > 0 ? "\n" + stackTrace : ""));
			Application.LogCallback handler = Application.logCallback;
			if (handler == null) return;
			try { handler(condition, stackTrace, type); }
			catch (Exception e) { Host.Print("EXCEPTION: " + e.GetType().FullName + ": " + e.Message + " (in the log callback)"); }
		}
	}
}
