/*
 * Labels a week with its start and end month and day in the current culture, and tints and scales
 * its background sprite.
 */
using System;
using UnityEngine;

public class WeekCaption : MonoBehaviour {
	public UILabel Week;
	public UISprite BG;
	
	public void SetTitle(DateTime startDate, DateTime endDate){
		Week.text = startDate.ToString("MMM d") + " - " + endDate.ToString("MMM d");
	}
	
	public void SetBGColor(Color color){
		BG.color = color;
	}
	
	public void SetBGSize(float width, float height){
		BG.transform.localScale = new Vector3(width, height, 1f);
	}
}
