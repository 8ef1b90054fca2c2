// Stand-in for Unity 4's Input and Touch: what the host's typed commands (key, touches) set for one frame; there is no screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Touch
	{
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>(), keys = new HashSet<KeyCode>();
		static int pendingTouches;
		static Touch[] touchArray = new Touch[0];

		internal static void PressKey(KeyCode key) { pendingKeys.Add(key); }
		internal static void SetTouches(int n) { pendingTouches = n; }
		internal static void BeginFrame()
		{
			keys.UnionWith(pendingKeys);
			pendingKeys.Clear();
			touchArray = new Touch[pendingTouches];
			for (int i = 0; i < pendingTouches; i++)
				touchArray[i] = new Touch { position = new Vector2(Screen.width / 2f, Screen.height / 2f), phase = TouchPhase.Began };
			pendingTouches = 0;
		}
		internal static void EndFrame()
		{
			keys.Clear();
			touchArray = new Touch[0];
		}

		public static int touchCount { get { return touchArray.Length; } }
		public static Touch[] touches { get { return (Touch[])touchArray.Clone(); } }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
		/// <summary>
		/// This behaves the same as GetKeyDown: true only in the frame the key was pressed. In
		/// Unity, GetKey stays true for as long as the key is held.
		/// </summary>
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
	}
}
