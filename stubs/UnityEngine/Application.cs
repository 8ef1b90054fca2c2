// Stand-in for Unity 4's Application, Time, Screen and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		internal static LogCallback logCallback;
		internal static int loadedLevelIndex = -1;
		internal static string loadedLevelNameValue = "";
		internal static bool quitRequested;

		// The setting SMALLTHINGS_DATA, else ~/.smallthings; created when missing.
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("SMALLTHINGS_DATA");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".smallthings");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static int loadedLevel { get { return loadedLevelIndex; } }
		public static string loadedLevelName { get { return loadedLevelNameValue; } }

		// The level loads at the end of the current frame.
		public static void LoadLevel(int index) { Engine.pendingLevel = index; }
		public static void LoadLevel(string name)
		{
			int index = Engine.LevelIndex(name);
			if (index < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			else LoadLevel(index);
		}
		// The host stops reading commands after the current one; nothing else ends.
		public static void Quit() { quitRequested = true; Host.Print("Application.Quit"); }
		public static void OpenURL(string url) { Host.Print("OPENURL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
	}

	// Fixed-step time: every frame is 0.05 s of game time, so runs are repeatable.
	public static class Time
	{
		internal const float Step = 0.05f;
		static double now;
		internal static float levelLoadTime;
		internal static int frameCount;
		public static float time { get { return (float)now; } }
		public static float deltaTime { get { return Step; } }
		public static float fixedDeltaTime { get { return Step; } }
		public static float timeSinceLevelLoad { get { return (float)now - levelLoadTime; } }
		internal static void Advance() { frameCount++; now += Step; }
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return "SmallThings device"; } }
	}
}
