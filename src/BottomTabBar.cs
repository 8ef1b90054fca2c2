using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The dots under the pinata shelf: one a pinata, dim when not owned, bright when owned,
/// the selected one larger.
/// </summary>
public class BottomTabBar : MonoBehaviour {
	
	public UISprite TabPrefab;
	
	private List<UISprite> tabs = new List<UISprite>();
	private List<int> states = new List<int>();
	
	private readonly Color notOwned = new Color(0.5f, 0.5f, 0.5f, 1f);
	private const float spacing = 30f;
	
	public void CreateTabBar(int count) {
		for (int i = 0; i < count; i++) {
			UISprite tab = NGUITools.AddChild(gameObject, TabPrefab.gameObject).GetComponent<UISprite>();
			tab.transform.localPosition = new Vector3((i - (count - 1) * 0.5f) * spacing, 0f, 0f);
			tabs.Add(tab);
			states.Add(0);
		}
	}
	
	/// <summary>
	/// status: 1 not owned, 2 owned, -1 keeps the last one; selected enlarges the tab.
	/// </summary>
	public void SetTab(int index, int status, bool selected) {
		if (index < 0 || index >= tabs.Count) return;
		
		if (status >= 0) states[index] = status;
		tabs[index].color = (states[index] == 2) ? Color.white : notOwned;
		tabs[index].transform.localScale = TabPrefab.transform.localScale * (selected ? 1.5f : 1f);
	}
}
