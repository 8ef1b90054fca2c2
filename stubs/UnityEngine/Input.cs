// Stand-in for Unity 4's Input and Touch: what the host's typed commands (key, touches) set for one frame; no real screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>(), upKeys = new HashSet<KeyCode>();
		static int pendingTouches, touchesNow;
		static Touch[] touchArray = new Touch[0];

		internal static void PressKey(KeyCode key) { pendingKeys.Add(key); }
		internal static void SetTouches(int n) { pendingTouches = n; }
		internal static void BeginFrame()
		{
			keys.Clear();
			keys.UnionWith(pendingKeys);
			pendingKeys.Clear();
			touchesNow = pendingTouches;
			pendingTouches = 0;
			touchArray = new Touch[touchesNow];
			for (int i = 0; i < touchesNow; i++)
				touchArray[i] = new Touch { fingerId = i, position = new Vector2(Screen.width / 2f, Screen.height / 2f), phase = TouchPhase.Began, tapCount = 1, deltaTime = Time.deltaTime };
		}
		internal static void EndFrame()
		{
			upKeys.Clear();
			upKeys.UnionWith(keys);
			keys.Clear();
			touchesNow = 0;
			touchArray = new Touch[0];
		}

		public static int touchCount { get { return touchesNow; } }
		public static Touch[] touches { get { return (Touch[])touchArray.Clone(); } }
		public static Touch GetTouch(int index) { return touchArray[index]; }
		public static bool multiTouchEnabled = true;
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return upKeys.Contains(key) && !keys.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }
		public static bool GetKey(string name) { return GetKey(Parse(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(Parse(name)); }
		public static bool anyKey { get { return keys.Count > 0; } }
		public static bool anyKeyDown { get { return keys.Count > 0; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static float GetAxis(string axisName) { return 0f; }
		public static string inputString { get { return ""; } }
		static KeyCode Parse(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
}
