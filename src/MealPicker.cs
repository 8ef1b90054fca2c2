/*
 * Builds one option per tag in Log.TAGS under Picker, shows them with the current tag highlighted,
 * and on a tap hides the picker and hands the option's tag name to OnSelect.
 */
using UnityEngine;

public class MealPicker : MonoBehaviour {
	const float OPTION_HEIGHT = 90f;
	static readonly Color SELECTED_COLOR = new Color(1f, 0.8f, 0.2f);
	
	public static MealPicker Ins;
	
	public delegate void OnSelectDel(string tag);
	public OnSelectDel OnSelect;
	
	//the picker shown over the entry; one option a tag is made from OptionPrefab under it
	public GameObject Picker;
	public GameObject OptionPrefab;
	
	void Awake(){
		Ins = this;
		
		for(int i=0; i<Log.TAGS.Count; i++){
			GameObject option = NGUITools.AddChild(Picker, OptionPrefab);
			option.name = Log.TAGS[i];
			// Options run down from the top, centred on the picker: with 7 tags, option 0 sits at
			// 3.5 × 90 = 315 and option 6 at -2.5 × 90 = -225.
			option.transform.localPosition = new Vector3(0f, (Log.TAGS.Count * 0.5f - i) * OPTION_HEIGHT, 0f);
			option.GetComponentInChildren<UILabel>().text = Log.TAGS[i];
			UIEventListener.Get(option).onClick = OnOptionPressed;
		}
		
		Picker.SetActiveRecursively(false);
	}
	
	public void Show(string current){
		Picker.SetActiveRecursively(true);
		
		foreach(string tag in Log.TAGS){
			Picker.transform.Find(tag).GetComponentInChildren<UILabel>().color = tag == current ? SELECTED_COLOR : Color.white;
		}
	}
	
	void OnOptionPressed(GameObject option){
		Picker.SetActiveRecursively(false);
		
		if(OnSelect != null) OnSelect(option.name);
	}
}
