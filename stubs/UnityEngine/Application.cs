// Stand-in for Unity 4's Application, Time, Screen and SystemInfo.
using System;
using System.Diagnostics;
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
		public static string temporaryCachePath { get { return persistentDataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isLoadingLevel { get { return Engine.pendingLevel >= 0; } }
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static int targetFrameRate = -1;
		public static bool runInBackground;
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }

		public static int loadedLevel { get { return loadedLevelIndex; } }
		public static string loadedLevelName { get { return loadedLevelNameValue; } }
		public static int levelCount { get { return Engine.scenes.Count; } }
		public static void LoadLevel(int index) { Engine.pendingLevel = index; }
		public static void LoadLevel(string name)
		{
			int index = Engine.LevelIndex(name);
			if (index < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			else LoadLevel(index);
		}
		public static void Quit() { quitRequested = true; Host.Print("Application.Quit"); }
		public static void OpenURL(string url) { Host.Print("OPENURL: " + url); }
		public static void RegisterLogCallback(LogCallback handler) { logCallback = handler; }
		public static void RegisterLogCallbackThreaded(LogCallback handler) { logCallback = handler; }
	}

	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }

	// Fixed-step time: every frame is 0.05 s of game time (times timeScale), so runs are repeatable.
	public static class Time
	{
		public const float Step = 0.05f;
		static double now;
		internal static float levelLoadTime;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		public static float timeScale = 1f;
		public static float time { get { return (float)now; } }
		public static float deltaTime { get { return Step * timeScale; } }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float unscaledDeltaTime { get { return Step; } }
		public static float fixedDeltaTime { get { return Step; } set { } }
		public static float fixedTime { get { return (float)now; } }
		public static float timeSinceLevelLoad { get { return (float)now - levelLoadTime; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
		public static int frameCount { get; private set; }
		internal static void Advance() { frameCount++; now += Step * timeScale; }
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
		public static float dpi { get { return 160f; } }
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true;
		public static int sleepTimeout;
		public static bool fullScreen = true;
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return "SmallThings device"; } }
		public static string deviceModel { get { return "Stand-in Android"; } }
		public static string deviceUniqueIdentifier { get { return "00000000-stand-in-device"; } }
		public static string operatingSystem { get { return "Android OS (stand-in)"; } }
		public static int systemMemorySize { get { return 1024; } }
	}
}
