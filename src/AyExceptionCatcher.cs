/*
 * Sends Unity error, exception and assert log messages to a supplied delegate, tagged with an
 * instance id. For exceptions and asserts it also schedules an application quit unless
 * quitOnException is cleared.
 */
using UnityEngine;

public class AyExceptionCatcher
{
	public delegate void ExceptionReportingMethod(LogInfo crashInfo);

	public bool quitOnException = true;
	public bool alreadyQuit = false;

	private ExceptionReportingMethod exceptionReportingMethod;
	private string instanceId;

	public AyExceptionCatcher(ExceptionReportingMethod reportingMethod, string instanceId_)
	{
		exceptionReportingMethod = reportingMethod;

		Application.RegisterLogCallback(UnityLogHandler);

		instanceId = instanceId_;
	}

	void UnityLogHandler(string msg, string stack, LogType type)
	{
		if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
		{
			var log = LogInfo.Build(instanceId, type.ToString(), msg, stack);
			// A null delegate only skips reporting; the quit check below still runs.
			if (exceptionReportingMethod != null)
			{
				exceptionReportingMethod(log);
			}

			var quit = type == LogType.Assert || type == LogType.Exception;
			if (quit && quitOnException && !alreadyQuit)
			{
				AyUtil.CallNext(Application.Quit);
				// Setting the flag stops further exceptions, logged before the deferred quit runs,
				// from scheduling more quit calls.
				alreadyQuit = true;// for some reason the application is having a hard time quitting.. this didn't used to be so difficult..
			}
		}
	}
}
