using UnityEngine;

public class MMAssetBundleLoader : AssetBundleLoader<MMAssetBundleLoader.AssetType, MMAssetBundleLoader> {

	public enum AssetType {
		ZWAG,
		ZWONK,
		ZWONK_SHELF,
		PINATA,
		PINATA_SHELF,
		MAPS,
		HOUSES,
		HOUSEPROPS
	}
	
	public MMAssetBundleLoader()
		: base(Config.assetbundle_url, "Lantabex") {
	}

	/// <summary>
	/// Maps each asset type to a bundle name and to the table whose records hold its version.
	/// </summary>
	protected override void SingletonAwake() {		
		// Add all content types so it knows which generic actions to use against them
		AddType(AssetType.ZWAG, "zwag", "game_world_stages");
		AddType(AssetType.ZWONK, "lantabex", "game_world_characters");
		AddType(AssetType.ZWONK_SHELF, "zwonk_sets", "game_world_stages");
		AddType(AssetType.PINATA, "pinata", "game_world_pinatas");
		AddType(AssetType.PINATA_SHELF, "pinata_sets", "game_world_stages");
		AddType(AssetType.HOUSES, "houses", "game_world_stages");
		AddType(AssetType.HOUSEPROPS, "houseprops", "game_world_characters");
		AddType(AssetType.MAPS, "map", "game_world_stages");
	}
	
	protected override int CalculateVersion(AssetType type, string id) {
		// HOUSEPROPS ids carry a two-character suffix that is stripped to find the record. For
		// example, "lamp_1" looks up "lamp". Ids need at least two characters.
		if (type == AssetType.HOUSEPROPS)
			return Mathf.Max(1, DataStorage.db[types[type].dbKey][id.Substring(0, id.Length-2)].Get<int>("version"));
		// A version of zero or less becomes 1.
		return Mathf.Max(1, DataStorage.db[types[type].dbKey][id].Get<int>("version")); // Game world asset version (for updates in case the objects are different)
	}
}
