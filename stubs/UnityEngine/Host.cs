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
				case "swipe": Swipe(rest); break;
				case "show": Show(rest); break;
				case "quit": Application.quitRequested = true; return;
				default: Print("unknown command: " + line); return;
			}
			Wait(wait);
		}

		// NAME#k is the k-th object of that name, in the order `show` lists them (Reachable) where a tap is needed.
		static GameObject FindTarget(string name, bool needCollider)
		{
			int k, hash = name.LastIndexOf('#');
			if (hash > 0 && int.TryParse(name.Substring(hash + 1), out k)) name = name.Substring(0, hash); else k = 1;
			foreach (GameObject go in needCollider ? Reachable() : Engine.objects)
				if (!go.destroyed && go.activeInHierarchy && Engine.MatchesPath(go, name) && --k == 0) return go;
			return null;
		}

		static bool Tappable(GameObject go)
		{
			Collider c = go.GetComponent<Collider>();
			return !go.destroyed && go.activeInHierarchy && !OffScreen(go) && c != null && c.enabled;
		}

		// What a tap reaches, in the order `show` lists it: under each shown panel in tree order, then what is under none.
		static List<GameObject> Reachable()
		{
			List<GameObject> list = new List<GameObject>();
			foreach (GameObject panel in Panels()) Under(panel.transform, true, list);
			HashSet<GameObject> listed = new HashSet<GameObject>(list);
			foreach (GameObject go in Engine.objects.ToArray()) if (Tappable(go) && !listed.Contains(go)) list.Add(go);
			return list;
		}
		static void Under(Transform t, bool top, List<GameObject> list)
		{
			if (!top && IsPanel(t.gameObject)) return;
			if (Tappable(t.gameObject)) list.Add(t.gameObject);
			foreach (Transform child in t.children.ToArray()) Under(child, false, list);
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

		// A finger swiping a scroll list by N items (1 if not given): left brings the later items, right the earlier ones.
		static void Swipe(string rest)
		{
			List<string> words = new List<string>(rest.Split(' '));
			int n, items = 1;
			if (words.Count > 2 && int.TryParse(words[words.Count - 1], out n)) { items = n; words.RemoveAt(words.Count - 1); }
			string way = words[words.Count - 1];
			string name = string.Join(" ", words.GetRange(0, words.Count - 1));
			GameObject go = way == "left" || way == "right" ? FindTarget(name, false) : null;
			if (go == null || IsA(go, "UIScrollList") == null) { Print("swipe: " + rest + " is not NAME left|right [ITEMS] of a scroll list"); return; }
			if (TapBlocked != null && TapBlocked()) { Print("swipe: " + name + " blocked"); return; }
			go.SendMessage("OnSwipe", way == "left" ? items : -items);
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

		// The screen: every active panel (a component whose type is or derives from one named UIPanel) and, in tree order
		// under it, the text of its labels and a "> " line for what can be tapped, typed into or swiped, by the name the
		// commands take (NAME#k for the k-th of a name) and with a checkbox's or toggle's state.
		static void Show(string name)
		{
			StringBuilder sb = new StringBuilder("== screen ==");
			List<GameObject> reachable = Reachable();
			Dictionary<GameObject, string> names = new Dictionary<GameObject, string>();
			Dictionary<string, int> seen = new Dictionary<string, int>();
			foreach (GameObject go in reachable)
			{
				int k;
				seen[go.name] = k = seen.TryGetValue(go.name, out k) ? k + 1 : 1;
				names[go] = k > 1 ? go.name + "#" + k : go.name;
			}
			foreach (GameObject go in Panels())
			{
				if (name.Length > 0 && go.name != name) continue;
				sb.Append("\n[panel] ").Append(go.name);
				Labels(go.transform, true, sb, names);
			}
			if (name.Length == 0 && names.Count > 0)   // Labels took out what it listed: the rest is under no panel
			{
				sb.Append("\n[no panel]");
				foreach (GameObject go in reachable) if (names.ContainsKey(go)) sb.Append("\n  > click ").Append(names[go]);
			}
			sb.Append("\n== end ==");
			Print(sb.ToString());
		}
		static List<GameObject> Panels()
		{
			return Engine.objects.FindAll(go => !go.destroyed && go.activeInHierarchy && IsPanel(go) && !OffScreen(go));
		}
		static Component IsA(GameObject go, string typeName)
		{
			foreach (Component c in go.components) if (Engine.IsTypeNamed(c.GetType(), typeName)) return c;
			return null;
		}
		static object Value(Component c, string member)
		{
			PropertyInfo p = c.GetType().GetProperty(member, BindingFlags.Public | BindingFlags.Instance);
			FieldInfo f = p == null ? c.GetType().GetField(member, BindingFlags.Public | BindingFlags.Instance) : null;
			return p != null ? p.GetValue(c) : f != null ? f.GetValue(c) : null;
		}
		// Scripts hide things by moving them far away (e.g. to (10000,10000,10000)); Unity would not draw them.
		static bool OffScreen(GameObject go)
		{
			Vector3 p = go.transform.position;
			return Math.Abs(p.x) >= 1000f && Math.Abs(p.y) >= 1000f;
		}
		static bool IsPanel(GameObject go)
		{
			return IsA(go, "UIPanel") != null;
		}
		static void Labels(Transform t, bool top, StringBuilder sb, Dictionary<GameObject, string> names)
		{
			GameObject go = t.gameObject;
			if (!go.activeInHierarchy || (!top && (IsPanel(go) || OffScreen(go)))) return;
			Component list = IsA(go, "UIScrollList"), box = IsA(go, "UICheckbox"), toggle = IsA(go, "UIStateToggleBtn");
			string target;
			if (names.TryGetValue(go, out target) && names.Remove(go)) sb.Append("\n  > ").Append(IsA(go, "UIInput") != null ? "type " : "click ").Append(target);
			else if (list != null) sb.Append("\n  > swipe ").Append(go.name).Append(" (item ").Append((int)Value(list, "nearestItemIndex") + 1).Append(" of ").Append(Value(list, "Count")).Append(')');
			if (box != null && target != null) sb.Append((bool)Value(box, "isChecked") ? " (checked)" : " (unchecked)");
			if (toggle != null && target != null) sb.Append(" (").Append(Value(toggle, "StateName")).Append(')');
			foreach (Component c in go.components)
			{
				string text = null;
				if (c is TextMesh) text = ((TextMesh)c).text;
				else if (c is Behaviour && ((Behaviour)c).enabled && Engine.IsTypeNamed(c.GetType(), "UILabel")) text = Value(c, "text") as string;
				if (string.IsNullOrEmpty(text) || text.Trim().Length == 0) continue;
				foreach (string l in text.Replace("\r", "").Split('\n')) sb.Append("\n  ").Append(l);
			}
			foreach (Transform child in t.children.ToArray()) Labels(child, false, sb, names);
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
