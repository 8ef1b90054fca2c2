/*
 * Labels one grid column with its day in the "ddd d" form, such as a short weekday and the day
 * number, and can hide the label.
 */
using System;
using UnityEngine;

public class DayCaption : MonoBehaviour {
	public UILabel Label;
	
	public void SetDate(DateTime date){
		Label.text = date.ToString("ddd d");
	}
	
	public void SetVis(bool isVisible){
		Label.enabled = isVisible;
	}
}
