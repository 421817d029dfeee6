/*
 * Tracks one player's energy: a capped count that refills one point per recovery interval, plus a
 * timed unlimited-energy mode, an ad-watch counter and a daily accept counter. JSON methods load
 * and save this state, with UpdateJson run first to drop keys an older data version left behind.
 * RecoverLife turns elapsed UTC seconds into refilled points or into spent unlimited time, and
 * AddEnergy, ReduceEnergy and FullEnergy route every change through the clamping Energy setter.
 * Unlimited time granted without notify is queued and applied later by ReSetUnLimtTime. For the
 * current user each change also marks data dirty, updates notifications and raises model events.
 */
using UnityEngine;
using System;
using QuabeRex.Utils;
using QuabeRex;

[Serializable]
public class EnergyStatus
{
    #region energy
    /// <summary>
    /// Only when true do setters mark user data dirty, refresh notifications, fire the energy model
    /// event and send tracking, so an EnergyStatus made with false stays silent.
    /// </summary>
    private bool _currUser;

    private SecurityInt _energy = new SecurityInt(0);
    private long _lastUnLimitEnergyTime;
    /// <summary>
    /// Seconds of unlimited time granted with notify off, waiting for ReSetUnLimtTime to move them
    /// into the remaining time.
    /// </summary>
    private int _needAddUnLimitEnergyTimes;
    /// <summary>
    /// Moment the queued unlimited seconds were granted; ReSetUnLimtTime can subtract the time
    /// elapsed since then.
    /// </summary>
    private double _needAddUnlimitEnergyTimeStamp;
    private SecurityInt _unLimitEnergyRemainTime = new SecurityInt(0);  //单位秒

    private long _lastEnergyTime;

    // 恢复体力值
    private int _offlineEnergyRecover = 0;

    // 当前时期可获得的体力值，用于消息推送
    public int lastEnergyCount = 0;

    #region AD_OPEN
    private int _watchedTimes = 0;
    /// <summary>
    /// AdWatchedTimes is base plus diff, so only the diff is saved and the base can be supplied
    /// separately.
    /// </summary>
    private int _watchedTimesBase = 0;
    private int _watchedTimesDiff = 0;
    private long _adTimeStamp = 0;
    #endregion

    private int _acceptCount = 0;
    

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        // Each new day clears the accept counter on GameManager's user object, not on whichever
        // instance registered.
        EventManager.RegisterEvent(TTEvent.OnNewDayStart.ToString(), delegate { GameManager.Instance.User.EnergyStatus.AcceptCount = 0; });
    }

    public static void UpdateJson(ref MTJSONObject curJson, int dataVersion)
    {
        // Data version 0 stored max values and the push count in the save; these are dropped
        // because the class now reads them from config or recomputes them.
        if (dataVersion == 0)
        {
            curJson.Remove("maxEnergy");
            curJson.Remove("maxEnergyTime");
            curJson.Remove("lastEnergyCount");
        }
    }

    // 1.从本地数据解析
    public void DeserializeFromJson(MTJSONObject curJson, bool sync)
    {
        // Every key falls back to the value already held, so a missing key leaves the current
        // value in place.
        Energy = curJson.GetInt("energy", Energy);
        LastEnergyTime = Convert.ToInt64(curJson.GetString("lastEnergyTime", LastEnergyTime.ToString()));
        UnLimitEnergyRemainTime = curJson.GetInt("unLimitEnergyRemainTime", UnLimitEnergyRemainTime);
        LastUnLimitEnergyTime = Convert.ToInt64(curJson.GetString("lastUnLimitEnergyTime", LastUnLimitEnergyTime.ToString()));
        var timeStamp = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
        // A saved timestamp later than now, such as from a changed device clock, is pulled back to
        // now; otherwise elapsed time stays clamped at zero and recovery stalls until the clock
        // catches up.
        if (timeStamp < LastUnLimitEnergyTime)
            LastUnLimitEnergyTime = timeStamp;
        if (timeStamp < LastEnergyTime)
            LastEnergyTime = timeStamp;
        AdWatchedTimesDiff = curJson.GetInt("watchedTimesDiff", AdWatchedTimesDiff);
        AdTimeStamp = curJson.GetLong("adsTimeStamp", AdTimeStamp);
        
        _needAddUnlimitEnergyTimeStamp = curJson.GetDouble("needAddUnlimitEnergyTimeStamp", _needAddUnlimitEnergyTimeStamp);
        _needAddUnLimitEnergyTimes = curJson.GetInt("needAddUnLimitEnergyTimes", _needAddUnLimitEnergyTimes);
    }

    public EnergyStatus(bool currUser)
    {
        _currUser = currUser;
        // Reset writes through the property setters, so _currUser must be set first to decide
        // whether they fire side effects.
        Reset();
    }

    // 序列化到json
    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        var json = MTJSONObject.CreateDict();
        json.Set("energy", _energy.Value);
        // Timestamps are saved as strings and read back with Convert.ToInt64.
        json.Set("lastEnergyTime", _lastEnergyTime.ToString());
        json.Set("unLimitEnergyRemainTime", _unLimitEnergyRemainTime.Value);
        json.Set("lastUnLimitEnergyTime", _lastUnLimitEnergyTime.ToString());
        json.Set("needAddUnlimitEnergyTimeStamp",_needAddUnlimitEnergyTimeStamp);
        json.Set("needAddUnLimitEnergyTimes",_needAddUnLimitEnergyTimes);
        json.Set("watchedTimesDiff", AdWatchedTimesDiff);
        json.Set("adsTimeStamp", AdTimeStamp);
        return json;
    }

    // 重置游戏数据
    public void Reset()
    {
        _offlineEnergyRecover = 0;
        lastEnergyCount = 0;
        Energy = 0;
        LastEnergyTime = 0;
        UnLimitEnergyRemainTime = 0;
        LastUnLimitEnergyTime = 0;
        _needAddUnLimitEnergyTimes = 0;
        _needAddUnlimitEnergyTimeStamp = 0;
        _watchedTimes = 0;
        // Setting diff to minus the base makes AdWatchedTimes read 0 whatever the base is.
        _watchedTimesDiff = -_watchedTimesBase;
        _adTimeStamp = 0;
        AcceptCount = 0;
    }
    #endregion

    // 当前体力值
    public int Energy
    {
        get { return _energy.Value; }
        set
        {
            // Fullness is sampled before the write so the setter can see the moment energy drops
            // from full.
            bool isFull = IsFull;
            int deltaEnergy = value - _energy.Value;
            // The stored value is clamped into 0..MaxEnergy; with a max of 5, setting 7 stores 5
            // and setting -2 stores 0.
            _energy.Value = (int)MathUtil.Between(0, MaxEnergy, value);
            // On leaving full, the recovery clock starts now and the countdown shows a whole
            // interval, because no time accrued while energy was full.
            if (isFull && isFull != IsFull)
            {
                LastEnergyTime = QuabeRex.Utils.TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
                lastEnergyCount = MaxEnergyTime;
            }
            if (_currUser)
            {
                NotificationManager.Instance.UpdateLifeNotification(this);
                GameManager.Instance.MarkUserDataIsDirty();
                ModelBinder.OnPropChanged(ModelPropKey.UserEnergy.ToString(), deltaEnergy);
            }
        }
    }

    public int OfflineEnergyRecover
    {
        get { return _offlineEnergyRecover; }
    }

    // 最近一次更新体力值的时间
    public long LastEnergyTime
    {
        get
        {
            return _lastEnergyTime;
        }
        set
        {
            _lastEnergyTime = value;
            if (_currUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    // 无限体力版剩余可游玩时间
    public int UnLimitEnergyRemainTime
    {
        get
        {
            // With no user or the UnLimitEnergy function closed, the getter reports 0 even if time
            // is stored, which also makes IsUnLimitEnergy false.
            if(GameManager.Instance.User == null)
            {
                return 0;
            }
            if(GameManager.Instance.User.FunctionStatus.IsOpen(FunctionType.UnLimitEnergy) == false)
            {
                return 0;
            }
            return _unLimitEnergyRemainTime.Value;
        }
        set
        {
            var deltaTime = value - _unLimitEnergyRemainTime.Value;
            // The stored value never goes below zero, and the change event fires whether or not
            // this is the current user.
            _unLimitEnergyRemainTime.Value = Math.Max(0, value);
            ModelBinder.OnPropChanged(ModelPropKey.OnUnLimitedEnergyChanged.ToString(), deltaTime);
        }
    }

    public long LastUnLimitEnergyTime
    {
        get
        {
            return _lastUnLimitEnergyTime;
        }
        set
        {
            _lastUnLimitEnergyTime = value;
        }
    }

    public int AcceptCount
    {
        get
        {
            return _acceptCount;
        }

        set
        {
            _acceptCount = value;
        }
    }

    // 充满体力值
    public int FullEnergy()
    {
        // Returns the amount asked for; AddEnergy clamps again to the max.
        int addEnergy = Math.Max(0, MaxEnergy - Energy);
        AddEnergy(addEnergy, EnergyGainType.Recharge);
        return addEnergy;
    }

    // 自动恢复体力（登陆和在线状态下）
    public void RecoverLife(bool login)
    {
        // Unlimited time only counts down while energy is full; since ReduceEnergy does nothing in
        // unlimited mode and granting unlimited time fills energy, it stays full for the whole
        // span.
        if (IsFull)  //体力满--> 判断是否有无限体力
        {
            if (UnLimitEnergyRemainTime > 0)
            {
                var nowTime = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
                var deltaTime = Math.Max(nowTime - LastUnLimitEnergyTime, 0);
                // The timestamp moves to now even when less than a second passed, so only
                // whole-second gaps between calls are deducted.
                LastUnLimitEnergyTime = nowTime;
                if (deltaTime >= 1)
                    UnLimitEnergyRemainTime -= (int)deltaTime;
                if (UnLimitEnergyRemainTime == 0)
                    Tracker.Instance.TrackCloseUnLimtEnergy();
            }
        }
        else  //不满自动恢复
        {
            var curTime = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
            var deltaTime = Math.Max(curTime - LastEnergyTime, 0);
            // The long division already floors; with an interval of 1800 s and 4000 s elapsed, 2
            // points recover and 400 s remain.
            var recoverCount = (int)(Math.Floor((double)(deltaTime / MaxEnergyTime))); //可恢复次数
            var remain = (int)(deltaTime % MaxEnergyTime);

            if (recoverCount > 0)  //满足恢复次数
            {
                // The clock is moved to now minus the leftover, 400 s in the example, so the
                // partial interval carries into the next call.
                LastEnergyTime = curTime - remain;  //相当于已经回复过了
                if (login)  //登陆中
                {
                    var prevEnergy = Energy;
                    AddEnergy(recoverCount, EnergyGainType.OffLine);
                    // Records the gain actually applied after clamping, for OfflineEnergyRecover
                    // to report after login.
                    _offlineEnergyRecover = Mathf.Max(Energy - prevEnergy, 0);
                }
                else  //非登陆 --> 游戏中切出或离线再回到程序
                {
                    AddEnergy(recoverCount, EnergyGainType.OnLine);
                }
            }

            var oldEnergy = lastEnergyCount;
            // Seconds until the next point, 1800 - 400 = 1400 in the example; the event fires only
            // when this value changes.
            lastEnergyCount = MaxEnergyTime - remain;
            if (oldEnergy != lastEnergyCount)
                ModelBinder.OnPropChanged(ModelPropKey.UserEnergy.ToString(), 0);
        }
    }

    // 增加体力值
    public void AddEnergy(int num, object trackInfo)
    {
        var lastEnergy = Energy;
        // The setter clamps, so the tracked delta below is the real change and can be smaller than
        // num.
        Energy += num;
        if (_currUser)
        {
            var delta = Energy - lastEnergy;
            // trackInfo must unbox to int, or these casts throw.
            GameManager.Instance.HolaverseHelper.GetEnergy((int)trackInfo, delta);
            Tracker.Instance.TrackGetEnergy(delta, (int)trackInfo);
        }
    }

    // 消耗体力值
    public void ReduceEnergy(int num)
    {
        // Unlimited mode makes energy spending a no-op.
        if (IsUnLimitEnergy)
            return;

        Energy -= num;
    }

    // 体力值满
    public bool IsFull
    {
        get
        {
            return Energy >= MaxEnergy;
        }
    }

    public int MaxEnergy
    {
        get
        {
            return CommonConfig.energyMax;
        }
    }

    public int MaxEnergyTime
    {
        get
        {
            return CommonConfig.recoverInterval;
        }
    }

    public bool IsUnLimitEnergy
    {
        get { return UnLimitEnergyRemainTime > 0; }
    }


    #region AD_OPEN
    public int AdWatchedTimes
    {
        get
        {
            // Reset sets diff to minus the base, so this reads 0 right after a Reset.
            return _watchedTimesBase + _watchedTimesDiff;
        }
    }

    public int AdWatchedTimeBase
    {
        get { return _watchedTimesBase; }
        set
        {
            _watchedTimesBase = value;
            if (_currUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public int AdWatchedTimesDiff
    {
        get { return _watchedTimesDiff; }
        set
        {
            _watchedTimesDiff = value;
            if (_currUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public long AdTimeStamp
    {
        get { return _adTimeStamp; }
        set
        {
            _adTimeStamp = value;
            if (_currUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }
    #endregion

    public void AddUnLimitTime(int minutes, object trackInfo, bool notify = true)
    {
        // Minutes are turned into seconds first; the remaining time and both queue fields are kept
        // in seconds.
        var seconds = minutes * 60;
        // Without a user or with the function closed nothing is granted, queued or tracked.
        if (GameManager.Instance.User == null)
        {
            return;
        }
        if (GameManager.Instance.User.FunctionStatus.IsOpen(FunctionType.UnLimitEnergy) == false)
        {
            return;
        }
        // Negative minutes subtract time and return early, so removals are not tracked.
        if (minutes < 0)
        {
            UnLimitEnergyRemainTime += seconds;
            UnLimitEnergyRemainTime = Math.Max(UnLimitEnergyRemainTime, 0);
            return;
        }
        else if (notify)
        {
            // Starting from zero begins a new span, sets its clock to now and fills energy; an
            // active span is only extended.
            if (UnLimitEnergyRemainTime == 0)
            {
                UnLimitEnergyRemainTime = seconds;
                LastUnLimitEnergyTime = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
                if (Energy < MaxEnergy)
                {
                    AddEnergy(MaxEnergy - Energy, EnergyGainType.InfiniteLife);
                }
            }
            else
            {
                UnLimitEnergyRemainTime += seconds;
            }
        }
        else
        {
            // With notify off the seconds are only queued with a timestamp; ReSetUnLimtTime
            // applies them later, and repeat grants add up while the timestamp moves to the latest
            // grant.
            _needAddUnLimitEnergyTimes += seconds;
            _needAddUnlimitEnergyTimeStamp = TimeUtil.GetUTCTimestamp();
        }
        Tracker.Instance.TrackGetUnLimitEnergy(seconds, (int)trackInfo);
    }

    public bool NeedShowUnLimitTimeTips()
    {
        // A queue of zero or less is cleared here, so a later apply starts from empty.
        if (_needAddUnLimitEnergyTimes <= 0)
        {
            _needAddUnlimitEnergyTimeStamp=0;
            _needAddUnLimitEnergyTimes=0;
            return false;
        }
        return true;
    }

    public void ReSetUnLimtTime(bool isReduceLastTime = false)   // 获得无限病
    {
        if (isReduceLastTime)
        {
            // Time already passed since queueing is removed from the grant: 600 s queued and 200 s
            // elapsed leaves 400 s to add, and 700 s elapsed empties the queue.
            var difTime = (TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds) - _needAddUnlimitEnergyTimeStamp);
            if (difTime > 0)
            {
                _needAddUnLimitEnergyTimes -= (int)difTime;
            }
        }
        if (_needAddUnLimitEnergyTimes<=0)
        {
            _needAddUnlimitEnergyTimeStamp=0;
            _needAddUnLimitEnergyTimes=0;
            return;
        }
        // The clock restarts now, so RecoverLife does not deduct the time spent waiting in the
        // queue.
        LastUnLimitEnergyTime = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);;
        if (Energy < MaxEnergy)
        {
            AddEnergy(MaxEnergy - Energy, EnergyGainType.InfiniteLife);
        }
        // The queued seconds are added to any active time, then the queue is cleared so the same
        // seconds cannot be applied twice.
        UnLimitEnergyRemainTime += _needAddUnLimitEnergyTimes;
        _needAddUnLimitEnergyTimes=0;
        _needAddUnlimitEnergyTimeStamp=0;
        ModelBinder.OnPropChanged(ModelPropKey.OnResetUnLimitedEnergy.ToString(), 0);
    }
}
