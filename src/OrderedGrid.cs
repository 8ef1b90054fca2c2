using System.Collections.Generic;
using UnityEngine;

//a grid that keeps its items in the order of their names; an added item is named after its place: "[00003] name"
public class OrderedGrid : MonoBehaviour {
	public enum Arrangement { Horizontal, Vertical }
	
	public Arrangement arrangement = Arrangement.Horizontal;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	
	List<Transform> Items = new List<Transform>();
	int added; //items added so far: a new item's place comes after theirs, even once some are removed
	
	public GameObject Add(GameObject go){
		string baseName = go.name;
		// Drops an earlier "[00003] " prefix so that adding an item again does not stack prefixes.
		if(baseName.StartsWith("[")) baseName = baseName.Substring(baseName.IndexOf(']') + 2);
		// Five digits keep the ordinal sort in adding order up to 99999; "[100000]" would sort
		// before "[99999]".
		go.name = string.Format("[{0}] {1}", (added++).ToString().PadLeft(5, '0'), baseName);
		
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		Items.Add(go.transform);
		return go;
	}
	
	public GameObject AddPrefab(GameObject prefab){
		return Add(NGUITools.AddChild(gameObject, prefab));
	}
	
	public void Remove(GameObject go){
		// Only forgets the item; it stays a child and keeps its place.
		Items.Remove(go.transform);
	}
	
	public void Reposition(){
		Items.RemoveAll(item => item == null);
		Items.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		
		for(int i=0; i<Items.Count; i++){
			Items[i].parent = transform; //last child: the hierarchy keeps the grid's order
			Items[i].localPosition = arrangement == Arrangement.Horizontal ?
				new Vector3(i * cellWidth, 0f, 0f) : new Vector3(0f, -i * cellHeight, 0f);
		}
	}
}
