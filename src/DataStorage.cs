/*
 * Holds the game's local database as one JSObject, db, loaded from the first line of a file under
 * the persistent data path. initialize sets that path and loads the file, then marks the store
 * ready and raises onDatabaseReady. parseData merges server or offline responses into db section
 * by section and raises the currency, pinata and goal events. When a known section was present it
 * saves. SaveDB snapshots db as JSON on the caller's thread, and SaveDBAsync writes the newest
 * snapshot on a pool thread under a lock.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

public static class DataStorage {
	public delegate void UpdateDatabase();
	public delegate void UpdateDatabaseWithData(JSObject obj);
	public delegate void DatabaseReady();
	public static event UpdateDatabase onUpdateCurrency;
	public static event UpdateDatabase onUpdatePinatas;
	public static event UpdateDatabaseWithData onUpdateGoals;
	public static event DatabaseReady onDatabaseReady;
	
	private static string fileName;
	public static JSObject db = null;
	public static bool savingDB = false;
	private static readonly object _fileLock = new object();
	/// <summary>
	/// Newest JSON snapshot waiting to be written. It is swapped atomically, so each snapshot is
	/// taken by at most one worker.
	/// </summary>
	private static String dbToSave = null;

	private static bool isReady = false;
	
	// Debugging Tools
	
	private static Dictionary<String, Int32> sizes;
	
	public static void initialize(String dbFileName = null) {
		if (dbFileName != null) {
			fileName = Application.persistentDataPath + "/" + dbFileName;
		} else {
			fileName = Application.persistentDataPath + "/Database.json";
		}
		LoadDB ();
	}

	public static bool ready() {
		return DataStorage.isReady;
	}
	
	/// <summary>
	/// Replaces db with an empty object in memory only; the file, isReady and the events are left
	/// as they are.
	/// </summary>
	public static void ResetDB() {
		log ("Resetting the database...");
		db = null;
		db = new JSObject();
	}

	private static void LoadDB() {
		Stopwatch sw = new Stopwatch ();
		sw.Start ();
		StreamReader sr = null;
		if (File.Exists(fileName)) {
			try {
				sr = new StreamReader(fileName);
				// Only the first line is read, because SaveDBAsync writes the whole database as a
				// single line. A line that parses to null gives an empty database.
				String firstLine = sr.ReadLine();
				db = JSObject.FromJSON(firstLine) ?? new JSObject();
			} catch (Exception e) {
				AyLog.LogError(e.ToString());
				AyLog.LogError("Could not load DB file");
				db = new JSObject();
			} finally {
				if (sr != null) sr.Close ();
			}
		} else {
			log ("no DB, creating empty db object");
			db = new JSObject();
		}
		sw.Log ("Load DB", true);
		// Reached whether the file was loaded, missing or unreadable, so listeners get
		// onDatabaseReady after each load.
		DataStorage.isReady = true;
		if(DataStorage.onDatabaseReady != null){
			DataStorage.onDatabaseReady();
		}
	}
	
	public static void SaveDB() {
		// Suppose SaveDB is called twice in quick succession. The second snapshot overwrites the
		// first before any worker runs. The first worker writes that newer snapshot, and the
		// second finds null and returns.
		Interlocked.Exchange(ref dbToSave, DataStorage.db.ToJSON()); // the db as it is now, before the game goes on changing it
		ThreadPool.QueueUserWorkItem(new WaitCallback(DataStorage.SaveDBAsync));
	}


	private static void SaveDBAsync (object state) {
		lock (_fileLock) {
			String dbAsString = Interlocked.Exchange(ref dbToSave, null);
			if (dbAsString == null) return; // another worker has taken the newest one
			StreamWriter sr = null;
			try {
				// The data is written to a .tmp file first, so a failed write leaves the previous
				// database file untouched.
				sr = File.CreateText(fileName + ".tmp");
				sr.WriteLine (dbAsString);
			} catch (Exception e) {
				AyLog.LogError("Could not save DB file: " + e);
				return;
			} finally {
				if (sr != null) sr.Close ();
			}

			if( File.Exists(fileName) ) {
				// Delete before Move, because File.Move fails when the target file already exists.
				File.Delete(fileName);
			}
			File.Move(fileName + ".tmp", fileName);
		}
	}
	
	public static void inspect() {
		log(DataStorage.db.ToJSON ());
	}
	
	private static void log(String msg) {
		AyLog.Log("[DataStorage] " + msg);
	}
	
	/// <summary>
	/// Converts camel case to snake case. HTTPServer matches the first pattern and becomes
	/// HTTP_Server, UserGoal matches the second and becomes User_Goal, and both are then
	/// lower-cased to http_server and user_goal.
	/// </summary>
	private static String underscore(String test) {
		String pattern1 = @"([A-Z]+)([A-Z][a-z])";
		String pattern2 = @"([a-z\d])([A-Z])";
		String replacement = "$1_$2";
		
		
		String sub1 = Regex.Replace(test, pattern1, replacement);
		String sub2 = Regex.Replace(sub1, pattern2, replacement);
		sub2 = sub2.ToLower();
		
		return sub2;
	}
	
	public static void parseData(JSObject data, bool isOnlineData = true) {
		Stopwatch sw = new Stopwatch ();
		sw.Start ();
		bool newUpdates = false;
		if (!data.Has("timestamps")) {
			log("no timestamps, skipping data parsing");
			return;
		}

		foreach (String key in data.GetKeys ()) {
			
			switch (key) {
			case "apiVersion":
			case "timestamps":
			case "data":
			case "error":
			case "previous_timestamps":
				break;
			case "game_world":
				newUpdates = true;
				if(data[key] != null){
					foreach(String a in data["game_world"].GetKeys()) {
						if(a == "extensions") {
							foreach(String b in data["game_world"][a].GetKeys()) {
								DataStorage.db["game_world_" + b] = data["game_world"][a][b];
							}
						} else {
							// Only pinata gains an s: pinata goes to game_world_pinatas, and any
							// other key a goes to game_world_a as given.
							DataStorage.db["game_world_" + a + (a == "pinata" ? "s" : string.Empty)] = data["game_world"][a];
						}
					}
				}
				
				DataStorage.db["timestamps"].Set(key, data["timestamps"].Get(key));
				sw.Log ("Parsed Game World", true);
				break;

			case "user_game_world":
				newUpdates = true;
				// Online data is dropped when db already holds a user_game_world key. newUpdates
				// is already set, so the save still happens.
				if (isOnlineData && DataStorage.db.Has("user_game_world")) {
					// don't bother with user_game_world data if we already have some
					break;
				}

				if(data[key] != null){
					foreach (String a in (data[key].GetKeys())) {
						if (a == "update_type") {
							// Don't copy over the update type
						} else if(a == "extensions") {
							foreach(String b in data["user_game_world"][a].GetKeys()) {
								foreach(String c in data["user_game_world"][a][b].GetKeys()) {
									if (data["user_game_world"][a][b][c].Has("__DELETED__")) {
										DataStorage.db[underscore(b) + "s"][c] = null;
									} else {
										// Extension entries go to the underscored name plus s,
										// keyed by entry id, so UserGoal maps to user_goals. An
										// entry marked __DELETED__ is set to null.
										DataStorage.db[underscore(b) + "s"][c] = data["user_game_world"][a][b][c];
									}
								}
							}
						} else {
							String type = underscore (data["user_game_world"][a].Get<string>("type"));
							if (data["user_game_world"][a].Has ("__DELETED__")) {
								DataStorage.db["user_game_world_" + type + "s"][a] = null;
							} else {
								// Merges currency by currency, so the whole-entry copy below keeps
								// stored currencies that the update leaves out. Stored coins and
								// gems plus incoming coins give the new coins and the old gems.
								if (data["user_game_world"][a].Has("currencies") && DataStorage.db["user_game_world_" + type + "s"][a].Has("currencies")) {
									JSObject newCurrencies = DataStorage.db["user_game_world_" + type + "s"][a].Get<JSObject>("currencies");
									foreach (String t in (data["user_game_world"][a]["currencies"].GetKeys())) {
										newCurrencies.Set(t, data["user_game_world"][a]["currencies"].Get<JSObject>(t));
									}
									data["user_game_world"][a].Set("currencies", newCurrencies);
								}
								foreach (String c in (data["user_game_world"][a].GetKeys())) {
									DataStorage.db["user_game_world_" + type + "s"][a].Set(c, data["user_game_world"][a].Get(c));
								}
							}
							// Events fire only for updates without update_type, and they compare
							// the raw type, not the underscored one.
							if(!data["user_game_world"].Has("update_type") && data["user_game_world"][a].Get<string>("type") == "Goal" && DataStorage.onUpdateGoals != null){
								DataStorage.onUpdateGoals(data["user_game_world"][a]);
								sw.Log("Updated Goals", true);
							}
							if(!data["user_game_world"].Has("update_type") && data["user_game_world"][a].Get<string>("type") == "Pinata" && DataStorage.onUpdatePinatas != null){
								DataStorage.onUpdatePinatas();
								sw.Log("Updated Pinatas", true);
							}
						}
					}
				}

				DataStorage.db["timestamps"].Set(key, data["timestamps"].Get(key));
				sw.Log ("Parsed UserGame World", true);
				break;

			case "currencies":
				newUpdates = true;
				if (isOnlineData && DataStorage.db.Has("currencies")) {
					// don't bother with currencies if we already have some
					break;
				}

				if(data[key] != null){
					foreach(String currency in data["currencies"].GetKeys()) {
						DataStorage.db["currencies"][currency] = data["currencies"][currency];
					}
				}
				// The currencies section records its timestamp under the user key.
				DataStorage.db["timestamps"].Set("user", data["timestamps"].Get("user"));
				sw.Log("Parsed Currencies", true);
				if(DataStorage.onUpdateCurrency != null){
					DataStorage.onUpdateCurrency();
					sw.Log("Updated Currencies", true);
				}
				break;
			
			case "user":
				newUpdates = true;
				if(data[key] != null){
					foreach(String userKey in data["user"].GetKeys()) {
						// User fields are merged key by key, while globals below is replaced
						// whole.
						DataStorage.db["user"].Set(userKey, data["user"].Get(userKey));
					}
				}
				sw.Log("Parsed User", true);
				DataStorage.db["timestamps"].Set(key, data["timestamps"].Get(key));
				break;
				
			case "globals":
				newUpdates = true;
				if(data[key] != null){
					DataStorage.db["globals"] = data["globals"];
				}
				DataStorage.db["timestamps"].Set(key, data["timestamps"].Get(key));
				sw.Log("Parsed Globals", true);
				break;
			default:
				// Unknown sections are logged but not stored, and on their own they do not trigger
				// a save.
				log ("got possibly unexpected update: " + key);
				if(data[key] != null){
					log(data[key].ToJSON ());
				}
				break;
			}
		}
		sw.Log ("Finished DataStorage Parse", true);
		if (newUpdates) {
			DataStorage.SaveDB ();
		}
		sw.Stop ("Wrote out DataStorage to disk");
	}
}
