/*
 * Energy that refills to upLimit once the local day of month differs from that of its last stamp,
 * and reports the seconds left until the next local midnight.
 */
using System;
using QuabeRex.Utils;

/// <summary>
/// 隔日体力模型，跨天刷新数据
/// </summary>
public class CrossDayEnergyModel : EnergyModel
{
    public CrossDayEnergyModel(FunctionType func) : base(func)
    {
        energyType = EnergyType.CrossDay;
    }

    public override int CurEnergy
    {
        get
        {
            return base.CurEnergy;
        }
        set
        {
            base.CurEnergy = value;
        }
    }

    protected override long Refresh()
    {
        long curStamp = (long)TimeUtil.GetUTCTimestamp();
        // A stamp later than now is treated as now.
        if (cdTimeStamp > curStamp)
        {
            cdTimeStamp = curStamp;
        }

        //触发跨天刷新
        if (TimeUtil.Timestamp2DateTimeLocal(cdTimeStamp).Day != DateTime.Now.Day)
        {
            // Refilling writes the field directly, so no change event or save flag is raised here.
            cdTimeStamp = curStamp;
            if (curEnergy < upLimit)
            {
                if (curEnergy < upLimit)
                {
                    TrackCoundDownRecover(upLimit - curEnergy);
                }
                curEnergy = upLimit;
            }
        }

        var endTime = TimeUtil.GetDayEnd(DateTime.Now).AddSeconds(1);
        
        return TimeUtil.DateTimeLocal2Timestamp(endTime) - curStamp;
    }
}
