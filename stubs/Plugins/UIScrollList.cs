// Stand-in for the EZ GUI-style UIScrollList the game uses: its items are GameObjects kept, in order, as
// children of the list's object and laid out one cell apart by the list's UIGrid (added if missing).
// Scrolling moves the nearest item index at once; the scroll takes its time (isScrolling meanwhile) and,
// when it ends, the item-snapped delegates get the item scrolled to. Nothing is drawn; a finger's swipe
// (the start's `swipe` command) scrolls it by whole items.
using System.Collections.Generic;
using UnityEngine;

public class UIScrollList : MonoBehaviour {
	public delegate void ItemSnappedDelegate(GameObject item);

	public bool controlIsEnabled = true;

	List<GameObject> mItems = new List<GameObject>();
	int mNearest;
	bool scrolling;
	float scrollTimeLeft;
	ItemSnappedDelegate itemSnapped;

	public List<GameObject> items {
		get { return mItems; }
	}

	public int Count {
		get { return mItems.Count; }
	}

	public int nearestItemIndex {
		get { return mNearest; }
	}

	public bool isScrolling {
		get { return scrolling; }
	}

	public UIGrid Grid {
		get {
			UIGrid grid = GetComponent<UIGrid>();
			if (grid == null) grid = gameObject.AddComponent<UIGrid>();
			return grid;
		}
	}

	public void AddItem(GameObject item) {
		item.transform.parent = transform;
		mItems.Add(item);
		Reposition(true);
	}

	public GameObject AddPrefab(GameObject prefab) {
		GameObject item = Instantiate(prefab) as GameObject;
		AddItem(item);
		return item;
	}

	public GameObject GetItem(int index) {
		return index >= 0 && index < mItems.Count ? mItems[index] : null;
	}

	public void ClearList(bool destroy) {
		foreach (GameObject item in mItems) {
			if (item == null) continue;
			if (destroy) Destroy(item);
			else item.transform.parent = null;
		}
		mItems.Clear();
		mNearest = 0;
		scrolling = false;
	}

	public void Reposition(bool immediate) {
		UIGrid grid = Grid;
		for (int i = 0; i < mItems.Count; i++) {
			if (mItems[i] == null) continue;
			Transform t = mItems[i].transform;
			t.localPosition = grid.CellPosition(i, t.localPosition.z);
		}
	}

	public void UpdateBounds(bool immediate) {
		mNearest = Mathf.Clamp(mNearest, 0, Mathf.Max(mItems.Count - 1, 0));
	}

	// pos: 0 = first item, 1 = last item.
	public void ScrollListTo(float pos, float scrollTime) {
		ScrollListToIndex(Mathf.RoundToInt(Mathf.Clamp01(pos) * (mItems.Count - 1)), scrollTime);
	}

	public void ScrollListToIndex(int index, float scrollTime) {
		mNearest = Mathf.Clamp(index, 0, Mathf.Max(mItems.Count - 1, 0));
		scrolling = true;
		scrollTimeLeft = scrollTime;
	}

	public void FocusOn(GameObject item, float speed) {
		int index = mItems.IndexOf(item);
		if (index >= 0) ScrollListToIndex(index, speed > 0f ? 1f / speed : 0f);
	}

	public void AddItemSnappedDelegate(ItemSnappedDelegate del) {
		itemSnapped += del;
	}

	// items > 0: the finger moved left, towards the later items.
	void OnSwipe(int items) {
		if (controlIsEnabled) ScrollListToIndex(mNearest + items, 0.5f);
	}

	void Update() {
		if (!scrolling) return;
		scrollTimeLeft -= Time.deltaTime;
		if (scrollTimeLeft > 0f) return;
		scrolling = false;
		if (itemSnapped != null) itemSnapped(GetItem(mNearest));
	}
}
