using System;
using System.Reflection;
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
//			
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
// The purpose of this class is to expose both properties and methods that are not part of the underlying model,
// so things like show_tutorial, progress, chapter_name are on PathProgressModel. This is the place to add 
// methods that are specfici to Paths (i.e. not Stories).
// 
// -------------
public abstract class UserCollectableModel<T> where T : IDerived {
	private JSObject wrappedObject;
	
	public UserCollectableModel(JSObject userCollectable)
	{
		this.wrappedObject = userCollectable;
	}
	
	// Reads a property of the wrapped json object from DataStorage.
	public T2 Get<T2>(string key) { return wrappedObject.Get<T2>(key); }

	public static T Find(string id)
	{
		// UserPinata becomes "pinata" and reads "user_game_world_pinatas". Names shorter than four
		// characters throw.
		string collectableName = typeof(T).Name.Remove(0,4).ToLower();
		JSObject data = DataStorage.db["user_game_world_" + collectableName + "s"][id];
		// This sets collectable_id on the stored database entry itself, so every holder of that
		// entry sees it.
		data.Set("collectable_id", id);
		T userCollectable = (T) Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { data }, null);
		return userCollectable;
	}

	public T2 Collectable<T2> () {
		Type collectableType = typeof(T2);
		string collectableName = collectableType.Name.ToLower();
		// Reads this entry's "id", which is the same key that CollectableModel.UserCollectable
		// uses to find the user entry.
		JSObject data = DataStorage.db["game_world_" + collectableName  + "s"][this.Get<string> ("id")];
		// If T2 has no constructor that takes a JSObject, GetConstructor returns null and Invoke
		// throws.
		var constructer = collectableType.GetConstructor (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new [] { data.GetType () }, null );
		T2 collectable = (T2) constructer.Invoke (new object[] { data } );
		return collectable;
	}
}
