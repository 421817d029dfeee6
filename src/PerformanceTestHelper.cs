/*
 * Manual stopwatch with ten slots: StartCount stamps Time.realtimeSinceStartup into a slot,
 * EndCount returns the seconds since that stamp, and EndCountThenShowOnScreen shows the elapsed
 * time in the level top bar when it exceeds a limit.
 */
using UnityEngine;

public class PerformanceTestHelper
{
	static int maxLineNum = 10;

	float[] lines;

	private PerformanceTestHelper() {
		lines = new float[maxLineNum];
	}

	private static PerformanceTestHelper instance;
	public static PerformanceTestHelper Instance
	{
		get
		{
			if (instance == null) {
				instance = new PerformanceTestHelper();
			}
			return instance;
		}
	}

	public void StartCount(int index)
	{
		// Valid indices are 0–9, and any other index throws IndexOutOfRangeException.
		lines[index] = Time.realtimeSinceStartup;
	}
	
	public float EndCount(int index)
	{
		// A slot that was never started holds 0, so the result is the time since startup.
		return  Time.realtimeSinceStartup - lines[index];
	}
	
	public void EndCountThenShowOnScreen(int index, string str, float warningLimit = 0.00001f)
	{
		float consumeTime = Time.realtimeSinceStartup - lines[index];
		if(consumeTime > warningLimit)
			LevelTopBar.Current.ShowOnScreenInfo( str + ": " + consumeTime );
	}
}
