/*
 * Times sections in whole milliseconds. Each Log or Stop adds the time since the last mark to a
 * running total and restarts the mark. Log prints that span, Stop prints the total, and Reset
 * clears both.
 */
using System;

public class Stopwatch
{
	int timedelta;
	DateTime t;

	public Stopwatch()
	{
		Start();
	}

	public void Start()
	{
		t = DateTime.Now;
	}

	public void Log(string msg = "", bool printDelta = true)
	{
		var now = DateTime.Now;
		// The cast truncates, so a span of 12.9 ms adds 12.
		var delta = (int)(now - t).TotalMilliseconds;
		timedelta += delta;

		t = now;

		AyLog.Log("[Stopwatch] " + (printDelta ? delta.ToString("0ms: ") : string.Empty) + msg);
	}

	public void Stop(string msg = "")
	{
		var now = DateTime.Now;
		var delta = (int)(now - t).TotalMilliseconds;
		timedelta += delta;

		t = now;

		AyLog.Log("[Stopwatch] " + timedelta.ToString("0ms: ") + msg);
	}

	public void Reset()
	{
		t = DateTime.Now;
		timedelta = 0;
	}
}
