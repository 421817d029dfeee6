/*
 * Energy that regains one point for each full cd seconds, counted in UTC seconds from cdTimeStamp,
 * up to upLimit.
 */
using QuabeRex.Utils;
using UnityEngine;

/// <summary>
/// 倒计时能量
/// </summary>
public class CountdownEnergyModel : EnergyModel
{
    public CountdownEnergyModel(FunctionType func) : base(func)
    {
        energyType = EnergyType.Countdown;
    }

    public override int CurEnergy
    {
        get
        {
            return base.CurEnergy;
        }
        set
        {
            // Spending from a full bar restarts the interval at that moment, so time spent full
            // does not count toward the next point.
            if (value < upLimit && curEnergy == upLimit)
            {
                long curStamp = (long)TimeUtil.GetUTCTimestamp();
                if (curStamp > cdTimeStamp)
                {
                    cdTimeStamp = curStamp;
                }
            }
            base.CurEnergy = value;
        }
    }

    protected override long Refresh()
    {
        long curStamp = (long)TimeUtil.GetUTCTimestamp();
        
        // 作弊更改时间处理
        if (cdTimeStamp - curStamp > cdPunish)
        {
            cdTimeStamp = curStamp + cdPunish;
        }
        int cdVal = (int)(curStamp - cdTimeStamp);
        int nextVal;
        //大于间隔时间恢复掉间隔整数的时间
        if (cdVal > cd)
        {
            // Whole intervals become energy and the remainder is kept. With cd 300 and 700
            // elapsed, energy rises by 2, the stamp moves to now - 100, and 200 is left.
            int subVal = cdVal%cd;
            cdTimeStamp = curStamp - subVal;

            if (curEnergy < upLimit)
            {
                int old = curEnergy;
                curEnergy = Mathf.Min(curEnergy + cdVal/cd, upLimit);

                if (curEnergy > old)
                {
                    TrackCoundDownRecover(curEnergy - old);
                }
            }
            // This returns the time left in the current interval.
            nextVal = cd - subVal;
        }
        else
            nextVal = cd - cdVal;

        if (curEnergy == upLimit)
        {
            nextVal = 0;
        }
        return nextVal;
    }
}
