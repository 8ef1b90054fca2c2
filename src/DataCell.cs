/*
 * A grid cell for one day and tag: it shows a log's glucose reading in its range colour, or "+"
 * when the slot has no log, and passes itself to OnPressed when tapped.
 */
using System;
using UnityEngine;

public class DataCell : MonoBehaviour {
	const string EMPTY_TEXT = "+";
	
	public UILabel Label;
	public OnPressedDelegate OnPressed;
	
	[HideInInspector]
	public bool empty = true;
	[HideInInspector]
	public Log log;
	[HideInInspector]
	public DateTime Date;
	
	string Tag;
	
	public void Init(Log log){
		this.log = log;
		empty = false;
		SetDateAndTag(log.Date, log.Tag);
		
		Label.text = log.Glucose;
		Label.color = Log.GetColorForGlucoseVal(log.Glucose, false);
	}
	
	/// <summary>
	/// An empty cell still holds a new Log that carries the slot's date and tag.
	/// </summary>
	public void Init(DateTime date, string tag){
		log = new Log();
		log.Date = date;
		log.Tag = tag;
		empty = true;
		SetDateAndTag(date, tag);
		
		Label.text = EMPTY_TEXT;
		Label.color = Color.white;
	}
	
	public void Reset(){
		Init(Date, Tag);
	}
	
	public void SetVisible(bool isVisible){
		Label.enabled = isVisible;
		collider.enabled = isVisible;
	}
	
	/// <summary>
	/// If the name has no ']', IndexOf gives -1, so none of the old name is kept.
	/// </summary>
	void SetDateAndTag(DateTime date, string tag){
		Date = date;
		Tag = tag;
		//keep the grid's order prefix, name the cell by its day and tag
		name = name.Substring(0, name.IndexOf(']') + 1) + " " + date.ToString("yyyy-MM-dd") + " " + tag;
	}
	
	void OnClick(){
		if(OnPressed != null) OnPressed(this);
	}
	
	public delegate void OnPressedDelegate(DataCell cell);
}
