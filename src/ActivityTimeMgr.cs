/*
 * Holds a static table from FunctionType to TimeModel, where each TimeModel keeps a start time, a
 * duration and a countdown field. Get returns the stored model, or null when the type has none.
 */
using System.Collections.Generic;

public class TimeModel
{
    public long startTime;
    public int duration;
    public int countdown;

    public TimeModel(long start, int dur)
    {
        startTime = start;
        duration = dur;
    }

    /// <summary>
    /// Returns 0 and changes no state.
    /// </summary>
    public int Refresh()
    {
        
        return 0;
    }
}


public static class ActivityTimeMgr
{
    private static Dictionary<FunctionType, TimeModel> dic = new Dictionary<FunctionType, TimeModel>();
    public static TimeModel Get(FunctionType funcType)
    {
        TimeModel model = null;
        dic.TryGetValue(funcType, out model);
        return model;
    }

    public static void Set(FunctionType funcType, long startTime, int duration)
    {
        TimeModel model = null;
        if (!dic.TryGetValue(funcType, out model))
        {
            model = new TimeModel(startTime, duration);
        }
    }
}
