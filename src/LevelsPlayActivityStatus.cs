/*
 * Holds one player's state for a level-play activity: progress flags, reward and refresh values,
 * placeholder head image strings, and the activity's timing (start, duration, remaining time). The
 * remaining time is a countdown that is reduced by the time elapsed since _lastRefreshRemainTime.
 * It is not recomputed from StartTime + Duration, except when SetActivityInfo is called with
 * isReset true. GetRemainTime advances the countdown while the game runs.
 * CorrectionActivityTimeFromJson advances it once after a load, and clears the timing if the
 * stored activity ID is not in LevelPlayActivityConfig.Current.confs. SerializeToJson and
 * DeserializeFromJson read and write the same keys, so they must be changed together.
 */
using System.Collections.Generic;
using System;
using QuabeRex.Utils;
using UnityEngine;

[Serializable]
public class LevelsPlayActivityStatus
{
    /// <summary>
    /// When this is true, the per-player setters call GameManager.Instance.MarkUserDataIsDirty().
    /// The activity-timing setters (StartTime through LastRefreshRemainTime) never check it.
    /// </summary>
    bool _curUser;
    /// <summary>
    /// 玩家历史最高关卡
    /// </summary>
    int _curMaxLevel;
    // 当前活动的开始时间，判断时间的时候使用
    long _currentActivityStartTime;
    // 分钟
    int _timeReward;
    // 下次刷新时间
    long _nextTimeRefresh;
    // 后台供提供的虚假头像 网址
    List<string> _fakedHeadSprites;

    // 玩家是否点击过第一个关卡
    bool _hasPlayerClickedFirstLevel;
    // 玩家是否显示过，活动开幕的介绍弹框
    bool _hasActivityIntroBoxShown;

	/// <summary>
	/// 活动开始时间
	/// </summary>
	long _startTime;
	/// <summary>
	/// 活动持续时间
	/// </summary>
	int _duration;
	/// <summary>
	/// 最小倍率
	/// </summary>
	int _minInterval;
	/// <summary>
	/// 最大倍率
	/// </summary>
	int _maxInterval;
	/// <summary>
	/// 活动ID
	/// </summary>
	int _activityID;
	/// <summary>
	/// Timestamp at which _remainTime was last brought up to date. Both countdown paths subtract
	/// the time between this value and now, then move this value to now.
	/// </summary>
	long _lastRefreshRemainTime;
	/// <summary>
	/// Countdown kept at zero or above by the RemainTime setter and by GetRemainTime.
	/// </summary>
	long _remainTime;

    public LevelsPlayActivityStatus(bool curUser)
    {
        _curUser = curUser;
        // The list is created here so that Reset's Clear and the Add calls in DeserializeFromJson
        // always have a list to work on.
        _fakedHeadSprites = new List<string>();
    }

    public int CurMaxLevel
    {
        get
        {
            return _curMaxLevel;
        }
        set
        {
            // Each per-player setter from here to CurrentActivityStartTime stores the value first
            // and then marks user data dirty, but only for the current user.
            _curMaxLevel = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public int TimeReward
    {
        get
        {
            return _timeReward;
        }
        set
        {
            _timeReward = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public long NextTimeRefresh
    {
        get
        {
            return _nextTimeRefresh;
        }
        set
        {
            _nextTimeRefresh = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public List<string> PlayerHeadId
    {
        get
        {
            // Returns the live list. Adding to it or removing from it marks nothing dirty; only
            // assigning a new list through the setter does.
            return _fakedHeadSprites;
        }
        set
        {
            _fakedHeadSprites = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// 已弃用，因为第一次点击关卡点不需要弹出介绍框了
    /// </summary>
    [Obsolete("已弃用，因为第一次点击关卡点不需要弹出介绍框了")]
    public bool HasPlayerClickedFirstLevel
    {
        get
        {
            return _hasPlayerClickedFirstLevel;
        }
        set
        {
            _hasPlayerClickedFirstLevel = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public bool HasActivityIntroBoxShown
    {
        get
        {
            return _hasActivityIntroBoxShown;
        }
        set
        {
            _hasActivityIntroBoxShown = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public long CurrentActivityStartTime
    {
        get
        {
            return _currentActivityStartTime;
        }
        set
        {
            _currentActivityStartTime = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

	public long StartTime
	{
		get
		{
			return _startTime;
		}
		set
		{
			_startTime = value;
		}
	}

	public int Duration
	{
		get
		{
			return _duration;
		}
		set
		{
			// Negative values become 0. SetActivityInfo and ResetActivityInfo write _duration
			// directly and do not pass through this clamp.
			_duration = Math.Max(value, 0);
		}
	}

	public int MinInterval
	{
		get
		{
			return _minInterval;
		}
		set
		{
			_minInterval = value;
		}
	}
	public int MaxInterval
	{
		get
		{
			return _maxInterval;
		}
		set
		{
			_maxInterval = value;
		}
	}
	public int ActivityID
	{
		get
		{
			return _activityID;
		}
		set
		{
			_activityID = value;
		}
	}
	public long LastRefreshRemainTime
	{
		get
		{
			return _lastRefreshRemainTime;
		}
		set
		{
			_lastRefreshRemainTime = value;
		}
	}


	/// <summary>
	/// 活动剩余时间
	/// </summary>
	public long GetRemainTime()
	{
		// Example: with _remainTime 400, LastRefreshRemainTime 1200 and a current time of 1250,
		// the running branch below subtracts 50 and returns 350, and 1250 becomes the new
		// reference.
		long curTimestamp = TimeUtil.GetTimeStamp(true);
		// Before the start, the countdown is frozen. Only the reference moves to now, so the
		// waiting time is not subtracted once the activity begins.
		if (curTimestamp < StartTime)
		{
			LastRefreshRemainTime = curTimestamp;
			return _remainTime;
		}
		// The comparison is strict, so at exactly StartTime + Duration the call still falls
		// through and subtracts. This branch leaves all fields unchanged.
		if (curTimestamp > StartTime + Duration)
		{
			return 0;
		}

		long runningInterval = (curTimestamp - LastRefreshRemainTime);
		LastRefreshRemainTime = curTimestamp;
		// A negative interval (the clock moved backwards) subtracts nothing, but the reference has
		// already been moved to now.
		if (runningInterval > 0)
		{
			_remainTime -= runningInterval;
		}
		
		_remainTime = Math.Max(_remainTime, 0);
		return _remainTime;
	}

	/// <summary>
	/// Private, write-only access to the countdown; negative values are clamped to 0.
	/// </summary>
	long RemainTime
	{
		set
		{
			_remainTime = Math.Max(value, 0);
		}
	}

    /// <summary>
    /// Clears only per-player progress, using -1 for the refresh, activity-start and reward values.
    /// Activity timing is left to ResetActivityInfo. Fields are written directly, so nothing is
    /// marked dirty.
    /// </summary>
    public void Reset()
    {
        _curMaxLevel = 0;
        _nextTimeRefresh = -1;
        _fakedHeadSprites.Clear();
        _currentActivityStartTime = -1;
        _hasPlayerClickedFirstLevel = false;
        _hasActivityIntroBoxShown = false;
        _timeReward = -1;
    }

	public void SetActivityInfo(int id, long startTime, int duration, int minInterval, int maxInterval,
        bool isReset = true)
	{
		_startTime = startTime;
		_activityID = id;
		_duration = duration;
		_minInterval = minInterval;
		_maxInterval = maxInterval;

		// The reference is set to now even when isReset is false, so the next GetRemainTime only
		// counts time from this call onward.
		_lastRefreshRemainTime = TimeUtil.GetTimeStamp(true);

		// 就算是到点了，也不是说这个数据到点就刷新，还是要根据服务器下发的数据刷新
		long curTimestamp = TimeUtil.GetTimeStamp(true);

        //点击进入游戏也会调用该方法，重新计算剩余时间，会读出错误的时间数据，
        //进入游戏的参数是false，不运行if中的语句,通信也会调用该方法,
        //因为通信获得过来的剩余时间是准确的,参数为true，运行if中的代码
        if (isReset)
		{
			// Example: with startTime 1000 and duration 600, a current time of 1200 gives 400, a
			// time of 900 gives the full 600, and a time of 1600 or later gives 0.
			if (curTimestamp >= startTime && curTimestamp < startTime + duration)
			{
				RemainTime = (startTime + duration) - curTimestamp;
			}
			//活动还没有开始			
			else if (curTimestamp < startTime)
			{
				RemainTime = duration;
			}
			else
			{
				RemainTime = 0;
			}
		}
		
	}

	/// <summary>
	/// 活动结束后，重置活动数据
	/// </summary>
	public void ResetActivityInfo()
	{
		// After this, StartTime and Duration are both 0, so GetRemainTime returns 0 for any
		// current timestamp above 0.
		_startTime = 0;
		_activityID = 0;
		_duration = 0;
		_minInterval = 0;
		_maxInterval = 0;
		_lastRefreshRemainTime = 0;
		_remainTime = 0;
	}

    #region 序列化反序列化到本地存储

    public void DeserializeFromJson(MTJSONObject curJson, bool sync)
    {
        // The per-player values are assigned to fields directly, so loading them marks nothing
        // dirty. Each default is the current value, so a missing key keeps what is already there.
        _nextTimeRefresh = curJson.GetLong("nextTimeRefresh", NextTimeRefresh);
        _currentActivityStartTime = curJson.GetLong("currentActvityStartTime", CurrentActivityStartTime);
        _curMaxLevel = curJson.GetInt("maxLevel", CurMaxLevel);
        _hasPlayerClickedFirstLevel = curJson.GetBool("hasClickedFirstLevel", HasPlayerClickedFirstLevel);
        _hasActivityIntroBoxShown = curJson.GetBool("introShown", HasActivityIntroBoxShown);
        _timeReward = curJson.GetInt("timeRewardMinute", TimeReward);

		// These go through the setters, so Duration and RemainTime are clamped to zero or above.
		StartTime = curJson.GetLong("startTime", StartTime);
		Duration = curJson.GetInt("duration", Duration);
		MinInterval = curJson.GetInt("minInterval", MinInterval);
		MaxInterval = curJson.GetInt("maxInterval", MaxInterval);
		ActivityID = curJson.GetInt("activityID", ActivityID);
		LastRefreshRemainTime = curJson.GetLong("lastRefreshRemainTime", LastRefreshRemainTime);
		RemainTime = curJson.GetLong("remainTime", _remainTime);

		// This must come after every activity field has been read, because it decides from
		// ActivityID, StartTime, Duration, LastRefreshRemainTime and _remainTime.
		CorrectionActivityTimeFromJson();
        
        List<MTJSONObject> playerList = curJson.Get("playerList").list;

        // When the list is null, the head strings stay as they are; otherwise each element's
        // string value is appended.
        if (playerList != null)
        {
            for (int i = 0; i < playerList.Count; i++)
            {
                _fakedHeadSprites.Add(playerList[i].s);
            }
        }
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        // The keys, including the spelling "currentActvityStartTime", must match those read in
        // DeserializeFromJson, or saved values stop loading.
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Set("nextTimeRefresh", _nextTimeRefresh);
        json.Set("currentActvityStartTime", _currentActivityStartTime);
        json.Set("maxLevel", _curMaxLevel);
        json.Set("hasClickedFirstLevel", _hasPlayerClickedFirstLevel);
        json.Set("introShown", _hasActivityIntroBoxShown);
        json.Set("timeRewardMinute", _timeReward);

		json.Set("startTime", _startTime);
		json.Set("duration", _duration);
		json.Set("minInterval", _minInterval);
		json.Set("maxInterval", _maxInterval);
		json.Set("activityID", _activityID);
		json.Set("lastRefreshRemainTime", _lastRefreshRemainTime);
		json.Set("remainTime", _remainTime);
		MTJSONObject headArray = MTJSONObject.CreateList();

        for (int i = 0; i < _fakedHeadSprites.Count; i++)
        {
            headArray.Add(_fakedHeadSprites[i]);
        }
        
        json.Set("playerList", headArray);
        return json;
    }

    public override string ToString()
    {
        return string.Format("[LevelsPlayActivityStatus: CurMaxLevel={0}, NextTimeRefresh={1}, PlayerHeadId={2}, " +
            "HasPlayerClickedFirstLevel={3}, HasActivityIntroBoxShown={4}, CurrentActivityStartTime={5} " +
            "startTime={6} remainTime={7} lastRefreshRemainTime={8}]",
            CurMaxLevel, NextTimeRefresh, PlayerHeadId, 
            HasPlayerClickedFirstLevel, HasActivityIntroBoxShown, CurrentActivityStartTime, 
            StartTime, _remainTime, LastRefreshRemainTime);
    }

    private void CorrectionActivityTimeFromJson()
    {
        // An activity ID missing from the config clears all timing fields, so the other checks
        // below never see a stale activity.
        if (!LevelPlayActivityConfig.Current.confs.ContainsKey(ActivityID))
        {
            ResetActivityInfo();
            return;
        }
        long curTimestamp = TimeUtil.GetTimeStamp(true);
        Debug.Log("<color=green> current time : " + curTimestamp +
            ", lastRefreshTime : " + LastRefreshRemainTime + "</color>");
        //上次保存时间 还在进入时间之前 恢复数据
        //大于startTime <duration
        //在进入时间之前，还没有进入下一部，无需矫正
        if (curTimestamp < StartTime)
        {
            // Before the start, a positive saved countdown is kept unchanged; a countdown of zero
            // or less clears the activity.
            if (_remainTime <= 0)
            {
                ResetActivityInfo();
            }
        }
        //在活动期间
        else if (curTimestamp >= StartTime && curTimestamp < StartTime + Duration)
        {
            if (_remainTime > 0)
            {
                // A saved reference later than now is only pulled back to now, and nothing is
                // subtracted.
                if (LastRefreshRemainTime > curTimestamp)
                {
                    LastRefreshRemainTime = curTimestamp;
                }
                else
                {
                    // Example: a saved _remainTime of 500 with LastRefreshRemainTime 2000 and a
                    // current time of 2300 becomes 200. Had 600 passed instead, the setter would
                    // clamp the result to 0 without clearing the activity.
                    RemainTime = _remainTime - (curTimestamp - LastRefreshRemainTime);
                    LastRefreshRemainTime = curTimestamp;
                }
            }
            else
            {
                ResetActivityInfo();
            }
        }
        //超过活动期间
        else
        {
            ResetActivityInfo();
        }
    }
    #endregion
}
