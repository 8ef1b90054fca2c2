/*
 * Copies bundled text files and textures into writable storage when the object wakes. Text files
 * go into a fixed profile folder with one subfolder per bundle, and a file already on disk is left
 * untouched. Images are PNG-encoded into an Images folder, but only when that folder does not
 * exist yet. Unused assets are unloaded at the end.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.IO;
public class ResourcesToPersistent : MonoBehaviour {

	[Serializable]
	public class Bundle {
		public string FolderName = string.Empty;
		public List<TextAsset> TextFiles = new List<TextAsset>();

	}

	public List<Bundle> BundleListAndroid = new List<Bundle>();
	public List<Bundle> BundleListIOS = new List<Bundle>();

	public List<Texture2D> ImageList = new List<Texture2D>();

	// Use this for initialization
	private void Awake () {

		// Every platform other than Android, the Windows editor included, falls back to the iOS
		// list.
		List<Bundle> bundles = Application.platform.Equals(RuntimePlatform.Android)? BundleListAndroid:BundleListIOS;

		if (bundles.Count > 0) {
			string targetFolder = string.Empty;
			// In the Windows editor, files go under the local application data folder instead of
			// the persistent data path.
			if (Application.platform.Equals(RuntimePlatform.WindowsEditor)) {
				targetFolder = System.Environment.GetFolderPath (System.Environment.SpecialFolder.LocalApplicationData);
			} else {
				targetFolder = Application.persistentDataPath;
			}
			
			string profileName = "Lantabex";
			
			foreach(Bundle bundle in bundles) {
				
				foreach (TextAsset textFile in bundle.TextFiles) {
					string folder = bundle.FolderName;

					// A failure on one file is logged, and the loop goes on with the next file.
					try {
						
						if (!Directory.Exists(targetFolder + "/" + profileName)) {
							Directory.CreateDirectory(targetFolder + "/" + profileName);
						}
						
						if (!Directory.Exists(targetFolder + "/" + profileName + "/" + folder)) {
							Directory.CreateDirectory(targetFolder + "/" + profileName + "/" + folder);
						}
						
						string newPathFile = targetFolder + "/" + profileName + "/" + folder + "/" + textFile.name;
						byte[] data = textFile.bytes;
						// A file already present keeps its content, even if the bundled asset has
						// changed since.
						if (!File.Exists(newPathFile)) {
							File.WriteAllBytes(newPathFile, data);
						}
						
					} catch {
						AyLog.LogError("couldn't save file " + textFile.name);
					}
				}
			}
		}  

		//loading up the images
		if(ImageList.Count > 0) {
			
			string targetFolder = string.Empty;
			if (Application.platform.Equals(RuntimePlatform.WindowsEditor)) {
				targetFolder = System.Environment.GetFolderPath (System.Environment.SpecialFolder.LocalApplicationData);
			} else {
				targetFolder = Application.persistentDataPath;
			}

			// The whole image pass depends on this folder: once Images exists, no image is written
			// again, even one newly added to the list.
			if (!Directory.Exists(targetFolder + "/Images")) {
				
				string profileName = "Images";
				
				if (!Directory.Exists(targetFolder + "/" + profileName)) {
					Directory.CreateDirectory(targetFolder + "/" + profileName);
				}
				
				foreach (Texture2D image in ImageList) {
					
					try {
						string newPathFile = targetFolder + "/" + profileName + "/" + image.name + ".png";
						// Encoding or writing errors are caught and logged per image, so the
						// remaining images are still saved.
						byte[] data = image.EncodeToPNG();
						File.WriteAllBytes(newPathFile, data);
						
					} catch (Exception ex){
						AyLog.LogError("couldn't save file " + image.name + " \n" + ex.Message);
					}
					
				}
			}
		} 
		Resources.UnloadUnusedAssets();
	}
}
