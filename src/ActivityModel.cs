/*
 * Tracks one timed activity as a countdown of seconds until its end, plus a flag for whether its
 * reward was claimed. Set starts the countdown when the start time changes, and each read of
 * Countdown lowers it by the time passed since the previous read. State turns that countdown into
 * one of the four ActivityState values. The serialize methods save and restore every field,
 * including the countdown and its last stamp.
 */
using QuabeRex.Utils;
using UnityEngine;

public enum ActivityState
{
    NotOpen,
    Opening,
    OverNoReward,
    Done
}

public class ActivityModel
{
    public FunctionType funcType;
    public long startTime;
    public int duration;
    public bool isUTCTime;

    private bool gotReward;
    /// <summary>
    /// Timestamp of the last countdown update; each Countdown read moves it to now.
    /// </summary>
    private long cdTimeStamp;
    private int countdown;

    public ActivityModel(FunctionType func)
    {
        funcType = func;
    }

    /// <summary>
    /// Only positive elapsed time is subtracted, so a clock moved backwards never adds time back,
    /// though the stamp still follows the clock.
    /// </summary>
    public int Countdown
    {
        get
        {
            var curStamp = isUTCTime ?
                (long)TimeUtil.GetUTCTimestamp()
                :
                TimeUtil.GetTimeStamp();
            
            var countVar = curStamp - cdTimeStamp;
            cdTimeStamp = curStamp;

            if (countVar > 0)
                countdown -= (int)countVar;
            return countdown;
        }
    }

    /// <summary>
    /// A countdown at or below duration means the start has passed, since countdown counts to start
    /// + duration. Example: start 1000, duration 600, now 900 gives countdown 700, so NotOpen; at
    /// now 1300 it is 300, so Opening. The inner checks read the field so time is advanced only
    /// once.
    /// </summary>
    public ActivityState State
    {
        get
        {
            if (Countdown <= duration)
            {
                if (countdown > 0)
                    return ActivityState.Opening;
                if (!gotReward)
                    return ActivityState.OverNoReward;
                return ActivityState.Done;
            }
            return ActivityState.NotOpen;
        }
    }

    public bool IsOpen
    {
        get
        {
            if (State == ActivityState.Opening)
                return true;
            return false;
        }
    }

    public ActivityModel Set(long start, int dur,bool utcTime)
    {
        // 时间发生变化
        if (start != startTime)
        {
            // A new start time begins a fresh round: the reward is unclaimed again and countdown
            // becomes seconds to the end. For example, start 1000, dur 600, now 1200 gives 400.
            // The same start keeps the running countdown even if duration changes.
            gotReward = false;
            cdTimeStamp = utcTime ? TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds) : TimeUtil.GetTimeStamp();
            countdown = (int)(start + dur - cdTimeStamp);
        }

        this.startTime = start;
        this.duration = dur;
        this.isUTCTime = utcTime;

        GameManager gameMgr = GameManager.Instance;
        if (gameMgr.User.currUser != null)
        {
            gameMgr.MarkUserDataIsDirty();
        }
        return this;
    }

    public void GotReward()
    {
        gotReward = true;
        GameManager gameMgr = GameManager.Instance;
        if (gameMgr.User.currUser != null)
        {
            gameMgr.MarkUserDataIsDirty();
        }
    }

    public ActivityModel DeserializeFromJson(MTJSONObject curJson)
    {
        // Each field falls back to its current value when its key is absent.
        funcType = (FunctionType)curJson.GetInt("funcType", (int)funcType);
        startTime = curJson.GetLong("startTime", startTime);
        duration = curJson.GetInt("duration", duration);
        gotReward = curJson.GetBool("gotReward", gotReward);
        cdTimeStamp = curJson.GetLong("cdTimeStamp", cdTimeStamp);
        countdown = curJson.GetInt("countdown", countdown);
        isUTCTime = curJson.GetBool("isUTCTime", isUTCTime);
        return this;
    }

    public MTJSONObject SerializeToJson()
    {
        MTJSONObject curJson = MTJSONObject.CreateDict();
        curJson.Set("funcType", (int)funcType);
        curJson.Set("startTime", startTime);
        curJson.Set("duration", duration);
        curJson.Set("gotReward", gotReward);
        curJson.Set("cdTimeStamp", cdTimeStamp);
        curJson.Set("countdown", countdown);
        curJson.Set("isUTCTime",isUTCTime);
        return curJson;
    }
}
