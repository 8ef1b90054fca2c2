/*
 * Loads PNG files kept under a root folder of the persistent data path into a material's main
 * texture, and saves such files there. SetMaterial runs the load as a coroutine on the singleton
 * and passes the result to an optional callback.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class ImageLoader<TImageType, TSubClass> : AySingleton<TSubClass>
	where TImageType : struct
	where TSubClass : ImageLoader<TImageType, TSubClass>
{

	public delegate void OnLoadDelegate(bool success);

	string baseUrl;
	string rootFolderName;

	Dictionary<TImageType, string> types = new Dictionary<TImageType, string>();

	protected ImageLoader(string baseUrl_, string rootFolderName_)
	{
		baseUrl = baseUrl_;
		rootFolderName = rootFolderName_;
	}

	public void SetMaterial(Material mat, string id, TImageType type, int width, int height, OnLoadDelegate del = null)
	{
		StartCoroutine(_setMaterial(mat, id, type, width, height, del));
	}

	/// <summary>
	/// Only the first key given for a type is kept; later calls for the same type are ignored.
	/// </summary>
	protected void AddType(TImageType type, string dbKey)
	{
		if (types.ContainsKey(type))
			return;

		types.Add(type, dbKey);
	}

	protected void RemoveType(TImageType type)
	{
		types.Remove(type);
	}

	IEnumerator _setMaterial(Material mat, string id, TImageType type, int width, int height, OnLoadDelegate del)
	{
		Texture2D tex = null;
		bool success = false;

		// For example, id "abc" reads "<persistentDataPath>/<rootFolderName>/abc.png".
		string url = id + ".png";

		WWW www = new WWW("file://" + Application.persistentDataPath + "/" + rootFolderName + "/" + url);

		yield return www;
		if (string.IsNullOrEmpty(www.error))
		{
			// An existing main texture is reused. Width and height only size a texture created
			// here, in RGBA32 format.
			if (mat.mainTexture == null)
			{
				tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
				mat.SetTexture("_MainTex", tex);
			}
			www.LoadImageIntoTexture(mat.mainTexture as Texture2D);
			success = true;
		}
		else
		{
			AyLog.LogError("[ImageLoader] error fetching image from " + www.url);
		}

		// The callback gets false when the file could not be read, so callers can tell a missing
		// image from a loaded one.
		if (del != null)
			del(success);

		del = null;
	}

	public void SaveTexture(string url, byte[] tex)
	{
		FileInfo fi = new FileInfo(Application.persistentDataPath + "/" + rootFolderName + "/" + url);
		// This creates every missing folder on the path, so saving the first file into a new root
		// folder works.
		fi.Directory.Create();
		File.WriteAllBytes(fi.FullName, tex);
	}
}
