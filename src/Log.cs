/*
 * Holds one glucose reading with its tag, note and dates, plus the shared tables that tie tags to
 * times of day and readings to colours. TAGS, START_HOURS and SAMPLE_HOURS are read by the same
 * index, so they must keep the same length and order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Log {
	public static readonly List<string> TAGS = new List<string>(){
		"Pre-Breakfast", "Post-Breakfast", "Pre-Lunch", "Post-Lunch", "Pre-Dinner", "Post-Dinner", "Other"
	};
	
	//first hour of each tag's time of day, and the hour a reading of that tag is sampled at
	static readonly int[] START_HOURS = { 4, 8, 11, 13, 16, 18, 21 };
	static readonly int[] SAMPLE_HOURS = { 7, 9, 12, 14, 17, 19, 22 };
	
	//mmol/L
	const float LOW_GLUCOSE = 4f;
	const float HIGH_GLUCOSE = 10f;
	
	static readonly Color LOW_COLOR = new Color(0.86f, 0.16f, 0.16f);
	static readonly Color IN_RANGE_COLOR = new Color(0.18f, 0.62f, 0.2f);
	static readonly Color HIGH_COLOR = new Color(0.93f, 0.5f, 0.05f);
	static readonly Color LOW_COLOR_LIGHT = new Color(1f, 0.45f, 0.45f);
	static readonly Color IN_RANGE_COLOR_LIGHT = new Color(0.55f, 0.95f, 0.5f);
	static readonly Color HIGH_COLOR_LIGHT = new Color(1f, 0.8f, 0.35f);
	
	public string Glucose = string.Empty;
	public string Tag = string.Empty;
	public string Note = string.Empty;
	public DateTime Date = DateTime.Now;
	public DateTime TimeOfEntry;
	
	/// <summary>
	/// An unknown tag gives hour 0 instead of throwing.
	/// </summary>
	public static int GetSampleHourForTag(string tag){
		int index = TAGS.IndexOf(tag);
		return index < 0 ? 0 : SAMPLE_HOURS[index];
	}
	
	/// <summary>
	/// Picks the last tag whose start hour has been reached. An hour before 4, such as 2, matches
	/// none and keeps the default last index, giving "Other", as do the hours from 21 on.
	/// </summary>
	public static string GetSampleTagForHour(int hour){
		int index = START_HOURS.Length - 1;
		for(int i=0; i<START_HOURS.Length; i++){
			if(hour >= START_HOURS[i]) index = i;
		}
		return TAGS[index];
	}
	
	//darkColors: the text of the entry screen; otherwise the lighter colours of the log table
	public static Color GetColorForGlucoseVal(string text, bool darkColors){
		float val;
		// Text that doesn't parse leaves val at 0, so it shows in the low colour. The bounds 4 and
		// 10 themselves count as in range.
		float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out val);
		
		if(val < LOW_GLUCOSE) return darkColors ? LOW_COLOR : LOW_COLOR_LIGHT;
		if(val > HIGH_GLUCOSE) return darkColors ? HIGH_COLOR : HIGH_COLOR_LIGHT;
		return darkColors ? IN_RANGE_COLOR : IN_RANGE_COLOR_LIGHT;
	}
}
