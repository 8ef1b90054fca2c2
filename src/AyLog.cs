/*
 * Wraps Unity's Debug logging: Log and LogWarning print only while isDebugMode is true, LogError
 * always prints, and a log call that throws is replaced by a fixed message.
 */
using UnityEngine;

public class AyLog 
{
    public static bool isDebugMode = false;

	public static void Log(object message, Object context = null)
	{	
		if (isDebugMode)
		{
            try { Debug.Log(message, context); }
            catch { Debug.Log("failed to log message");  }
		}
	}
	
	public static void LogWarning(object message, Object context = null)
	{
		if (isDebugMode)
        {
            try { Debug.LogWarning(message, context); }
            catch { Debug.LogWarning("failed to log warning message"); }
		}
	}
	
	public static void LogError(object message, Object context = null)
	{
		try { Debug.LogError(message, context); }
        catch { Debug.LogError("failed to log error message"); }
	}
}
