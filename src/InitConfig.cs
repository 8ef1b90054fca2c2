/*
 * On Awake, reads a one-line JSON file from the persistent data path. Each value under every
 * category of its "data" object is copied into AyPrefs, keyed by its inner key alone. A failure to
 * open or parse the file is logged and no prefs are written.
 */
using UnityEngine;
using System.IO;
using System;

/// <summary>
/// Handles local configuration
/// </summary>
public class InitConfig : MonoBehaviour
{

	void Awake()
	{
		ReadConfig("config");
	}

	void CheckConfig()
	{
	}

	void ReadConfig(string fileName = "config")
	{
		string filePath = Application.persistentDataPath + "/" + fileName + ".txt";
		string configJSON;

		StreamReader sr = null;
		JSObject config = null;
		AyLog.Log(filePath);
		try
		{
			sr = new StreamReader(filePath);
			// Only the first line is read, so the whole JSON must sit on one line.
			configJSON = sr.ReadLine();

			AyLog.Log(configJSON);

			config = JSObject.FromJSON(configJSON);

			sr.Close();
		}
		catch (Exception e)
		{
			AyLog.Log(e);
		}

		if (config != null)
		{
			AyLog.Log(config.ToString());
			foreach (string catKey in config["data"].GetKeys())
			{
				foreach (string shortKey in config["data"][catKey].GetKeys())
				{
					AyPrefs.SetObject(shortKey, config["data"][catKey].Get(shortKey));
				}
			}
		}
	}
}
