/*
 * Tracks a timed level activity announced by the game server. RefreshActivity requests the
 * activity info, and RequestCallBack turns the reply or the error into a call to
 * SetCurrentActivity. SetCurrentActivity loads the local config, stores the time window and the
 * refresh interval, and either keeps the stored activity or starts a new one. While the activity
 * is active, Update rebuilds the fake rank at random intervals kept in the user's LpaStatus.
 * Clearing the last level stores a time-based diamond reward, which goes to the rank when the
 * activity ends or the player leaves the rank. Init must run first because it creates the timer
 * and the rank.
 */
using System;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

public class InstanceZoneActivityHelper : Singleton<InstanceZoneActivityHelper>
{
    public static string instanceZoneName = "FiveLevels";
    public static int instanceZoneId = 1;
    /// <summary>
    /// Server return code that RequestCallBack treats as no running activity.
    /// </summary>
    public static readonly int noActivityMark = -11;
    public const string onResLoadingCmd = "OnInstanceZoneActivityResLoading";
    private bool _resourceLoading;
    private bool _resourceLoaded;
    /// <summary>
    /// Bounds for the random gap between rank refreshes, in the same unit as the timestamps they
    /// are added to; both are set by SetCurrentActivity.
    /// </summary>
    private int minInterval = 0;
    private int maxInterval = 0;
    private long startTime = 0;
    private int duration = 0;
    private bool _active = false;
    /// <summary>
    /// True while a server request is pending; it blocks further requests and makes IsActive false.
    /// </summary>
    private bool _isConnecting = false;
    private CommonServerTimer _timer;
    private LevelActivityFakeRank _rank;

    private LPAConf _currentConf = null;
    private int _autoShowLevel = 0;

    /// <summary>
    /// Limits the automatic refresh started from HasOpen to one per instance.
    /// </summary>
    private bool _hasRefreshActivity = false;
    public InstanceZoneActivityHelper()
    {
        
    }

    
    public CommonServerTimer Timer
    {
        get { return _timer; }
    }
    
    public LevelActivityFakeRank Rank
    {
        get { return _rank; }
    }
    
    private LevelsPlayActivityStatus lpaStatus
    {
        get { return GameManager.Instance.User.LpaStatus; }
    }

    public LPAConf CurrentConf
    {
        get { return _currentConf; }
    }

    public List<int> CurrentLevelList
    {
        get
        {
            return _currentConf.levels;
        }
    }

    public int AutoShowLevel
    {
        get
        {
            return _autoShowLevel;
        }
        set
        {
            _autoShowLevel = value;
        }
    }

    public bool isActivityValid
    {
        get { return _active; }
    }

    public bool IsActive
    {
        get { return _active && !_isConnecting; }
    }

    /// <summary>
    /// Ready when the asset bundle named after the Activity function type, in lower case with ".ab"
    /// appended, has no missing assets.
    /// </summary>
    public bool IsResReady()
    {
        return !AssetBundleManager.Instance.HasMissingAssets(true, new string[] { FunctionType.Activity.ToString().ToLower() + ".ab" });
    }

    /// <summary>
    /// Checks, in order, that a config exists for the stored id, that resources are ready, that a
    /// conf is loaded and not fully cleared without repeat, and then the time window. Reading this
    /// property overwrites startTime from the user status and can start a server refresh.
    /// </summary>
    public bool HasOpen {
        get 
        {
            if (!LevelPlayActivityConfig.Current.confs.ContainsKey(lpaStatus.ActivityID))
            {
                return false;
            }

            if (!IsResReady())
            {
                return false;
            }
            // Closed once every level of a conf that cannot repeat has been cleared.
            if (CurrentConf == null || (lpaStatus.CurMaxLevel == CurrentConf.levels.Count && !CurrentConf.canRepeat))
            {
                return false;
            }
            else
            {
                startTime = GameManager.Instance.User.LpaStatus.StartTime;
                long nowSeconds = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
                // The window includes both ends, startTime and startTime + duration.
                if (nowSeconds >= startTime && nowSeconds <= startTime+duration)
                {
                    if (!_active && lpaStatus.GetRemainTime() > 0 && !_hasRefreshActivity)
                    {
                        //还不是活动刷新了但正处于活动时间内，自动刷新一次
                        _hasRefreshActivity = true;
                        RefreshActivity();
                    }
                    return true;
                }
                else if(nowSeconds < startTime)//活动还未开始
                {
                    return false;
                }
                else
                {
                    //取消掉了“活动期间已经通关则不再允许开启”
                    return true;
                }
            }
        }
    }

    /// <summary>
    /// Also registers a listener that marks resources as loaded once the loading event reports 100
    /// percent.
    /// </summary>
    public void Init()
    {
        _timer = new CommonServerTimer();
        _rank = new LevelActivityFakeRank();
        _active = false;
        _autoShowLevel = 0;
        _isConnecting = false;

        EventManager.RegisterEvent<int>(onResLoadingCmd, (percent) => {
            if (percent == 100)
            {
                _resourceLoaded = true;
            }
        });
    }

    public void RefreshActivity()
    {

        // At most one request runs at a time; RequestCallBack clears the flag.
        if (_isConnecting)
        {
            Debug.LogWarning("isConnecting!!!");
            return;
        }
        Debug.Log(Time.frameCount + "RefreshActivity active:" + _active);

        _isConnecting = true;
        GameServerHelper.Instance.GetLevelActivityInfo(RequestCallBack);
    }

    /// <summary>
    /// Unknown ids are ignored. After a failed connection, the activity is kept only if its conf
    /// does not need the network. A start time that differs from the stored one, or a stored id of
    /// 0, means a new activity: the stored info is replaced and the old activity is closed with its
    /// time reward paid. The new activity starts only if now lies inside its window.
    /// </summary>
    public void SetCurrentActivity(int id, long activityStartTime, int activityDuration, int min, int max, long currentTime, bool connectSucc)
    {
        if (!InitConf(id))
        {
            Debug.LogWarning("Cant find levelactivity id:" + id);
            return;
        }
        if (!connectSucc && CurrentConf.needNetwork)
        {
            return;
        }
        startTime = activityStartTime;
        duration = activityDuration;
        minInterval = min;
        maxInterval = max;
        _timer.RefreshTime(currentTime);

        if (lpaStatus.CurrentActivityStartTime != startTime || lpaStatus.ActivityID == 0)
        {
            lpaStatus.SetActivityInfo(id, startTime, duration, minInterval, maxInterval);
            DeactiveAndGiveLeftTimeward();
            //检测是否为下一个活动,包括刚开始和活动开启中。
            long now = TimeUtil.GetTimeStamp();
            if (now >= startTime && now <= startTime + duration)
            {
                NewActivityBegin();
                _active = true;
            }
        }
        else
        {
            //未结束
            _active = true;
        }
    }

    /// <summary>
    /// Clears the current conf first, so a failed lookup leaves it null; a successful one also
    /// overwrites the static zone name and id.
    /// </summary>
    private bool InitConf(int id)
    {
        _currentConf = null;
        LPAConf conf;
        if (LevelPlayActivityConfig.Current.confs.TryGetValue(id, out conf))
        {
            _currentConf = conf;
            instanceZoneName = conf.zoneName;
            instanceZoneId = conf.zoneId;
            return true;
        }
        return false;
    }

    private void RequestCallBack(int ret, GameServerRequestItem requstItem, MTJSONObject res)
    {
        // Cleared before any other check so that a later refresh is possible even when the reply
        // is an error.
        _isConnecting = false;
        if (this == null)
            return;
        if (ret != 0)
        {
            Debug.LogWarning("LevelActivity ret:" + ret);
            if (ret == noActivityMark)
            {
                DeactiveAndGiveLeftTimeward();
                lpaStatus.ResetActivityInfo();
            }
            else
            {
                // Other errors fall back to the stored activity as an offline call with current
                // time -1. If the stored id has no config, the activity is closed once its time is
                // up or HasOpen is false.
                _timer.RefreshTime(-1);
                if (LevelPlayActivityConfig.Current.confs.ContainsKey(lpaStatus.ActivityID))
                {
                    SetCurrentActivity(lpaStatus.ActivityID,lpaStatus.StartTime,lpaStatus.Duration,lpaStatus.MinInterval,lpaStatus.MaxInterval,-1,false);
                }
                else if(lpaStatus.GetRemainTime() == 0 || !HasOpen)
                {
                    DeactiveAndGiveLeftTimeward();
                }
            }

            return;
        }
        int actId = res.GetInt("id", 0);
        long actStartTime = res.GetLong("startTime", 0);
        int actDuration = res.GetInt("duration", 0);
        int actMin = res.GetInt("minRandTime", 0);
        int actMax = res.GetInt("maxRandTime", 0);
        long curTime = res.GetLong("curTime", 0);
        // The server start time is shifted by the local time zone offset in seconds before it is
        // stored.
        actStartTime += Convert.ToInt64(TimeUtil.GetLocalTimeZoneSeconds());
        SetCurrentActivity(actId, actStartTime, actDuration, actMin, actMax, curTime, true);
    }

    /// <summary>
    /// The rank keeps the reward only when it is positive.
    /// </summary>
    void DeactiveAndGiveLeftTimeward()
    {
        _active = false;
        _rank.SettleTimeReward(lpaStatus.TimeReward);
    }

    //获得下次刷新时间 s
    public int GetRemainingRfreshTime()
    {
        return (int)(lpaStatus.NextTimeRefresh - TimeUtil.GetTimeStamp());
    }

    /// <summary>
    /// A remaining time of zero or less also closes the activity and is reported as 0.
    /// </summary>
    public int GetRemainingTime() {
        int remainingTime = (int)lpaStatus.GetRemainTime();
        if (remainingTime <= 0)
        {
            DeactiveAndGiveLeftTimeward();
            remainingTime = 0;
        }
        return remainingTime;
    }

    /// <summary>
    /// Recording this start time lets later server replies with the same start be treated as the
    /// same activity.
    /// </summary>
    public void NewActivityBegin()
    {
        lpaStatus.Reset();
        lpaStatus.CurrentActivityStartTime = startTime;
        _rank.RefreshRank();
        SetNextRefresh();
    }

    /// <summary>
    /// Logic levels are 1-based positions in the conf's level list. For a list 101, 205, 307, conf
    /// level 205 gives 2 and logic level 3 gives 307; a value not found gives -1.
    /// </summary>
    public int GetLogicLevel(int confLevel)
    {
        for (int i = 0; i < _currentConf.levels.Count; i++)
        {
            if (_currentConf.levels[i] == confLevel)
            {
                return i+1;
            }
        }

        return -1;
    }

    public int GetConfLevel(int logicLevel)
    {
        int confIndex = logicLevel - 1;
        if(confIndex >= 0 && confIndex < _currentConf.levels.Count)
        {
            return _currentConf.levels[confIndex];
        }

        return -1;
    }

 

    void Update()
    {
        if (IsActive)
        {
            long now = TimeUtil.GetTimeStamp();
            long next = lpaStatus.NextTimeRefresh;
            // A NextTimeRefresh of 0 or less means no refresh is scheduled.
            if (next > 0 && now > next)
            {
                _rank.RefreshRank();
                SetNextRefresh();
            }
        }
    }

    /// <summary>
    /// Schedules the next rank refresh a random gap from minInterval to maxInterval ahead. It
    /// returns that gap cut to the time left in the activity window, never below 0; a gap of 600
    /// with 240 left returns 240.
    /// </summary>
    public int SetNextRefresh()
    {
        int addTime = UnityEngine.Random.Range(minInterval, maxInterval + 1);
        long now = TimeUtil.GetTimeStamp();
        int maxReward = Mathf.Max(0, (int)Mathf.Min(addTime, startTime + duration - now));
        lpaStatus.NextTimeRefresh = now + addTime;
        Debug.Log("SetNextTimeRefersh :" + lpaStatus.NextTimeRefresh + " diff:" + addTime + " rewardSeconds:" + maxReward);
        return maxReward;
    }  

    public void OnInstanceLevelFinished(int levelId)
    {
        int newLevel = InstanceZoneActivityHelper.Instance.GetLogicLevel(levelId);
        // A level missing from the conf gives -1 and leaves the stored maximum unchanged.
        lpaStatus.CurMaxLevel = Mathf.Max(lpaStatus.CurMaxLevel, newLevel);
        if (lpaStatus.CurMaxLevel == _currentConf.levels.Count)
        {
            OnPlayerWin();
        }
    }

    /// <summary>
    /// The returned seconds are turned into whole minutes, rounded down but at least 1 when any
    /// seconds remain: 90 gives 1, 30 gives 1 and 0 gives 0. The reward is those minutes times
    /// diamondsPerMinute, and then the rank is refreshed with the player's uid added.
    /// </summary>
    void OnPlayerWin()
    {
        int maxRewardSec = SetNextRefresh();
        TimeSpan t = new TimeSpan(0,0, maxRewardSec);
        int maxReward = (int)t.TotalMinutes;
        
        if (maxRewardSec > 0)
        {
            maxReward = Mathf.Max(1, maxReward);
        }
        lpaStatus.TimeReward = maxReward * CurrentConf.diamondsPerMinute;
        _rank.RefreshRank(true);
    }

    void OnApplicationPause(bool pauseStatus)
    {
        //只在回到前台时做一次更新处理即可，切到后台期间不需要处理
        if (!pauseStatus)
        {
            RefreshActivity();
        }
    }
}
