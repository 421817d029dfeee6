/*
 * Tracks the daily bonus countdown from a server-returned remaining time and reports when its
 * whole-day count changes. RefreshRemainderTime is meant to be polled, and GetDayIndexCurPeriod
 * maps the server value to a day of the bonus cycle.
 */
using UnityEngine;

public class DailyBonusModel
{
    private const int SECONDS_ONE_DAY = 86400;

    public bool hasReceivedToday = true;

    // 服务器返回的可领取时间戳
    public float succTimePoint;

    //服务器返回的可领取状态
    public bool succ;

    public int todayIndex;

    //服务器返回的 距离下次领取剩余时间
    public int remainderTimeInSecends;

    private int _remainderTimeInDays;

    private int _remainderTimeInDaysPre;
    public int remainderTimeInSecendsServerReturned;

    public int cycleIndex = 1;

    /// <summary>
    /// 刷新剩余时间
    /// </summary>
    /// <returns>下一天到来</returns>
    public bool RefreshRemainderTime()
    {
        if (todayIndex == 1 && !hasReceivedToday)
        {
            return false;
        }

        // Subtracts the time elapsed since succTimePoint, which is compared against
        // Time.realtimeSinceStartup and so has to be recorded on that clock.
        remainderTimeInSecends = remainderTimeInSecendsServerReturned - (int) (Time.realtimeSinceStartup - succTimePoint);

        _remainderTimeInDays = Mathf.FloorToInt(remainderTimeInSecends/(float) SECONDS_ONE_DAY);

        // 90000 s floors to 1 day and 86399 s to 0. The previous value starts at 0, so the first
        // call reports a change only when a full day or more remains.
        if (_remainderTimeInDays != _remainderTimeInDaysPre)
        {
            _remainderTimeInDaysPre = _remainderTimeInDays;
            return true;
        }
        return false;
    }

    /// <summary>
    /// 获得当前索引
    /// </summary>
    /// <returns></returns>
    public int GetDayIndexCurPeriod()
    {
        // Uses the unrefreshed server value with integer division: 7 items and 172800 s left give
        // 7 - 2 = 5.
        return DailyBonusConfig.Current.items.Count - remainderTimeInSecendsServerReturned/SECONDS_ONE_DAY;
    }
}
