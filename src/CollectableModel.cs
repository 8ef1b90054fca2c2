using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

///////
// To create a model of a collectable (or usercollectable) simply
//   extend it with the following syntax
//
// CollectableModel - YourTypeName is the classname of the kind of game_world collectable that you are creating
// This is NOT derived from UserCollectable and is rather used to expose data specific to this collectable 
// that shipped with CollectableData from the server i.e. probably not specific ProgressData.
//
//		public class YourCollectableName : CollectableModel<YourTypeName> {
//			YourCollectableName (JSObject collectable) : base (collectable) 
//				{ }
//			// Now specific getters about this user_collectable instance
//		}
//
// The purpose of this class is to expose properties and methods that are not part of State, Path or either
//  of their children. This is the place to add methods that are specfici to Pinata, Story, or any other 
//  collectable that ships with a CollectableData record.
//
// UserCollectableModel - YourUserCollectable is the classname of the kind of game_world user_collectable that you are creating
//
//		public class YourUserCollectableName : UserCollectableModel<YourTypeName> {
//			YourUserCollectableName (JSObject userCollectable) : base (userCollectable) 
//				{ }
//			
//			// Now specific getters about this user_collectable instance
//		}
//
// The data of every model is looked up in DataStorage by the lower-cased type name.
//
// -------------
public abstract class CollectableModel<T> where T : IDerived {
	private JSObject wrappedObject;
	
	public CollectableModel(JSObject collectable)
	{
		this.wrappedObject = collectable;
	}
	
	// Reads a property of the wrapped json object from DataStorage.
	public T2 Get<T2>(string key) { return wrappedObject.Get<T2>(key); }

	/// <summary>
	/// Each closed generic type has its own static Hashtable, keyed by the lower-cased type name.
	/// </summary>
	static Hashtable cachedModels = new Hashtable();

	/// <summary>
	/// Not cached, so each call builds a new instance. T needs a constructor that takes one
	/// JSObject, and that constructor may be non-public.
	/// </summary>
	public static T Find(string id)
	{
		string collectableName = typeof(T).Name.ToLower();
		JSObject data = DataStorage.db["game_world_" + collectableName + "s"][id];
		return (T) Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { data }, null);
	}

	public T2 UserCollectable<T2> () {
		string id = this.Get<string> ("id");
		Type targetType = typeof(T2);
		// Drops the first four characters of T2's name, so UserPinata reads
		// "user_game_world_pinatas". Names shorter than four characters throw.
		string collectableName = targetType.Name.Remove(0,4).ToLower();
		
		JSObject data = DataStorage.db["user_game_world_" + collectableName + "s"][id];
		// This writes into the shared database entry itself, not into a copy.
		data.Set("collectable_id", id);
		// GetConstructor returns null when no matching constructor exists, and Invoke then throws.
		var constructer = targetType.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new [] {data.GetType ()}, null );
		T2 userCollectable = (T2) constructer.Invoke (new object[] { data } );
		return userCollectable;
	}

	/// <summary>
	/// Every caller gets the same cached list. Later database changes are not seen until
	/// ExpireCache is called.
	/// </summary>
	public static List<T> All()
	{
		string collectableName = typeof(T).Name.ToLower();
		if (CollectableModel<T>.cachedModels[collectableName] == null) {
			List<T> all = new List<T>();
			JSObject objects = DataStorage.db["game_world_" + collectableName + "s"];
			foreach (string id in objects.GetKeys()) {
				JSObject data = objects.Get<JSObject>(id);
				T newOne = (T) Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { data }, null );
				all.Add(newOne);
			}
			CollectableModel<T>.cachedModels[collectableName] = all;
		}
		return CollectableModel<T>.cachedModels[collectableName] as List<T>;
	}
	
	/// <summary>
	/// Built from the cached All() list, and only the progress is read live from the user table.
	/// </summary>
	public static List<T> All(string progress)
	{
		List<T> all = CollectableModel<T>.All();
		List<T> ret = new List<T>();
		string collectableName = typeof(T).Name.ToLower();
		foreach (var item in all) {
			CollectableModel<T> m_item = item as CollectableModel<T>;
			JSObject data = DataStorage.db["user_game_world_" + collectableName + "s"][m_item.Get<string>("id")];
			String currentProgress = data.Get<string>("progress");
			if(currentProgress == progress){
				ret.Add(item);
			}
		}
		return ret;
	}

	public static void ExpireCache () {
		string collectableName = typeof(T).Name.ToLower();
		// A null entry makes the next All() call rebuild the list from the database.
		CollectableModel<T>.cachedModels[collectableName] = null;
	}
}
