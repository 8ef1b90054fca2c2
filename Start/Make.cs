using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

// Helpers the scene builders use to lay out objects the way a Unity scene file holds them: every root is
// kept inactive while it is built and wired, and activated at the end (Awake/OnEnable then run as at a
// scene load). Prefabs are active templates under the inactive root "[Prefabs]", so they never run.
static class Make {
	static readonly List<GameObject> roots = new List<GameObject>();
	public static Transform Prefabs;

	public static void Begin() {
		roots.Clear();
		Prefabs = Go("[Prefabs]", null).transform;
	}

	public static void End() {
		foreach (GameObject root in roots)
			if (root.transform != Prefabs) root.SetActive(true);
	}

	public static GameObject Go(string name, Transform parent, params Type[] types) {
		GameObject go = new GameObject(name);
		if (parent == null) {
			go.SetActive(false);
			roots.Add(go);
		} else {
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
		}
		foreach (Type t in types) Loaded(go.AddComponent(t));
		return go;
	}

	public static T Add<T>(string name, Transform parent, params Type[] more) where T : Component {
		GameObject go = Go(name, parent, more);
		return go.GetComponent<T>() ?? Loaded(go.AddComponent<T>());
	}

	// Unity loads a script's public string fields as "" when the scene leaves them empty.
	static T Loaded<T>(T component) where T : Component {
		foreach (FieldInfo f in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			if (f.FieldType == typeof(string) && f.GetValue(component) == null) f.SetValue(component, "");
		return component;
	}

	public static GameObject Hidden(GameObject go) {
		go.SetActive(false);
		roots.Remove(go);
		return go;
	}

	public static Transform Prefab(string name, params Type[] types) {
		return Go(name, Prefabs, types).transform;
	}

	public static UILabel Label(string name, Transform parent, string text = "") {
		UILabel label = Add<UILabel>(name, parent);
		label.text = text;
		return label;
	}

	public static UISprite Pic(string name, Transform parent) {
		return Add<UISprite>(name, parent);
	}

	public static T Button<T>(string name, Transform parent, string text = null) where T : UIButton {
		T button = Add<T>(name, parent, typeof(BoxCollider));
		if (text != null) Label("Label", button.transform, text);
		return button;
	}

	public static UILabel LabelOf(Component c) {
		return c.transform.Find("Label").GetComponent<UILabel>();
	}

	public static UIButton Button(string name, Transform parent, string text = null) {
		return Button<UIButton>(name, parent, text ?? name);
	}

	public static UIInput TextInput(string name, Transform parent) {
		UIInput input = Add<UIInput>(name, parent, typeof(BoxCollider));
		input.label = Label("Label", input.transform);
		return input;
	}

	public static UICheckbox Checkbox(string name, Transform parent, string text) {
		UICheckbox box = Add<UICheckbox>(name, parent, typeof(BoxCollider));
		Label("Label", box.transform, text);
		return box;
	}

	public static UIStateToggleBtn Toggle(string name, Transform parent, params string[] states) {
		UIStateToggleBtn toggle = Add<UIStateToggleBtn>(name, parent);
		if (states.Length > 0) toggle.states = states;
		return toggle;
	}

	public static Animation Anim(string name, Transform parent, params string[] clips) {
		Animation anim = Add<Animation>(name, parent);
		anim.clip = new AnimationClip();
		foreach (string clip in clips) anim.AddClip(new AnimationClip(), clip);
		return anim;
	}

	public static AudioClip Clip(string name) {
		return new AudioClip { name = name };
	}

	public static ParticleSystem Particles(string name, Transform parent) {
		return Add<ParticleSystem>(name, parent);
	}

	// A panel with its title label.
	public static T Panel<T>(string name, Transform parent, string title, params Type[] more) where T : UIPanel {
		T panel = Add<T>(name, parent, more);
		if (title != null) Label("Title", panel.transform, title);
		return panel;
	}

	public static UITransitionPanel Panel(string name, Transform parent, string title, params Type[] more) {
		return Panel<UITransitionPanel>(name, parent, title, more);
	}

	// A panel no script defines: its title and a close button that dismisses it (through its manager if it has one).
	public static UITransitionPanel Plain(string name, Transform parent, string title, string close) {
		UITransitionPanel panel = Panel(name, parent, title);
		UIEventListener.Get(Button(close, panel.transform, "Close").gameObject).onClick += delegate(GameObject go) {
			if (panel.panelManager != null) panel.panelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);
			else panel.Dismiss();
		};
		return panel;
	}

	public static UIPanelManager Manager(string name, Transform parent = null) {
		return Add<UIPanelManager>(name, parent);
	}

	public static Camera Cam(string name, string tag = "Untagged") {
		Camera cam = Add<Camera>(name, null);
		cam.gameObject.tag = tag;
		return cam;
	}
}
