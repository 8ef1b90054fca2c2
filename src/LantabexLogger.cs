/*
 * Static wrapper that passes each message unchanged to AyLog at the matching log level.
 */
using UnityEngine;


//  A wrapper for logging.
public static class LantabexLogger 
{
	public static void Log(string message)
	{
		AyLog.Log(message);
	}
	public static void LogWarning(string message)
	{
		AyLog.LogWarning(message);
	}
	public static void LogError (string message)
	{
		AyLog.LogError(message);
	}
}
