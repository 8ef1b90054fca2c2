/*
 * Static build settings: server addresses read from the SMALLTHINGS_SERVER environment variable
 * with a fixed fallback, plus fixed asset and image URLs and build flags.
 */
using UnityEngine;

public class Config {
	public static readonly string url = System.Environment.GetEnvironmentVariable("SMALLTHINGS_SERVER") ?? "https://api.example";
	/// <summary>
	/// cf_url and login_url read the same variable, so setting it moves the game-world files and
	/// account creation to that server too.
	/// </summary>
	public static readonly string cf_url = System.Environment.GetEnvironmentVariable("SMALLTHINGS_SERVER") ?? "https://api.example";
	public static readonly string login_url = (System.Environment.GetEnvironmentVariable("SMALLTHINGS_SERVER") ?? "https://api.example") + "/create_account.json";
	public static readonly string forum_url = "http://forum.example";
	public static readonly string website_url = "http://qa.example";
	public static readonly bool production = true; // false if url is dev url
	
	public static readonly bool isOfflineBuild = true;
	public static readonly string assetbundle_url = "http://qa.example/assetbundles/android/";
	public static readonly string images_url = "http://qa.example/images/";
	public static readonly string sandbox = "no";

	public static readonly string bundleVersion = "1.1.1";
}
