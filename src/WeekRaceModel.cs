/*
 * Keeps a player's weekly race state in two serializable classes. WeekRaceStatusModel holds the
 * race identity, timing, level lists, scores, and the per-player flags and counters for ad-based
 * and level-based chances. It has a full Reset and a ResetLocalData that keeps the race identity
 * and scores. WeekRaceData tracks play and buy allowances, each as a base plus a diff; only the
 * diffs and two flags are saved. In WeekRaceData.AddPlayTime, play attempts also update the totals
 * on GameManager.Instance.User.WeekRaceStatus. Some setters mark user data dirty and some publish
 * changes through ModelBinder.OnPropChanged, so the chosen write path decides whether either
 * happens.
 */
using System;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;

[Serializable]
public class WeekRaceStatusModel
{
    /// <summary>
    /// Only some setters check this flag; several of the race-data setters below never mark
    /// anything dirty.
    /// </summary>
    bool _curUser;

    /// <summary>
    /// 内筒字段
    /// </summary>
    // 是否是第一次进入弹框
    private bool _isFirstEnterWeekRaceUI = false;
    // 是否是第一次检测本周比赛开始
    private bool _isFirstCheckedThisWeekRaceStart = false;
    // 是否是第一次检测上周比赛结束
    private bool _isFirstCheckedLastWeekRaceEnd = false;

    // 周次游戏总次数
    private int _totalPlayTimes = 0;
    // 周次游戏总可玩次数
    private int _totalCanPlayTimes = 0;
    // 周次记录看广告加5步的次数
    private int _watchAdGetAdd5StepCount = 0;

    /// <summary>
    /// Public field that none of the Reset, ResetLocalData, serialize or deserialize methods touch.
    /// </summary>
    public int rank;

    public bool IsFirstEnterWeekRaceUI
    {
        get
        {
            return _isFirstEnterWeekRaceUI;
        }

        set
        {
            // The three flag setters and the TotalPlayTimes and TotalCanPlayTimes setters only
            // store the value; they mark nothing dirty.
            _isFirstEnterWeekRaceUI = value;
        }
    }

    public bool IsFirstCheckedThisWeekRaceStart
    {
        get
        {
            return _isFirstCheckedThisWeekRaceStart;
        }

        set
        {
            _isFirstCheckedThisWeekRaceStart = value;
        }
    }

    public bool IsFirstCheckedLastWeekRaceEnd
    {
        get
        {
            return _isFirstCheckedLastWeekRaceEnd;
        }

        set
        {
            _isFirstCheckedLastWeekRaceEnd = value;
        }
    }

    public int TotalPlayTimes
    {
        get
        {
            return _totalPlayTimes;
        }

        set
        {
            _totalPlayTimes = value;
        }
    }

    public int TotalCanPlayTimes
    {
        get
        {
            return _totalCanPlayTimes;
        }

        set
        {
            _totalCanPlayTimes = value;
        }
    }

    public int WatchAdGetAdd5StepCount
    {
        get
        {
            return _watchAdGetAdd5StepCount;
        }
        set
        {
            // Reset, ResetLocalData and DeserializeFromJson all assign through this setter, so
            // each of them marks user data dirty for the current user.
            _watchAdGetAdd5StepCount = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// Leaves _curUser false, so no setter on this instance marks user data dirty.
    /// </summary>
    public WeekRaceStatusModel()
    {

    }

    public WeekRaceStatusModel(bool curUser)
    {
        _curUser = curUser;
    }
    /// <summary>
    /// 周赛期数ID
    /// </summary>
    int _id;
    public int ID
    {
        get
        {
            return _id;
        }

        set
        {
            _id = value;
        }
    }

    /// <summary>
    /// 周赛批次index
    /// </summary>
    int _cycleIndex;
    public int CycleIndex
    {
        get
        {
            return _cycleIndex;
        }

        set
        {
            _cycleIndex = value;
        }
    }
    

    /// <summary>
    /// 周赛开始时间的时间戳 单位为秒
    /// </summary>
    long _startTime;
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


    /// <summary>
    /// 周赛总持续时间 单位为秒
    /// </summary>
    int _duration;
    public int Duration
    {
        get
        {
            return _duration;
        }

        set
        {
            _duration = value;
        }
    }

    /// <summary>
    /// 当前关卡
    /// </summary>
    List<int> _levelIds = new List<int>();
    public List<int> LevelIds
    {
        get
        {
            // Returns the live list. Reset and DeserializeFromJson clear it in place, so any
            // caller holding it sees the change.
            return _levelIds;
        }

        set
        {
            _levelIds = value;
        }
    }

    /// <summary>
    /// 增加关卡
    /// </summary>
    List<int> _levelIdsNew = new List<int>();
    public List<int> LevelIdsNew
    {
        get
        {
            return _levelIdsNew;
        }

        set
        {
            _levelIdsNew = value;
        }
    }

    /// <summary>
    /// 最高分
    /// </summary>
    int _highestScore;
    public int HighestScore
    {
        get
        {
            return _highestScore;
        }

        set
        {
            _highestScore = value;
        }
    }

    /// <summary>
    /// 总积分
    /// </summary>
    int _totalScore;
    public int TotalScore
    {
        get
        {
            return _totalScore;
        }

        set
        {
            // The change is published only when the value actually differs: setting 10 over 10
            // raises nothing. Reset and DeserializeFromJson write _totalScore directly and raise
            // no event.
            if (_totalScore != value)
            {
                _totalScore = value;
                ModelBinder.OnPropChanged(ModelPropKey.OnWeekRaceTotalScoreChanged.ToString(), _totalScore);
            }            
        }
    }


    /// <summary>
    /// 已领取的排名奖励，领过的ID会填写在这里，可选过滤
    /// </summary>
    List<int> _rewardIdsClaimed = new List<int>();
    public List<int> RewardIdsClaimed
    {
        get
        {
            return _rewardIdsClaimed;
        }

        set
        {
            _rewardIdsClaimed = value;
        }
    }

    /// <summary>
    /// 是否已经领取了结束的奖励
    /// </summary>
    bool _endRewardIdClaimed;
    public bool EndRewardIdClaimed
    {
        get
        {
            return _endRewardIdClaimed;
        }
        set
        {
            _endRewardIdClaimed = value;
        }
    }
    /// <summary>
    /// 存储剩余时间计算的参考时间戳，用来计算周赛的剩余时间
    /// </summary>
    long _lastRefreshTime;
    public long LastRefreshTime
    {
        get
        {
            return _lastRefreshTime;
        }

        set
        {
            // Paired with RemainTime: both are set together by UpdateWeekRaceTimeParam. No method
            // in this class advances the countdown.
            _lastRefreshTime = value;
        }
    }

    //周赛重置，每次周赛的开始都需要把周赛数据重置为0
    long _lastResetTime;
    public long LastResetTime
    {
        get
        {
            return _lastResetTime;
        }
        set
        {
            // Saved and loaded, but neither Reset nor ResetLocalData changes it.
            _lastResetTime = value;
        }
    }


    /// <summary>
    /// 活动剩余时间 单位为秒
    /// </summary>
    long _remainTime;
    public long RemainTime
    {
        get
        {
            return _remainTime;
        }

        set
        {
            _remainTime = value;
        }
    }

    public string RemainTimeFormat
    {
        get
        {
            // Formatted anew from RemainTime on every read.
            return QuabeRex.Utils.TimeUtil.Format(RemainTime);
        }
    }


    /// <summary>
    /// 是否在展示周赛开始的宝箱
    /// </summary>
    bool _hasWeekRaceStartBoxShown;
    public bool HasWeekRaceStartBoxShown
    {
        get
        {
            return _hasWeekRaceStartBoxShown;
        }

        set
        {
            _hasWeekRaceStartBoxShown = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }


    /// <summary>
    /// 玩家获得看广告领机会的次数，每次用户看广告后+1
    /// </summary>
    int _chanceCountOfWatchAd;
    public int ChanceCountOfWatchAd
    {
        get
        {
            return _chanceCountOfWatchAd;
        }

        set
        {
            _chanceCountOfWatchAd = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// 玩家看广告获得的次数，还没有被消耗的
    /// </summary>
    int _numsOfWatchAdNotChangeYet;
    public int NumsOfWatchAdNotChangeYet
    {
        get
        {
            return _numsOfWatchAdNotChangeYet;
        }

        set
        {
            _numsOfWatchAdNotChangeYet = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// 玩家每次进入本页重置数值，达到一关通关的次数
    /// </summary>
    int _chanceCountOfPlayLevel;
    public int ChanceCountOfPlayLevel
    {
        get
        {
            return _chanceCountOfPlayLevel;
        }

        set
        {
            _chanceCountOfPlayLevel = value;
            if(_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    /// <summary>
    /// 玩家还没有被消耗的，游戏一关胜利获得的次数
    /// </summary>
    int _numsOfPlayLevelNotChangeYet;
    public int NumsOfPlayLevelNotChangeYet
    {
        get
        {
            return _numsOfPlayLevelNotChangeYet;
        }

        set
        {
            _numsOfPlayLevelNotChangeYet = value;
            if(_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    //第一次进周赛
    bool _isFirstEnterWeekRace;
    public bool IsFirstEnterWeekRace
    {
        get
        {
            return _isFirstEnterWeekRace;
        }

        set
        {
            _isFirstEnterWeekRace = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    bool _hasJoined;
    public bool HasJoined
    {
        get
        {
            return _hasJoined;
        }
        set
        {
            _hasJoined = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public void Reset()
    {
        // Clears everything tied to the current race: identity, timing, levels, scores, claims,
        // the countdown and the chance counters. _isFirstEnterWeekRace is set to true.
        // LastResetTime, rank, the two first-check flags and _isFirstEnterWeekRaceUI are left
        // unchanged. Most writes go straight to fields, so no score event fires, and only the
        // WatchAdGetAdd5StepCount setter marks data dirty.
        _id = 0;
        _cycleIndex = 0;
        _startTime = 0;
        _duration = 0;
        _levelIds.Clear();
        _levelIdsNew.Clear();
        _highestScore = 0;
        _totalScore = 0;
        _rewardIdsClaimed.Clear();
        _endRewardIdClaimed = false;
        _lastRefreshTime = 0;
        _remainTime = 0;
        _hasWeekRaceStartBoxShown = false;
        _numsOfWatchAdNotChangeYet = 0;
        _numsOfPlayLevelNotChangeYet = 0;
        _chanceCountOfWatchAd = 0;
        _chanceCountOfPlayLevel = 0;
        _isFirstEnterWeekRace = true;
        _hasJoined = false;
        TotalPlayTimes = 0;
        TotalCanPlayTimes = 0;
        WatchAdGetAdd5StepCount = 0;
    }

    // 周赛本地信息重置
    public void ResetLocalData()
    {
        // Leaves race identity, timing, levels and scores unchanged. Unlike Reset, it also clears
        // both first-check flags and sets _isFirstEnterWeekRaceUI to true.
        _hasWeekRaceStartBoxShown = false;
        _numsOfWatchAdNotChangeYet = 0;
        _numsOfPlayLevelNotChangeYet = 0;
        _chanceCountOfWatchAd = 0;
        _chanceCountOfPlayLevel = 0;
        _isFirstEnterWeekRace = true;
        _hasJoined = false;
        _isFirstCheckedThisWeekRaceStart = false;
        _isFirstCheckedLastWeekRaceEnd = false;
        _isFirstEnterWeekRaceUI = true;
        WatchAdGetAdd5StepCount = 0;
    }

    public void UpdateWeekRaceTimeParam(long lastRefreshTime , long remainTime)
    {
        // Sets both time values together and marks data dirty once. The separate RemainTime and
        // LastRefreshTime setters never mark dirty.
        _remainTime = remainTime;
        _lastRefreshTime = lastRefreshTime;

        if (_curUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public void DeserializeFromJson(MTJSONObject curJson, bool sync)
    {
        // Each read falls back to the current value, so a key absent from the JSON leaves the
        // field unchanged.
        _id = curJson.GetInt("weekRaceId", _id);
        _cycleIndex = curJson.GetInt("cycleIndex", _cycleIndex);
        _startTime = curJson.GetLong("startTime", _startTime);
        _duration = curJson.GetInt("duration", _duration);
        // The level list is rebuilt from scratch, reading each element as an int, so repeated
        // loads do not pile up entries.
        _levelIds.Clear();
        List<MTJSONObject> levelIdsList = curJson.Get("levelIds").list;
        for (int i = 0; i < levelIdsList.Count; i++)
        {
            _levelIds.Add(levelIdsList[i].i);
        }
        _highestScore = curJson.GetInt("highestScore", _highestScore);
        _totalScore = curJson.GetInt("totalScore", _totalScore);

        // The claimed list is emptied and not refilled, because SerializeToJson writes no key for
        // it. LevelIdsNew and EndRewardIdClaimed are neither written nor read.
        _rewardIdsClaimed.Clear();
        _lastRefreshTime = curJson.GetLong("lastRefreshTime", _lastRefreshTime);
        LastResetTime = curJson.GetLong("lastResetTime", LastResetTime);

        _remainTime = curJson.GetLong("remainTime", _remainTime);
        _hasWeekRaceStartBoxShown = curJson.GetBool("isWeekRaceStartBoxShown", _hasWeekRaceStartBoxShown);
        _chanceCountOfWatchAd = curJson.GetInt("chanceCountOfWatchAd", _chanceCountOfWatchAd);
        _numsOfWatchAdNotChangeYet = curJson.GetInt("numsOfWatchAdNotChangeYet", _numsOfWatchAdNotChangeYet);
        _chanceCountOfPlayLevel = curJson.GetInt("chanceCountOfPlayLevel", _chanceCountOfPlayLevel);
        _numsOfPlayLevelNotChangeYet = curJson.GetInt("numsOfPlayLevelNotChangeYet", _numsOfPlayLevelNotChangeYet);
        _isFirstEnterWeekRace = curJson.GetBool("isFirstEnterWeekRace", _isFirstEnterWeekRace);
        _hasJoined = curJson.GetBool("hasJoined", _hasJoined);
        // These go through setters; of them, only WatchAdGetAdd5StepCount marks user data dirty.
        IsFirstCheckedThisWeekRaceStart = curJson.GetBool("isFirstCheckedThisWeekRaceStart", IsFirstCheckedThisWeekRaceStart);
        // IsFirstCheckedLastWeekRaceEnd is stored under "isFirstCheckedThisWeekRaceEnd".
        // SerializeToJson uses the same key, so the two must change together.
        IsFirstCheckedLastWeekRaceEnd = curJson.GetBool("isFirstCheckedThisWeekRaceEnd", IsFirstCheckedLastWeekRaceEnd);
        TotalPlayTimes = curJson.GetInt("totalPlayTimes", TotalPlayTimes);
        TotalCanPlayTimes = curJson.GetInt("totalCanPlayTimes", TotalCanPlayTimes);
        WatchAdGetAdd5StepCount = curJson.GetInt("watchAdGetAdd5StepCount", WatchAdGetAdd5StepCount);
    }


    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        // The keys mirror DeserializeFromJson; the race ID goes under "weekRaceId", not "id".
        json.Add("weekRaceId", _id);
        json.Add("cycleIndex", _cycleIndex);

        json.Add("startTime", _startTime);
        json.Add("duration", _duration);
        MTJSONObject levelsList = MTJSONObject.CreateList();
        for (int i = 0; i < _levelIds.Count; i++)
        {
            levelsList.Add(_levelIds[i]);
        }
        json.Add("levelIds", levelsList);
        json.Add("highestScore", _highestScore);
        json.Add("totalScore", _totalScore);

        json.Add("lastRefreshTime", _lastRefreshTime);
        json.Add("lastResetTime", LastResetTime);
        //周赛从数据来看改为剩余时间
        json.Add("remainTime", _remainTime);
        json.Add("isWeekRaceStartBoxShown", _hasWeekRaceStartBoxShown);
        json.Add("chanceCountOfWatchAd", _chanceCountOfWatchAd);
        json.Add("numsOfWatchAdNotChangeYet", _numsOfWatchAdNotChangeYet);
        json.Add("chanceCountOfPlayLevel", _chanceCountOfPlayLevel);
        json.Add("numsOfPlayLevelNotChangeYet", _numsOfPlayLevelNotChangeYet);
        json.Add("isFirstEnterWeekRace", _isFirstEnterWeekRace);
        json.Add("hasJoined", _hasJoined);
        json.Add("isFirstCheckedThisWeekRaceStart", IsFirstCheckedThisWeekRaceStart);
        json.Add("isFirstCheckedThisWeekRaceEnd", IsFirstCheckedLastWeekRaceEnd);
        json.Add("totalPlayTimes", TotalPlayTimes);
        json.Add("totalCanPlayTimes", TotalCanPlayTimes);
        json.Add("watchAdGetAdd5StepCount", WatchAdGetAdd5StepCount);

        return json;
    }

    public override string ToString()
    {
        return string.Format("[WeekRaceStatusModel: IsFirstEnterWeekRaceUI={0}, IsFirstCheckedThisWeekRaceStart={1}, " +
            "IsFirstCheckedLastWeekRaceEnd={2}, TotalPlayTimes={3}, TotalCanPlayTimes={4}, WatchAdGetAdd5StepCount={5}, " +
            "ID={6}, CycleIndex={7}, StartTime={8}, Duration={9}, LevelIds={10}, " +
            "LevelIdsNew={11}, HighestScore={12}, TotalScore={13}, RewardIdsClaimed={14}, " +
            "EndRewardIdClaimed={15}, LastRefreshTime={16}, LastResetTime={17}, RemainTime={18}, " +
            "RemainTimeFormat={19}, HasWeekRaceStartBoxShown={20}, ChanceCountOfWatchAd={21}, NumsOfWatchAdNotChangeYet={22}, " +
            "ChanceCountOfPlayLevel={23}, NumsOfPlayLevelNotChangeYet={24}, IsFirstEnterWeekRace={25}, HasJoined={26}]",
            IsFirstEnterWeekRaceUI, IsFirstCheckedThisWeekRaceStart , 
            IsFirstCheckedLastWeekRaceEnd , TotalPlayTimes , TotalCanPlayTimes , WatchAdGetAdd5StepCount ,
            ID, CycleIndex, StartTime, Duration, LevelIds, 
            LevelIdsNew, HighestScore , TotalScore, RewardIdsClaimed, 
            EndRewardIdClaimed, LastRefreshTime, LastResetTime, RemainTime, 
            RemainTimeFormat, HasWeekRaceStartBoxShown, ChanceCountOfWatchAd, NumsOfWatchAdNotChangeYet, 
            ChanceCountOfPlayLevel, NumsOfPlayLevelNotChangeYet, IsFirstEnterWeekRace, HasJoined);
    }
}

/// <summary>
/// 周赛互动数据
/// </summary>
[Serializable]
public class WeekRaceData
{
    //玩家爬榜后是否回到自己区域
    bool _firstSurpassSelf;

    //玩家每天基础游戏次数来源玩法 
    int _playTimeBase;
    //每天玩家玩游戏时设置的记录值
    int _playTimesDiff;
    //玩家每天基础购买次数
    int _buyTimesBase;
    //玩家每天购买游戏记录
    int _buyTimesDiff;

    //上次周赛结束的名次
    int _lastEndRank;


    /// <summary>
    /// FirstSurpassSelf and the mutating methods check this flag. lastEndRank checks GameManager's
    /// user instead, and the play and buy setters check neither.
    /// </summary>
    bool _curUser; // 是否是当前用户
    public WeekRaceData(bool curUser)
    {
        _curUser = curUser;
    }

    public bool FirstSurpassSelf
    {
        get
        {
            return _firstSurpassSelf;
        }
        set
        {
            _firstSurpassSelf = value;
            if (_curUser)
            {
                GameManager.Instance.MarkUserDataIsDirty();
            }
        }
    }

    public int lastEndRank
    {
        get
        {
            return _lastEndRank;
        }

        set
        {
            // Data is marked dirty when GameManager's current User exists and reports currUser,
            // whatever this instance's _curUser says. A null User marks nothing.
            _lastEndRank = value;

            GameManager gm = GameManager.Instance;
            if (gm.User != null && gm.User.currUser)
            {
                gm.MarkUserDataIsDirty();
            }
        }
    }

    public int PlayTimesBase
    {
        get
        {
            return _playTimeBase;
        }
        set
        {
            _playTimeBase = value;
            // Publishes the new total, not the base. Example: base 3 with diff -1 sends 2.
            // PlayTimesDiff publishes in the same way.
            ModelBinder.OnPropChanged(ModelPropKey.OnWeekRacePlayTimeChanged.ToString(), PlayTimes);
        }
    }

    public int PlayTimesDiff
    {
        get
        {
            return _playTimesDiff;
        }
        set
        {
            _playTimesDiff = value;
            ModelBinder.OnPropChanged(ModelPropKey.OnWeekRacePlayTimeChanged.ToString(), PlayTimes);
        }
    }

    public int BuyTimesBase
    {
        get
        {
            return _buyTimesBase;
        }
        set
        {
            // The buy setters raise no event and mark nothing dirty. AddBuyTime and ResetBuyTime
            // mark data dirty after calling them.
            _buyTimesBase = value;
        }
    }

    public int BuyTimesDiff
    {
        get
        {
            return _buyTimesDiff;
        }
        set
        {
            _buyTimesDiff = value;
        }
    }


    public int PlayTimes
    {
        get
        {
            // Derived on each read. Only the diff is saved, so after a load the total is the saved
            // diff plus whatever base is already set.
            return PlayTimesBase + PlayTimesDiff;
        }
    }

    /// <summary>
    /// 购买游戏记录
    /// </summary>
    public int BuyTimes
    {
        get
        {
            return BuyTimesBase + BuyTimesDiff;
        }
    }

    public void Reset()
    {
        // Setting the diff to minus the base brings each total to 0. Example: a base of 5 gives a
        // diff of -5 and PlayTimes 0. Through the PlayTimesDiff setter, this publishes a play-time
        // change of 0.
        PlayTimesDiff = -PlayTimesBase;
        BuyTimesDiff = -BuyTimesBase;
        FirstSurpassSelf = false;
        // The FirstSurpassSelf setter has already marked data dirty for the current user, so this
        // call repeats the mark.
        if (_curUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public void Init()
    {
        // Same as Reset; base values are left as they are.
        Reset();
    }
    public void AddPlayTime(int num)
    {
        // The diff is changed before the sign check, so both branches below see the new total.
        PlayTimesDiff += num;
        // 这个num就是PlayTimeSource：1(reachStar),checkpoint级游玩,-1(normal)
        if (num > 0)
        {
            // The chance is credited to GameManager.Instance.User.WeekRaceStatus whatever this
            // instance's _curUser is.
            GameManager.Instance.User.WeekRaceStatus.TotalCanPlayTimes += num;
        }
        else
        {
            // Example of the clamp: base 0, diff 0 and num -1 would total -1, so the diff returns
            // to 0 and no play is counted in TotalPlayTimes.
            if (PlayTimesDiff + PlayTimesBase < 0)
            {
                PlayTimesDiff = -PlayTimesBase;
            }
            else
            {
                // Example of a counted play: base 2, diff 0 and num -1 leave PlayTimes at 1 and
                // add 1 to TotalPlayTimes. A num of 0 also lands here and adds 0.
                GameManager.Instance.User.WeekRaceStatus.TotalPlayTimes += Math.Abs(num);
            }
        }

        if (_curUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
        }
        
    }

    public void AddBuyTime(int num)
    {
        //玩家购买周赛游戏
        BuyTimesDiff += num;
        // The diff is held at minus the base or above, so the total never drops below zero. With
        // base 1, diff 0 and num -2, BuyTimes becomes 0. ResetBuyTime also makes the diff
        // negative to bring the total to zero.
        BuyTimesDiff = Math.Max(BuyTimesDiff, -BuyTimesBase);

        if (_curUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }
    /// <summary>
    /// Brings BuyTimes to 0 without touching the base or the play values. No event fires, because
    /// the buy setters publish nothing.
    /// </summary>
    public void ResetBuyTime()
    {
        //更新购买数据
        BuyTimesDiff = -BuyTimesBase;
        if (_curUser)
        {
            GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public void DeserializeFromJson(MTJSONObject curJson, bool sync)
    {
        // Only the two diffs and two flags are read; the bases are not. The PlayTimesDiff setter
        // publishes a play-time change, and the FirstSurpassSelf and lastEndRank setters may mark
        // data dirty during the load.
        PlayTimesDiff = curJson.GetInt("playTimesDiff", PlayTimesDiff);
        BuyTimesDiff = curJson.GetInt("buyTimesDiff", BuyTimesDiff);
        FirstSurpassSelf = curJson.GetBool("firstSurpassSelf", FirstSurpassSelf);
        lastEndRank = curJson.GetInt("lastEndRank", lastEndRank);
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject weekRaceData = MTJSONObject.CreateDict();
        // Writes the same four keys that DeserializeFromJson reads; the bases are not saved.
        weekRaceData.Add("playTimesDiff", PlayTimesDiff);
        weekRaceData.Add("buyTimesDiff", BuyTimesDiff);
        weekRaceData.Add("firstSurpassSelf", FirstSurpassSelf);
        weekRaceData.Add("lastEndRank", lastEndRank);
        return weekRaceData;
    }

    public override string ToString()
    {
        return string.Format("[WeekRaceData: FirstSurpassSelf={0}, PlayTimesBase={1}, PlayTimesDiff={2}, " +
            "BuyTimesBase={3}, BuyTimesDiff={4}, PlayTimes={5}, BuyTimes={6}]", 
            FirstSurpassSelf, PlayTimesBase, PlayTimesDiff, BuyTimesBase, BuyTimesDiff,PlayTimes, BuyTimes);
    }
}
