/*
 * Keeps every glucose log in a list that is loaded lazily from LogHistory.json through AyIO. After
 * each add, update or delete it rewrites the whole file and then raises the matching event. Dates
 * are stored as round-trip text, so Load parses them back with their DateTimeKind.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class LogHistory {
	const string FILE_NAME = "LogHistory.json";
	const string DATE_FORMAT = "o";
	
	public delegate void OnLogChangedDel(Log log);
	public delegate void OnLogHistoryLoadedDel();
	
	public static event OnLogChangedDel OnLogAdded;
	public static event OnLogChangedDel OnLogUpdated;
	public static event OnLogChangedDel OnLogDeleted;
	public static OnLogHistoryLoadedDel OnLogHistoryLoaded;
	
	static List<Log> logs;
	
	static List<Log> History{
		get{
			if(logs == null) Load();
			return logs;
		}
	}
	
	//the log screen calls Init when its scene starts, then listens: listeners of a scene loaded before are dropped
	public static void Init(){
		// Load always builds a new list, so Log objects read before Init are no longer found by
		// Contains or Remove, which compare by reference.
		OnLogAdded = OnLogUpdated = OnLogDeleted = null;
		Load();
		if(OnLogHistoryLoaded != null) OnLogHistoryLoaded();
	}
	
	public static void AddLog(Log log){
		History.Add(log);
		Save();
		if(OnLogAdded != null) OnLogAdded(log);
	}
	
	public static void UpdateLog(Log log){
		// A log not yet in the list is added here, so UpdateLog also works for a new entry.
		if(!History.Contains(log)) History.Add(log);
		Save();
		if(OnLogUpdated != null) OnLogUpdated(log);
	}
	
	public static void DeleteLog(Log log){
		History.Remove(log);
		Save();
		if(OnLogDeleted != null) OnLogDeleted(log);
	}
	
	public static List<Log> GetLogsForDate(DateTime date){
		return History.FindAll(log => log.Date.Date == date.Date);
	}
	
	/// <summary>
	/// Orders by Date, and by TimeOfEntry when Dates are equal; it fits List.Sort as a Comparison.
	/// </summary>
	public static int CompareLogs(Log a, Log b){
		int result = a.Date.CompareTo(b.Date);
		return result != 0 ? result : a.TimeOfEntry.CompareTo(b.TimeOfEntry);
	}
	
	static void Load(){
		logs = new List<Log>();
		JSObject js = JSObject.FromJSON(AyIO.StringFromFile(FILE_NAME));
		// When FromJSON gives null, the history stays empty.
		if(js == null) return;
		
		for(int i=0, end=js.Length; i<end; ++i){
			JSONNode node = js[i];
			Log log = new Log();
			log.Glucose = node["glucose"].Get<string>();
			log.Tag = node["tag"].Get<string>();
			// An entry without a note reads as empty text instead of null; the other fields get no
			// such default.
			log.Note = node["note"].Get<string>() ?? string.Empty;
			log.Date = DateTime.Parse(node["date"].Get<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			log.TimeOfEntry = DateTime.Parse(node["time_of_entry"].Get<string>(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
			logs.Add(log);
		}
	}
	
	static void Save(){
		JSObject js = new JSObject();
		for(int i=0; i<logs.Count; i++){
			JSObject node = new JSObject();
			node.Set("glucose", logs[i].Glucose);
			node.Set("tag", logs[i].Tag);
			node.Set("note", logs[i].Note);
			node.Set("date", logs[i].Date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
			node.Set("time_of_entry", logs[i].TimeOfEntry.ToString(DATE_FORMAT, CultureInfo.InvariantCulture));
			// Each log is keyed by its position, "0", "1" and so on, which Load reads back in the
			// same order through js[i].
			js.Set(i.ToString(), node);
		}
		AyIO.StringToFile(js.ToJSON(), FILE_NAME);
	}
}
