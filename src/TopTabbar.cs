using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The tabs above the pinata shelf, one an aisle; a tap on an open tab (a locked one takes no taps)
/// raises onClick with its index.
/// </summary>
public class TopTabbar : MonoBehaviour {
	
	public delegate void OnTabClicked(int index);
	public OnTabClicked onClick;
	
	public UIButton TabPrefab;
	
	private List<UIButton> tabs = new List<UIButton>();
	private List<int> states = new List<int>();
	private const float spacing = 120f;
	
	public void Clear() {
		foreach (UIButton tab in tabs) {
			Destroy(tab.gameObject);
		}
		tabs.Clear();
		states.Clear();
	}
	
	public void AddTab(string title) {
		int index = tabs.Count;
		UIButton tab = NGUITools.AddChild(gameObject, TabPrefab.gameObject).GetComponent<UIButton>();
		tab.name = "[Tab] " + title;
		tab.transform.localPosition = new Vector3(index * spacing, 0f, 0f);
		tab.GetComponentInChildren<UILabel>().text = title;
		UIEventListener.Get(tab.gameObject).onClick += delegate(GameObject go) {
			for (int i = 0; i < states.Count; i++) {
				if (states[i] == 2) UpdateInfo(i, 1);
			}
			UpdateInfo(index, 2);
			if (onClick != null) onClick(index);
		};
		tabs.Add(tab);
		states.Add(0);
	}
	
	/// <summary>
	/// state: 0 locked, 1 open, 2 the aisle shown.
	/// </summary>
	public void UpdateInfo(int index, int state) {
		states[index] = state;
		tabs[index].isEnabled = state != 0;
		tabs[index].transform.localScale = TabPrefab.transform.localScale * (state == 2 ? 1.2f : 1f);
	}
}
