/*
 * Shows a meal tag chosen from the shared meal picker and checks it against Log.TAGS.
 */
using UnityEngine;
using System;

public class MealTagField : MonoBehaviour {
	public UILabel Selection;
	public UISprite Icon;
	public UIStateToggleBtn Button;
	
	public string selection{
		get{return Selection.text;}
		set{Selection.text=value;}
	}
	
	void Start(){
		UIEventListener.Get(this.gameObject).onClick+=OnPressed;
	}
	
	public bool IsValid(){
		// A label text not in TAGS shows an error dialog and fails.
		if(!Log.TAGS.Contains(selection)){
			MenuManager.Ins.ShowMessage(LDB.Text("InvalidEntryDialogTitle"),LDB.Text("InvalidMealtimeDialogText"));
			return false;
		}
		return true;
	}
	
	public void SetEdittable(bool canEdit){
		Button.SetState(canEdit?1:0);
		this.gameObject.collider.enabled=canEdit;
	}
	
	private void OnPressed(GameObject go){
		MealPicker.Ins.Show(selection);
		MealPicker.Ins.OnSelect+=SetTag;
	}
	
	private void SetTag(string tag){
		// Unsubscribes before setting, so each opening of the picker applies one selection.
		MealPicker.Ins.OnSelect-=SetTag;
		selection=tag;
	}
}
