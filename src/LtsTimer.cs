/*
 * Tracks the running offer's start and duration against a server clock. UpdateTimer stores a UTC
 * second count with the current Time.realtimeSinceStartup, and RealTimeUtc extrapolates from that
 * pair, so time advances between syncs without reading the device clock. Init sets the offer start
 * and limit, and Reset sets all four fields to -1.
 */
using System;
using UnityEngine;

public class LtsTimer
{
	long _lastLtsItemStartTime;
	int _lastLtsItemTimeLimit;
	float _realTimeStart;
	long _realTimeSeconds;

	public LtsTimer()
	{
		Reset ();
	}

	public void Reset()
	{
		_realTimeStart = -1;
		_realTimeSeconds = -1;
		_lastLtsItemStartTime = -1;
		_lastLtsItemTimeLimit = -1;
	}
	
	public void Init(long lastStart, int lastLimit)
	{
		_lastLtsItemStartTime = lastStart;
		_lastLtsItemTimeLimit = lastLimit;

	}

    public void UpdateTimer(long realTimeInSeconds)
    {
        _realTimeSeconds = realTimeInSeconds;
        _realTimeStart = Time.realtimeSinceStartup;
    }
	
    public long RealTimeUtc
	{
		get
		{
            // For example, a sync at 1000 followed by 12.7 s of play returns 1012, because the
            // cast drops the fraction.
            return _realTimeSeconds + (long)(Time.realtimeSinceStartup - _realTimeStart);
		}
	}
    public DateTime RealTimeLocal()
    {

        System.DateTime dateTime0 = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        System.DateTime time = dateTime0.AddSeconds(RealTimeUtc).ToLocalTime();

        return time;
    }

    public int GetRemainingTime ()
	{
        long timeIntervalSinceStart = RealTimeUtc - _lastLtsItemStartTime;

        // With a limit of 3600, a start of 1000 and now at 1500, 3100 s remain; after expiry the
        // value turns negative.
        int remainingTime = (int)(_lastLtsItemTimeLimit - timeIntervalSinceStart);

        return remainingTime;
	}
}
