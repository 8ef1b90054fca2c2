// Stand-in for EZ GUI UIPanelManager: its panels are the UITransitionPanels among its children (found
// by name; not looking inside a panel or another manager). It keeps the current panel and a history:
// BringIn (by name, with a MENU_DIRECTION or a UITransitionPanel.Transition) dismisses the current
// panel and brings the named one in; Auto goes Backwards when the panel is in the history (the history
// is cut back to it), else Forwards (it is added). Dismiss takes the current panel out and brings back
// the one before it in the history, if any. At Start it deactivates every panel but the initial one when
// deactivateAllButInitialAtStart is set, then brings in initialPanel (as EZ GUI does).
using System.Collections.Generic;
using UnityEngine;

public class UIPanelManager : MonoBehaviour {
	public enum SHOW_MODE {
		BringInForward,
		BringInBack,
		DismissForward,
		DismissBack,
	}

	public enum MENU_DIRECTION {
		Forwards,
		Backwards,
		Auto,
	}

	public UITransitionPanel initialPanel;
	public bool deactivateAllButInitialAtStart = false;

	UITransitionPanel curPanel;
	List<UITransitionPanel> history = new List<UITransitionPanel>();

	public UITransitionPanel CurrentPanel {
		get { return curPanel; }
	}

	void Start() {
		if (deactivateAllButInitialAtStart) {
			foreach (UITransitionPanel p in Panels())
				if (p != initialPanel && p != curPanel) p.gameObject.SetActive(false);
		}
		if (initialPanel != null && curPanel == null) BringIn(initialPanel, MENU_DIRECTION.Forwards, null, false);
	}

	public UITransitionPanel GetPanel(string panelName) {
		foreach (UITransitionPanel p in Panels())
			if (p.name == panelName) return p;
		return null;
	}

	public void BringIn(string panelName) {
		BringIn(panelName, MENU_DIRECTION.Auto);
	}

	public void BringIn(string panelName, MENU_DIRECTION dir) {
		UITransitionPanel p = Named(panelName);
		if (p != null) BringIn(p, dir, null, false);
	}

	public void BringIn(string panelName, UITransitionPanel.Transition transition) {
		UITransitionPanel p = Named(panelName);
		if (p != null) BringIn(p, MENU_DIRECTION.Auto, transition, false);
	}

	public void BringInImmediate(string panelName) {
		UITransitionPanel p = Named(panelName);
		if (p != null) BringIn(p, MENU_DIRECTION.Auto, null, true);
	}

	public void Dismiss(MENU_DIRECTION dir) {
		DismissCurrent(null, false);
	}

	public void Dismiss(UITransitionPanel.Transition transition) {
		DismissCurrent(transition, false);
	}

	public void DismissImmediate() {
		DismissCurrent(null, true);
	}

	// The history keeps only the current panel.
	public void ClearHistory() {
		history.Clear();
		if (curPanel != null) history.Add(curPanel);
	}

	// A panel of this manager dismissed on its own (not through the manager) is no longer current.
	internal void Forget(UITransitionPanel panel) {
		if (curPanel != panel) return;
		curPanel = null;
		history.Remove(panel);
	}

	void BringIn(UITransitionPanel panel, MENU_DIRECTION dir, UITransitionPanel.Transition transition, bool immediate) {
		if (dir == MENU_DIRECTION.Auto) dir = history.Contains(panel) ? MENU_DIRECTION.Backwards : MENU_DIRECTION.Forwards;
		UITransitionPanel old = curPanel;
		if (dir == MENU_DIRECTION.Forwards) {
			history.Remove(panel);
			history.Add(panel);
		} else {
			int i = history.IndexOf(panel);
			if (i >= 0) history.RemoveRange(i + 1, history.Count - i - 1);
			else history.Add(panel);
		}
		curPanel = panel;
		if (old != null && old != panel) old.StartTransition(false, null, immediate);
		panel.StartTransition(true, transition, immediate);
	}

	void DismissCurrent(UITransitionPanel.Transition transition, bool immediate) {
		UITransitionPanel old = curPanel;
		if (old == null) return;
		history.RemoveAt(history.LastIndexOf(old));
		curPanel = history.Count > 0 ? history[history.Count - 1] : null;
		old.StartTransition(false, transition, immediate);
		if (curPanel != null) curPanel.StartTransition(true, null, immediate);
	}

	UITransitionPanel Named(string panelName) {
		UITransitionPanel p = GetPanel(panelName);
		if (p == null) Debug.LogWarning("UIPanelManager " + name + ": no panel named " + panelName);
		return p;
	}

	List<UITransitionPanel> Panels() {
		List<UITransitionPanel> found = new List<UITransitionPanel>();
		Collect(transform, found);
		return found;
	}

	static void Collect(Transform parent, List<UITransitionPanel> found) {
		foreach (Transform child in parent) {
			UITransitionPanel p = child.GetComponent<UITransitionPanel>();
			if (p != null) found.Add(p);
			else if (child.GetComponent<UIPanelManager>() == null) Collect(child, found);
		}
	}
}
