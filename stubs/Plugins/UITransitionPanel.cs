// Stand-in for EZ GUI's UIPanel with transitions (here UITransitionPanel, a UIPanel so the start's
// `show` lists it). BringIn activates the panel (so Awake/OnEnable run) and calls the enter-start
// delegates; after a short transition (TransitionTime of game time, plus a Transition's delay) come the
// one-shot start-complete delegates, then the enter-completed ones. Dismiss calls the exit-start
// delegates; after the transition the exit-transition ones, then the panel is deactivated (OnDisable
// runs; with deactivateAllOnDismiss false it stays active, moved off screen). The Immediate forms do it
// all at once. The one-shot temp transition delegates run at the end of the next transition.
// A Transition moves the panel between two local positions. Nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITransitionPanel : UIPanel {
	public delegate void TransitionCompleteDelegate(UITransitionPanel panel);
	public delegate void TransitionStartDelegate();

	public class Transition {
		public UIPanelManager.SHOW_MODE mode;
		public Vector3 from;
		public Vector3 to;
		public float delay;

		public Transition(UIPanelManager.SHOW_MODE mode, Vector3 from, Vector3 to, float delay) {
			this.mode = mode;
			this.from = from;
			this.to = to;
			this.delay = delay;
		}
	}

	// How long a transition takes (game time); the start runs 0.5 s of frames after each command.
	public const float TransitionTime = 0.1f;

	// EZ GUI's switch: false leaves a dismissed panel active, moved off screen (by OffScreen) until brought in again.
	public bool deactivateAllOnDismiss = true;
	static readonly Vector3 OffScreen = new Vector3(10000f, 10000f, 0f);

	TransitionStartDelegate enterStart;
	TransitionCompleteDelegate enterCompleted;
	TransitionCompleteDelegate exitTransition;
	TransitionCompleteDelegate tempTransition;
	TransitionCompleteDelegate tempStartComplete;
	TransitionStartDelegate exitStart;

	bool running;
	bool bringingIn;
	int serial;
	float elapsed;
	Transition trans;
	bool parked;
	Vector3 homePos;

	public UIPanelManager panelManager {
		get {
			for (Transform t = transform.parent; t != null; t = t.parent) {
				UIPanelManager pm = t.GetComponent<UIPanelManager>();
				if (pm != null) return pm;
			}
			return null;
		}
	}

	internal bool IsRunning { get { return running; } }

	public void AddEnterStartDelegate(TransitionStartDelegate del) { enterStart += del; }
	public void AddEnterCompletedDelegate(TransitionCompleteDelegate del) { enterCompleted += del; }
	public void RemoveEnterCompleteDelegate(TransitionCompleteDelegate del) { enterCompleted -= del; }
	public void AddExitStartDelegate(TransitionStartDelegate del) { exitStart += del; }
	public void AddExitTransitionDelegate(TransitionCompleteDelegate del) { exitTransition += del; }
	public void AddTempTransitionDelegate(TransitionCompleteDelegate del) { tempTransition += del; }
	public void AddTempStartCompleteDelegate(TransitionCompleteDelegate del) { tempStartComplete += del; }

	// Called on the panel itself (not through its manager).
	public void BringIn() {
		StartTransition(true, null, false);
	}

	public void Dismiss() {
		UIPanelManager pm = panelManager;
		if (pm != null) pm.Forget(this);
		StartTransition(false, null, false);
	}

	public void DismissImmediate() {
		UIPanelManager pm = panelManager;
		if (pm != null) pm.Forget(this);
		StartTransition(false, null, true);
	}

	// A new transition replaces a running one (whose end delegates then do not run).
	// Dismissing a panel that is already inactive (or off screen) or already on its way out does nothing.
	internal void StartTransition(bool bringIn, Transition t, bool immediate) {
		if (!bringIn && (!gameObject.activeSelf || parked || (running && !bringingIn))) return;
		int my = ++serial;
		running = true;
		bringingIn = bringIn;
		elapsed = 0f;
		trans = t;
		if (bringIn) {
			gameObject.SetActive(true);
			if (parked) transform.localPosition = homePos;
			parked = false;
		}
		if (t != null) transform.localPosition = t.from;
		if (bringIn) {
			if (enterStart != null) enterStart();
		} else {
			if (exitStart != null) exitStart();
		}
		if (serial != my) return;   // a start delegate began another transition of this panel
		if (immediate) Complete();
		else UITransitionTicker.Add(this);
	}

	internal void Tick(float dt) {
		elapsed += dt;
		float delay = trans != null ? trans.delay : 0f;
		if (trans != null && elapsed > delay) transform.localPosition = Vector3.Lerp(trans.from, trans.to, (elapsed - delay) / TransitionTime);
		if (elapsed >= delay + TransitionTime - 0.0001f) Complete();
	}

	void Complete() {
		int my = serial;
		running = false;
		if (trans != null) transform.localPosition = trans.to;
		TransitionCompleteDelegate temp = tempTransition;
		tempTransition = null;
		if (bringingIn) {
			TransitionCompleteDelegate startComplete = tempStartComplete;
			tempStartComplete = null;
			if (startComplete != null) startComplete(this);   // before the panel's own (MinigameManager.gameBroughtIn sets what PinataMenu.init reads)
			if (enterCompleted != null) enterCompleted(this);
			if (temp != null) temp(this);
		} else {
			try {
				if (exitTransition != null) exitTransition(this);
				if (temp != null) temp(this);
			} finally {
				if (serial == my) {   // unless a delegate brought it back in
					if (deactivateAllOnDismiss) {
						gameObject.SetActive(false);
					} else {
						homePos = transform.localPosition;
						transform.localPosition = homePos + OffScreen;
						parked = true;
					}
				}
			}
		}
	}
}

// Runs the panels' transitions frame by frame (one hidden object kept across level loads), so a
// transition ends even if the panel's parent is inactive.
class UITransitionTicker : MonoBehaviour {
	static UITransitionTicker ins;
	static readonly List<UITransitionPanel> panels = new List<UITransitionPanel>();

	internal static void Add(UITransitionPanel panel) {
		if (!panels.Contains(panel)) panels.Add(panel);
		if (ins == null) {
			GameObject go = new GameObject("[UITransitionTicker]");
			DontDestroyOnLoad(go);
			ins = go.AddComponent<UITransitionTicker>();
		}
	}

	void Update() {
		float dt = Time.deltaTime;
		foreach (UITransitionPanel p in panels.ToArray()) {
			if (p == null || !p.IsRunning) continue;
			try {
				p.Tick(dt);
			} catch (Exception e) {
				Debug.LogException(e);
			}
		}
		panels.RemoveAll(p => p == null || !p.IsRunning);
	}
}
