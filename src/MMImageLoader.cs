using UnityEngine;

public class MMImageLoader : ImageLoader<MMImageLoader.TextureType, MMImageLoader> {
	public enum TextureType {
		COLLECTION,
		HOUSES,
		INGREDIENT,
		BODYPART,
		PETS,
		RECIPE_ZWAG
	}
	
	public MMImageLoader()
		: base(Config.images_url, "Images") {
	}
	
	/// <summary>
	/// Only COLLECTION is registered, against game_world_stages.
	/// </summary>
	protected override void SingletonAwake() {		
		// Add all content types so it knows which generic actions to use against them
		AddType(TextureType.COLLECTION, "game_world_stages");
	}
}
