// Stand-in for the Unity player itself (the stand-in's own addition, not a Unity type): scenes, the frame loop and the typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public static class Host
	{
		public static Func<bool> TapBlocked;
		public static List<string> Output = new List<string>();
		static readonly object gate = new object();

		public static void RegisterScene(int index, string name, Action build)
		{
			Engine.scenes[index] = new KeyValuePair<string, Action>(name, build);
		}

		// A bundle's asset: a prefab out of the scene (never active, never found, kept across loads); Instantiate makes live copies.
		// Its Animation gets a blank clip, and plays any clip name asked for.
		internal static GameObject MakePrefab(GameObject go, string[] componentTypes)
		{
			go.isAsset = true;
			foreach (string name in componentTypes)
			{
				Type t = Engine.FindType(name);
				if (t == null || !typeof(Component).IsAssignableFrom(t)) { Debug.LogWarning("AssetBundle: no component type " + name); continue; }
				Component c = go.AddComponent(t);
				if (c is Animation) { ((Animation)c).placeholder = true; ((Animation)c).clip = new AnimationClip { name = "Default" }; }
			}
			return go;
		}

		public static int Run(string[] args, TextReader commands)
		{
			Application.quitRequested = false;
			AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
			{
				Exception ex = e.ExceptionObject as Exception;
				Print("EXCEPTION: " + (ex == null ? e.ExceptionObject.ToString() : ex.GetType().FullName + ": " + ex.Message + "\n" + ex.StackTrace));
			};
			for (int i = 0; i < args.Length; i++)
				if (args[i] == "--invoke-url" && i + 1 < args.Length) PlayerPrefs.SetString("InvokeURL", args[++i]);
			Engine.LoadLevelNow(0);
			Wait(0.5f);
			string line;
			while (!Application.quitRequested && (line = commands.ReadLine()) != null) Execute(line);
			Quit();
			return 0;
		}

		static void Quit()
		{
			Engine.SendToAll("OnApplicationQuit", null);
			// Background work (DataStorage saves on the thread pool) finishes before the process ends.
			DateTime until = DateTime.UtcNow.AddSeconds(10);
			while (DateTime.UtcNow < until)
			{
				int worker, io, maxWorker, maxIo;
				ThreadPool.GetAvailableThreads(out worker, out io);
				ThreadPool.GetMaxThreads(out maxWorker, out maxIo);
				if (ThreadPool.PendingWorkItemCount == 0 && worker == maxWorker) break;
				Thread.Sleep(20);
			}
			Thread.Sleep(200);
			Console.Out.Flush();
		}

		public static void Frame() { Engine.Frame(); }

		public static void Wait(float seconds)
		{
			int frames = (int)Math.Ceiling(seconds / Time.Step - 0.001);
			for (int i = 0; i < frames; i++) Engine.Frame();
		}

		public static void Execute(string commandLine)
		{
			string line = commandLine.Trim();
			if (line.Length == 0 || line.StartsWith("#")) return;
			int sp = line.IndexOf(' ');
			string cmd = sp < 0 ? line : line.Substring(0, sp);
			string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
			float wait = 0.5f;
			switch (cmd)
			{
				case "click": Click(rest); break;
				case "type": TypeText(rest); break;
				case "key":
					KeyCode key;
					if (Enum.TryParse(rest, true, out key)) Input.PressKey(key); else Print("key: " + rest + " unknown");
					break;
				case "touches":
					int n;
					if (int.TryParse(rest, out n)) Input.SetTouches(n); else Print("touches: " + rest + " is not a number");
					break;
				case "wait":
					if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out wait)) { Print("wait: " + rest + " is not a number"); wait = 0.5f; }
					break;
				case "pause":
					if (rest == "on" || rest == "off") Engine.SendToAll("OnApplicationPause", rest == "on"); else Print("pause: on|off");
					break;
				case "show": Show(rest); break;
				case "quit": Application.quitRequested = true; return;
				default: Print("unknown command: " + line); return;
			}
			Wait(wait);
		}

		static GameObject FindTarget(string name, bool needCollider)
		{
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || !Engine.MatchesPath(go, name)) continue;
				if (!needCollider) return go;
				if (OffScreen(go)) continue;
				Collider c = go.GetComponent<Collider>();
				if (c != null && c.enabled) return go;
			}
			return null;
		}

		static void Click(string name)
		{
			GameObject go = FindTarget(name, true);
			if (go == null) { Print("click: " + name + " not found"); return; }
			if (TapBlocked != null && TapBlocked()) { Print("click: " + name + " blocked"); return; }
			go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}

		static void TypeText(string rest)
		{
			int sp = rest.IndexOf(' ');
			string name = sp < 0 ? rest : rest.Substring(0, sp);
			string text = sp < 0 ? "" : rest.Substring(sp + 1);
			GameObject go = FindTarget(name, true) ?? FindTarget(name, false);
			if (go == null) { Print("type: " + name + " not found"); return; }
			go.SendMessage("OnSelect", true, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnInput", text, SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnInput", "\n", SendMessageOptions.DontRequireReceiver);
			go.SendMessage("OnSelect", false, SendMessageOptions.DontRequireReceiver);
		}

		// The screen: every active panel (a component whose type is or derives from one named UIPanel) and the text of the labels under it.
		static void Show(string name)
		{
			StringBuilder sb = new StringBuilder("== screen ==");
			foreach (GameObject go in Engine.objects.ToArray())
			{
				if (go.destroyed || !go.activeInHierarchy || !IsPanel(go) || OffScreen(go) || (name.Length > 0 && go.name != name)) continue;
				sb.Append("\n[panel] ").Append(go.name);
				Labels(go.transform, true, sb);
			}
			sb.Append("\n== end ==");
			Print(sb.ToString());
		}
		// Scripts hide things by moving them far away (e.g. to (10000,10000,10000)); Unity would not draw them.
		static bool OffScreen(GameObject go)
		{
			Vector3 p = go.transform.position;
			return Math.Abs(p.x) >= 1000f && Math.Abs(p.y) >= 1000f;
		}
		static bool IsPanel(GameObject go)
		{
			foreach (Component c in go.components) if (Engine.IsTypeNamed(c.GetType(), "UIPanel")) return true;
			return false;
		}
		static void Labels(Transform t, bool top, StringBuilder sb)
		{
			GameObject go = t.gameObject;
			if (!go.activeInHierarchy || (!top && (IsPanel(go) || OffScreen(go)))) return;
			foreach (Component c in go.components)
			{
				string text = null;
				if (c is TextMesh) text = ((TextMesh)c).text;
				else if (c is Behaviour && ((Behaviour)c).enabled && Engine.IsTypeNamed(c.GetType(), "UILabel"))
				{
					PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Public | BindingFlags.Instance);
					FieldInfo f = p == null ? c.GetType().GetField("text", BindingFlags.Public | BindingFlags.Instance) : null;
					text = (p != null ? p.GetValue(c) : f != null ? f.GetValue(c) : null) as string;
				}
				if (string.IsNullOrEmpty(text) || text.Trim().Length == 0) continue;
				foreach (string l in text.Replace("\r", "").Split('\n')) sb.Append("\n  ").Append(l);
			}
			foreach (Transform child in t.children.ToArray()) Labels(child, false, sb);
		}

		internal static void Print(string line)
		{
			lock (gate)
			{
				Console.Out.WriteLine(line);
				Console.Out.Flush();
				if (Output != null) Output.Add(line);
			}
		}
	}
}
