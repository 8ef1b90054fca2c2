/*
 * Tests for the start's config, bundle and image handling, each on a fresh data folder.
 * StartJobTests runs the start as its own process through StartRunner, then checks the files it
 * left in the folder and the screens it printed. BundleRuleTests runs the loader in this process
 * instead. It swaps shared static state (the SMALLTHINGS_DATA variable, DataStorage.db and the
 * loader singleton) in its constructor and puts it back in Dispose, and the "statics" collection
 * keeps it from running in parallel with other classes in that collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// Jobs 18 and 19 of JOBS.md, driven through the start as a user drives it (StartRunner: a process of
// its own, typed commands on standard input, a fresh data folder).
public class StartJobTests {
	/// <summary>
	/// Put ahead of the commands of runs that must get past the first screens: wait, tap Skip, tap
	/// Confirm, wait again.
	/// </summary>
	const string SignUp = "wait 2\nclick Skip\nclick Confirm\nwait 3\n";

	/// <summary>
	/// Fails the test if "EXCEPTION" appears anywhere in the output, standard error included, since
	/// StartRunner appends it.
	/// </summary>
	static string Run(string commands, string dataDir = null, string args = "") {
		string output = StartRunner.Run(commands, dataDir, args);
		Assert.DoesNotContain("EXCEPTION", output);
		return output;
	}

	[Fact]
	public void Job18_ConfigTxtIsReadIntoAyPrefsAtStart() {
		string dir = StartRunner.NewDataDir();
		// Sections sit under "data". Each key is expected in the prefs with its type, so text
		// becomes "string" and a number becomes "float" with its text, such as 3 to "3".
		File.WriteAllText(Path.Combine(dir, "config.txt"), "{\"data\":{\"server\":{\"server_name\":\"qa\",\"retries\":3},"
			+ "\"sync\":{\"hosts,backup\":\"b\",\"interval\":5}}}\n");
		Run(SignUp, dir);
		string prefs = File.ReadAllText(Path.Combine(dir, "playerprefs.json"));
		Assert.Contains("\"server_name\":[\"string\",\"qa\"]", prefs);
		Assert.Contains("\"retries\":[\"float\",\"3\"]", prefs);
		// The section's key list, kept as name,TYPE pairs joined by ';'.
		Assert.Contains("server_name,STRING;retries,FLOAT", prefs);
		// a key with a comma is kept, and the keys after it too
		Assert.Contains("\"hosts,backup\":[\"string\",\"b\"]", prefs);
		Assert.Contains("\"interval\":[\"float\",\"5\"]", prefs);
	}

	[Fact]
	public void ConfigTxtThatIsNotJsonSetsNothing() {
		string dir = StartRunner.NewDataDir();
		// The start may write no prefs file at all, so either no file or no server_name passes.
		File.WriteAllText(Path.Combine(dir, "config.txt"), "server_name=qa\n");
		Run("", dir);
		string prefs = Path.Combine(dir, "playerprefs.json");
		Assert.True(!File.Exists(prefs) || !File.ReadAllText(prefs).Contains("server_name"));
	}

	[Fact]
	public void Job19_ShippedBundlesAndImagesAreCopiedAndLoaded() {
		string dir = StartRunner.NewDataDir();
		string output = Run(SignUp + "click [Button] stage1\nwait 3\nshow [Panel] Inside House\n", dir);
		foreach (string file in new[] { "Lantabex/houses/stage1.unity3d", "Lantabex/houseprops/zw1_0.unity3d",
				"Lantabex/lantabex/zw1.unity3d", "Lantabex/pinata/pinata1.unity3d", "Lantabex/pinata_sets/stage1.unity3d",
				"Images/stage1_img.png", "Images/Iconpet1.png", "Images/nut.png" })
			Assert.True(File.Exists(Path.Combine(dir, file)), file);
		Assert.DoesNotContain("Unable to load", output);
		Assert.DoesNotContain("[ImageLoader] error", output);
		// The first screen printed, which comes from the one show command.
		string house = StartRunner.Screens(output)[0];
		Assert.Contains("Calvin", house);
		Assert.Contains("0/5", house);   // the locked prop of zw1's floor, loaded from its bundle
	}

	[Fact]
	public void AMissingBundleIsCopiedAgainButAnEditedOneIsKept() {
		string dir = StartRunner.NewDataDir();
		// The first run copies the shipped files. One is then deleted and another overwritten
		// before the second run.
		Run("", dir);
		string house = Path.Combine(dir, "Lantabex/houses/stage1.unity3d");
		string props = Path.Combine(dir, "Lantabex/houseprops/zw1_0.unity3d");
		File.Delete(house);
		File.WriteAllText(props, "edited: GameObject\n");
		Run("", dir);
		// The deleted bundle is back with its shipped content, while the edited one is left as
		// written.
		Assert.StartsWith("BackgroundTexture_0", File.ReadAllText(house));
		Assert.Equal("edited: GameObject\n", File.ReadAllText(props));
	}

	[Fact]
	public void ImagesAreOnlyCopiedIntoAMissingImagesFolder() {
		string dir = StartRunner.NewDataDir();
		Run(SignUp, dir);
		File.Delete(Path.Combine(dir, "Images/stage1_img.png"));
		// The Images folder still exists, so the deleted image is not copied again. Loading it
		// fails, yet the map still shows.
		string output = Run("wait 3\nshow [Panel] Map\n", dir);
		Assert.False(File.Exists(Path.Combine(dir, "Images/stage1_img.png")));
		Assert.Contains("ERROR: [ImageLoader] error fetching image from file://", output);
		Assert.Contains("Maple House", StartRunner.Screens(output)[0]);
	}
}

// Job 19's AssetBundleLoader in process: bundles asked for within one frame wait in its queue.
[Collection("statics")]
public class BundleRuleTests : IDisposable {
	/// <summary>
	/// Field initializers run before the constructor body, so these hold the values from before the
	/// swap.
	/// </summary>
	readonly string oldData = Environment.GetEnvironmentVariable("SMALLTHINGS_DATA");
	readonly JSObject oldDb = DataStorage.db;
	readonly string dir = StartRunner.NewDataDir();

	public BundleRuleTests() {
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", dir);
		DataStorage.db = new JSObject();   // no versions in the game world: every bundle is version 1
	}

	public void Dispose() {
		// Bundles are unloaded and a frame is run before the old state is restored. A null db
		// comes back as an empty JSObject.
		AySingleton<MMAssetBundleLoader>.instance.UnloadAll();
		AySingleton<MMAssetBundleLoader>.DestroyInstance();
		Host.Frame();
		DataStorage.db = oldDb ?? new JSObject();
		Environment.SetEnvironmentVariable("SMALLTHINGS_DATA", oldData);
	}

	[Fact]
	public void Job19_a_house_and_a_pinata_shelf_of_one_id_each_get_their_own_bundle() {
		foreach (string folder in new[] { "lantabex", "houses", "pinata_sets" }) {
			Directory.CreateDirectory(Path.Combine(dir, "Lantabex", folder));
			File.WriteAllText(Path.Combine(dir, "Lantabex", folder, (folder == "lantabex" ? "zw1" : "stage1") + ".unity3d"), folder + "_main: GameObject\n");
		}
		var got = new List<string>();
		MMAssetBundleLoader.Callback done = (bundle, type, id) => got.Add(type + " " + id + " " + bundle.mainAsset.name);
		MMAssetBundleLoader loader = AySingleton<MMAssetBundleLoader>.instance;
		// The expected result order matches the order of these requests.
		loader.GetBundle(MMAssetBundleLoader.AssetType.ZWONK, "zw1", done);   // loading; the two after it wait
		loader.GetBundle(MMAssetBundleLoader.AssetType.HOUSES, "stage1", done);
		loader.GetBundle(MMAssetBundleLoader.AssetType.PINATA_SHELF, "stage1", done);
		// Ten frames give the queue time to drain.
		for (int i = 0; i < 10; i++) Host.Frame();
		// Each asset type reads its own folder, so the same id "stage1" yields two different
		// bundles.
		Assert.Equal(new[] { "ZWONK zw1 lantabex_main", "HOUSES stage1 houses_main", "PINATA_SHELF stage1 pinata_sets_main" }, got);
	}
}
