/*
 * Tracks and saves one player's progress in a dice board activity: board position, laps, materials
 * and cakes, prison and level states, preset dice groups, and rewards owed when an activity ends.
 * GetRandomStep spends a die, using a free die before energy. It then takes the next value from
 * the current preset dice group, moves the token with wrap-around, and calls EndMove to apply the
 * square it lands on. Material squares feed a running total, and that total turns into cake
 * rewards once it reaches a requirement that is computed lazily. DeserializeFromActivityData and
 * IsOpen follow the activity's lifecycle, storing rewards owed in lastAwardDic for
 * GainActivityAward to pay out. SerializeToJson and DeserializeFromJson save and restore the
 * persistent fields under matching keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;

/// <summary>
/// 这个数据用于保存一个状态而已
/// </summary>
public class MonopolyDataModel
{
    /// <summary>
    /// Kinds of board squares. EndMove switches on these to decide what landing on a square does.
    /// Length comes after the real kinds and serves as a count.
    /// </summary>
    public enum ChessType
    {
        /// <summary>
        /// start
        /// </summary>
        go,
        /// <summary>
        /// 蛋糕材料1
        /// </summary>
        material1,
        /// <summary>
        /// 蛋糕材料2
        /// </summary>
        material2,
        level,
        popcornBox,
        /// <summary>
        /// 礼包
        /// </summary>
        gift,
        /// <summary>
        /// 额外的骰子
        /// </summary>
        dice,
        popcornBomb,
        Length
    }

    /// <summary>
    /// Play phases. Normal lets the player roll with GetRandomStep, Prison sends rolls through
    /// GetPrisonDiceNum, and Level waits for PassLevel.
    /// </summary>
    public enum MonopolyState
    {
        Init,
        Normal,
        Prison,
        Level,
    }

    /// <summary>
    /// Selects the pool of preset dice groups that RandomCycle draws from. New is used only on a
    /// fresh start, where loop and step are both 0.
    /// </summary>
    public enum RandomCycleType
    {
        New = 1,
        Normal
    }

    /// <summary>
    /// Stage of the level rotation advanced by GetRandomLevel. It starts at 1, the same as
    /// RandomCycleType.
    /// </summary>
    public enum RandomLevelType
    {
        New = 1,
        Easy,
        Hard
    }

    public const int DiceMaxValue = 6;
    /// <summary>
    /// Number of squares on the board. A position at or past this value wraps back and counts as
    /// one more lap.
    /// </summary>
    public const int MaxChessNum = 16;
    private bool _isNew = true;

    private bool _inMonopolyUI;
    private List<SystemAwardItem> _currentChessAwards;
    private List<SystemAwardItem> _currentCakeAwards;

    /// <summary>
    /// Session-only counters. SerializeToJson does not write these, so a reload does not restore
    /// them.
    /// </summary>
    public int thisTimeUseDiceNum;
    public long thisTimeEnterUIStartTime;
    public bool disableDiceUpdate;

    private int _activityID;
    /// <summary>
    /// Maps an activity ID to the diamond amount still owed for that ended activity.
    /// GainActivityAward pays an entry out and then removes it.
    /// </summary>
    private Dictionary<int, int> _lastAwardDic;
    private MonopolyState _currentState;
    private bool _isFromBombToPrison;
    private bool _hasFreeDice;
    private RandomCycleType _cycleType = RandomCycleType.New;
    private RandomLevelType _levelType = RandomLevelType.New;
    /// <summary>
    /// Index of the next value inside the current dice group. RandomCycle resets it to 0.
    /// </summary>
    private int _step;
    private int _loop;
    private int _cakeNum;
    private int _materialNum;
    private int _currentCakeNeedMaterial;

    /// <summary>
    /// IDs of dice groups already drawn. RandomCycle leaves these out of the Normal pool until the
    /// list is cleared.
    /// </summary>
    private List<string> _hasRandomCycle;
    private int _randomCycleCount;
    private string _currentRandomCycle;
    private int _currentRandomLevel;
    public bool _needPlayLevelCompleteEffect;
    /// <summary>
    /// Number of prison rolls made during the current stay in prison. It is reset on entering and
    /// on leaving prison.
    /// </summary>
    private int _diceCounter;

    private int _prisonTime;

    private int _currentPos;

    private long _lastVideoTime;
    private int _hasPlayVideoTime;

    private ActivityModel _activityModel;
    private EnergyModel _energyModel;
    /// <summary>
    /// Energy count last seen. GetHP reports any rise above it as dice gained over time, so paths
    /// that set energy directly also update this value.
    /// </summary>
    private int _lastDiceNum;
    /// <summary>
    /// Seconds timestamp of the last popup. NeedPopUpBox allows one popup per day.
    /// </summary>
    private long _lastPopupBoxTime = 0;

    public bool IsActive { get { return true; } }

    public bool isInMonopolyUI
    {
        get { return _inMonopolyUI; }
        set { _inMonopolyUI = value; }
    }

    public List<SystemAwardItem> currentChessAwards
    {
        get
        {
            if (_currentChessAwards == null)
            {
                _currentChessAwards = new List<SystemAwardItem>();
            }
            return _currentChessAwards;
        }
    }

    public List<SystemAwardItem> currentCakeAwards
    {
        get
        {
            if (_currentCakeAwards == null)
            {
                _currentCakeAwards = new List<SystemAwardItem>();
            }
            return _currentCakeAwards;
        }
    }

    /// <summary>
    /// Maps the cake for the current count, or the previous one when last is true, to an icon
    /// number. Unknown icon names fall back to 1. The count wraps over the cake config length: with
    /// 3 entries and _cakeNum 7, it becomes 7-3-3 = 1.
    /// </summary>
    public int GetCurrentCakeIconIndex(bool last)
    {
        int itemCount = MonopolyCakeConfig.Instance.items.Count;
        int cakeCount = last ? _cakeNum - 1 : _cakeNum;
        while (cakeCount >= itemCount)
        {
            cakeCount -= itemCount;
        }
        switch (MonopolyCakeConfig.Instance.items[cakeCount].cakeIcon)
        {
            case "Cake1":
                return 1;
            case "Cake2":
                return 2;
            case "Cake3":
                return 3;
            default:
                return 1;
        }
    }

    public int ActivityID { get { return _activityID; } }

    public Dictionary<int, int> lastAwardDic
    {
        get
        {
            if (_lastAwardDic == null)
            {
                _lastAwardDic = new Dictionary<int, int>();
            }
            return _lastAwardDic;
        }
    }

    public bool IsNew
    {
        get { return _isNew; }
        set { _isNew = value; }
    }
    public MonopolyState CurrentState
    {
        get { return _currentState; }
        set { _currentState = value; }
    }

    public bool IsFromBombToPrison
    {
        get { return _isFromBombToPrison; }
    }
    public bool HasFreeDice
    {
        get { return _hasFreeDice; }
        set { _hasFreeDice = value; }
    }

    public List<string> hasRandomCycle
    {
        get
        {
            if (_hasRandomCycle == null)
            {
                _hasRandomCycle = new List<string>();
            }
            return _hasRandomCycle;
        }
        set
        {
            _hasRandomCycle = value;
        }
    }

    public int RandomCycleCount { get { return _randomCycleCount; } }

    public string CurrentRandomDiceGroupID { get { return _currentRandomCycle; } }

    public RandomCycleType CycleType
    {
        get { return _cycleType; }
        set { _cycleType = value; }
    }
    public RandomLevelType LevelType
    {
        get { return _levelType; }
        set { _levelType = value; }
    }
    public int CurrentRandomLevel { get { return _currentRandomLevel; } }
    public bool NeedPlayLevelCompleteEffect { get { return _needPlayLevelCompleteEffect; } }
    public int PrisonDiceCounter { get { return _diceCounter; } }
    public int PrisonTime { get { return _prisonTime; } }

    public int CurrentLoop { get { return _loop; } }

    public int MaterialNum { get { return _materialNum; } }
    public int CurrentCakeNeedMaterialNum
    {
        get
        {
            // A value of 0 means "not computed yet". Init and a fresh load with no saved value
            // both leave it at 0, so the requirement is recomputed on first read.
            if (_currentCakeNeedMaterial == 0)
            {
                GenerateCakeMaterialNum();
            }
            return _currentCakeNeedMaterial;
        }
    }

    /// <summary>
    /// Computes how many materials the current cake needs. It takes the ratio of this lap's scaled
    /// material yield to the base yield and multiplies it by the common factor and the cake's own
    /// materialNum. Example: material squares of 2 and 3, loop 1 and increase 1 give (3+4)/5 = 1.4;
    /// with a factor of 2 and materialNum 10, the result is (int)28 = 28.
    /// </summary>
    private void GenerateCakeMaterialNum()
    {
        int totalMaterialNum = 0;
        int chessMaterialNum = 0;
        // Reads the first MaxChessNum entries of the board config, so that config must have at
        // least that many items.
        for (int i = 0; i < MaxChessNum; i++)
        {
            if (MonoPolyFigConfig.Instance.items[i].type == ChessType.material1
                    || MonoPolyFigConfig.Instance.items[i].type == ChessType.material2)
            {
                // The lap count here is read through the global user's monopolyModel, not through
                // this instance's _loop field.
                totalMaterialNum += MonoPolyFigConfig.Instance.items[i].result + (Singleton<GameManager>.Instance.User.monopolyModel.CurrentLoop * MonopolyCommonConfig.monopolyIncrease);
                chessMaterialNum += MonoPolyFigConfig.Instance.items[i].result;
            }
        }
        int needCakeNum = _cakeNum / MonopolyCakeConfig.Instance.items.Count;
        int cakeMaterialNum = MonopolyCakeConfig.Instance.items[GetCakeIndex()].materialNum;
        _currentCakeNeedMaterial = (int)(((float)totalMaterialNum / (float)chessMaterialNum) * MonopolyCommonConfig.monopolyCakeMaterial * cakeMaterialNum);
        DebugEx.Log("MPL", "当前蛋糕所需的材料数量：" + _currentCakeNeedMaterial, Color.green);
    }

    public int Pos { get { return _currentPos; } }

    public long lastVideoTime
    {
        get
        {
            return _lastVideoTime;
        }
        set
        {
            _lastVideoTime = value;
        }
    }

    public int HasPlayVideoTime
    {
        // Daily counter: when lastVideoTime does not fall on today, the count reads as 0 and is
        // stored as 0.
        get
        {
            if (!TimeUtil.IsToday(_lastVideoTime))
            {
                _hasPlayVideoTime = 0;
            }
            return _hasPlayVideoTime;
        }
        set
        {
            _hasPlayVideoTime = value;
        }
    }

    public ActivityModel activityModel
    {
        get
        {
            if (_activityModel == null)
            {
                _activityModel = ActivityMgr.Get(FunctionType.Monopoly);
            }
            return _activityModel;
        }
    }

    /// <summary>
    /// Fetched lazily and cached. If no energy record exists yet, one is created with FreeDice as
    /// the starting energy and the recover interval times 3600 as the countdown, and that initial
    /// grant is tracked.
    /// </summary>
    public EnergyModel energyModel
    {
        get
        {
            if (_energyModel == null)
            {
                _energyModel = EnergyMgr.Get(FunctionType.Monopoly);
                if (_energyModel == null)
                {
                    EnergyMgr.Set(FunctionType.Monopoly, MonopolyController.adConfig.FreeDice, MonopolyCommonConfig.monopolyDiceRecoverInterval * 3600, true, EnergyType.Countdown, 0);
                    _energyModel = EnergyMgr.Get(FunctionType.Monopoly);
                    Tracker.Instance.TrackGotDice(ActivityID, MonopolyController.adConfig.FreeDice, TrackMonopolyDiceGainSource.Init);
                }
            }
            if (_energyModel == null)
            {
                DebugEx.Log("MPL", "Monopoly's energyModel is null", Color.red);
            }
            return _energyModel;
        }
    }

    /// <summary>
    /// Restores the fields written by SerializeToJson, using the stated defaults for missing keys.
    /// A null object leaves all state untouched. hasRandomCycle is appended to rather than
    /// replaced, and lastAwardDic only gains keys it does not already hold.
    /// </summary>
    public void DeserializeFromJson(MTJSONObject curJson, bool sync)
    {
        if (curJson != null)
        {
            _currentState = (MonopolyState)curJson.GetInt("currentState");
            _activityID = curJson.GetInt("activityID");
            _isNew = curJson.GetBool("isNew", true);
            _isFromBombToPrison = curJson.GetBool("isFromBombToPrison", false);
            _hasFreeDice = curJson.GetBool("hasFreeDice", false);
            _step = curJson.GetInt("step");
            _loop = curJson.GetInt("loop");
            _cakeNum = curJson.GetInt("cakeNum");
            _materialNum = curJson.GetInt("materialNum");
            _currentPos = curJson.GetInt("currentPos");
            _currentCakeNeedMaterial = curJson.GetInt("currentCakeNeedMaterial");
            _lastVideoTime = curJson.GetLong("lastVideoTime");
            _hasPlayVideoTime = curJson.GetInt("hasPlayVideoTime");
            MTJSONObject hasCycleJson = curJson.Get("hasRandomCycle");
            if (null != hasCycleJson && hasCycleJson.isList)
            {
                List<MTJSONObject> hasCycleList = hasCycleJson.list;
                for (int i = 0; i < hasCycleList.Count; ++i)
                {
                    hasRandomCycle.Add(hasCycleList[i].s);
                }
            }
            _randomCycleCount = curJson.GetInt("randomCycleCount", _randomCycleCount);
            _currentRandomCycle = curJson.GetString("currentRandomCycle", string.Empty);
            _cycleType = (RandomCycleType)curJson.GetInt("cycleType");
            _levelType = (RandomLevelType)curJson.GetInt("levelType");
            _currentRandomLevel = curJson.GetInt("currentRandomLevel");
            _prisonTime = curJson.GetInt("prisonTime");
            _diceCounter = curJson.GetInt("diceCounter");
            _needPlayLevelCompleteEffect = curJson.GetBool("needPlayLevelCompleteEffect", false);
            _lastDiceNum = curJson.GetInt("lastDiceNum");
            MTJSONObject lastAwardDicJson = curJson.Get("lastAwardDic");
            if (null != lastAwardDicJson && lastAwardDicJson.isDict)
            {
                Dictionary<string, MTJSONObject> lastAwardDict = lastAwardDicJson.dict;
                foreach (KeyValuePair<string, MTJSONObject> kv in lastAwardDict)
                {
                    // Keys are written with int.ToString in SerializeToJson, so int.Parse reverses
                    // them here.
                    int activityID = int.Parse(kv.Key);
                    if (!lastAwardDic.ContainsKey(activityID))
                    {
                        lastAwardDic.Add(activityID, kv.Value.i);
                    }

                }
            }
            _lastPopupBoxTime = curJson.GetLong("lastPopupBoxTime");
        }
    }

    /// <summary>
    /// Runs the checks in order: function unlocked, asset bundle present, level requirement met,
    /// activity not already listed in cakeMonopolyIds, and activity model present. As a side
    /// effect, an activity that has ended without reward has its reward recorded in lastAwardDic
    /// before the open flag is returned.
    /// </summary>
    public bool IsOpen()
    {
        bool functionIsOpen = Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.Monopoly);
        if (!functionIsOpen)
        {
            return false;
        }
        if (Singleton<AssetBundleManager>.Instance.HasMissingAssets(true, FunctionType.Monopoly.ToString().ToLower()+".ab"))
        {
            return false;
        }
        if (CommonConfig.monopolyEnableLevel > Singleton<GameManager>.Instance.User.CurrMaxLevel)
        {
            return false;
        }
        if (Singleton<GameManager>.Instance.User.cakeMonopolyIds.Contains(ActivityID))
        {
            return false;
        }
        if (activityModel == null)
        {
            return false;
        }
        if (activityModel.State == ActivityState.OverNoReward)
        {
            AddCurrentActivityAward();
        }
        return activityModel.IsOpen;
    }

    /// <summary>
    /// Syncs with the server's activity config. A different non-zero stored ID first records the
    /// old activity's owed reward. A startTime of 0 returns before the ID is stored. When the
    /// model's startTime changes after ActivityMgr.Set, progress is reset and the dice are
    /// refilled.
    /// </summary>
    public void DeserializeFromActivityData()
    {
        MTJSONObject activityConfig = Singleton<GameManager>.Instance.User.FunctionStatus.GetFunctionConfig(FunctionType.Monopoly);
        if (activityConfig == null || !activityConfig.isDict) return;
        int activityId = activityConfig.GetInt("id");
        long startTime = activityConfig.GetLong("startTime");
        int duration = activityConfig.GetInt("duration");
        if (activityId != ActivityID && ActivityID != 0)
        {
            AddCurrentActivityAward();
        }
        if (startTime == 0)
        {
            return;
        }
        this._activityID = activityId;
        // Remembers the start time from before ActivityMgr.Set, so that a new or restarted
        // activity can be detected just below.
        long lastTimeStamp = 0;
        if (activityModel != null)
        {
            lastTimeStamp = activityModel.startTime;
        }
        DebugEx.Log("MPL", "Set MonopolyActivityDataModel. id : " + ActivityID + ", startTime : " + startTime + ", duration : " + duration, Color.blue);
        ActivityMgr.Set(FunctionType.Monopoly, startTime, duration, true);
        if (activityModel.startTime != lastTimeStamp)
        {
            // Init clears _activityID to 0, so the ID is assigned again after it. _lastDiceNum is
            // synced so that GetHP does not report the refill as a time-based gain.
            Init();
            energyModel.CurEnergy = MonopolyController.adConfig.FreeDice;
            _lastDiceNum = energyModel.CurEnergy;
            _activityID = activityId;
            Tracker.Instance.TrackGotDice(ActivityID, MonopolyController.adConfig.FreeDice, TrackMonopolyDiceGainSource.Init);
            
        }
    }

    /// <summary>
    /// Records the reward owed for the current activity only when it has ended without reward, the
    /// amount is non-zero, and no entry exists yet. IDs already in cakeMonopolyIds are skipped, the
    /// same as in GainActivityAward.
    /// </summary>
    private void AddCurrentActivityAward()
    {
        if (activityModel != null && activityModel.State == ActivityState.OverNoReward)
        {
            int currentRewardNum = ActivityAwardNum();
            if (currentRewardNum != 0 && !lastAwardDic.ContainsKey(ActivityID) && !Singleton<GameManager>.Instance.User.cakeMonopolyIds.Contains(ActivityID))
            {
                lastAwardDic.Add(ActivityID, currentRewardNum);
            }
        }
    }

    public void CheatData()
    {
        // Clears progress and removes the activity record, then refills the dice and syncs
        // _lastDiceNum so the refill is not tracked as a time gain.
        Reset();
        energyModel.CurEnergy = MonopolyController.adConfig.FreeDice;
        _lastDiceNum = energyModel.CurEnergy;
    }
    /// <summary>
    /// Writes every persistent field under the keys DeserializeFromJson reads. Session fields such
    /// as isInMonopolyUI, thisTimeUseDiceNum and disableDiceUpdate are left out.
    /// </summary>
    public MTJSONObject SerializeToJson()
    {
        MTJSONObject saveData = MTJSONObject.CreateDict();
        saveData.Set("currentState", (int)_currentState);
        saveData.Set("activityID", _activityID);
        saveData.Set("isNew", _isNew);
        saveData.Set("isFromBombToPrison", _isFromBombToPrison);
        saveData.Set("hasFreeDice", _hasFreeDice);
        saveData.Set("step", _step);
        saveData.Set("loop", _loop);
        saveData.Set("cakeNum", _cakeNum);
        saveData.Set("materialNum", _materialNum);
        saveData.Set("currentPos", _currentPos);
        saveData.Set("currentCakeNeedMaterial", _currentCakeNeedMaterial);
        saveData.Set("lastVideoTime", _lastVideoTime);
        saveData.Set("hasPlayVideoTime", _hasPlayVideoTime);

        MTJSONObject cycleJson = MTJSONObject.CreateList();
        for (int i = 0; i < hasRandomCycle.Count; ++i)
        {
            cycleJson.Add(hasRandomCycle[i]);
        }
        saveData.Set("hasRandomCycle", cycleJson);
        saveData.Set("randomCycleCount", _randomCycleCount);
        saveData.Set("currentRandomCycle", _currentRandomCycle);
        saveData.Set("cycleType", (int)_cycleType);
        saveData.Set("levelType", (int)_levelType);
        saveData.Set("currentRandomLevel", _currentRandomLevel);
        saveData.Set("prisonTime", _prisonTime);
        saveData.Set("diceCounter", _diceCounter);
        saveData.Set("needPlayLevelCompleteEffect", _needPlayLevelCompleteEffect);
        saveData.Set("lastDiceNum", _lastDiceNum);

        MTJSONObject lastAwardJson = MTJSONObject.CreateDict();
        // JSON object keys are strings, so activity IDs are written as text and parsed back on
        // load.
        foreach (KeyValuePair<int, int> kv in lastAwardDic)
        {
            lastAwardJson.Set(kv.Key.ToString(), kv.Value);
        }
        saveData.Set("lastAwardDic", lastAwardJson);
        saveData.Set("lastPopupBoxTime", _lastPopupBoxTime);
        return saveData;
    }

    /// <summary>
    /// Init only clears progress; Reset also removes the activity registered for this function from
    /// ActivityMgr.
    /// </summary>
    public void Reset()
    {
        Init();
        ActivityMgr.Remove(FunctionType.Monopoly);
    }

    /// <summary>
    /// Returns progress to a fresh board: position 0, lap 0, step 0, Normal state, and the New
    /// cycle and level types. The next GetRandomStep therefore takes the fresh-start branch.
    /// Energy, lastAwardDic, _isFromBombToPrison and _lastVideoTime are left as they are.
    /// </summary>
    public void Init()
    {
        _activityID = 0;
        _isNew = true;
        _hasFreeDice = false;
        _step = 0;
        _loop = 0;
        _cakeNum = 0;
        _materialNum = 0;
        _currentPos = 0;
        _currentCakeNeedMaterial = 0;
        hasRandomCycle.Clear();
        _randomCycleCount = 0;
        _currentRandomCycle = string.Empty;
        _cycleType = RandomCycleType.New;
        _levelType = RandomLevelType.New;
        _currentRandomLevel = 0;
        _diceCounter = 0;
        _prisonTime = 0;
        _needPlayLevelCompleteEffect = false;
        _currentState = MonopolyState.Normal;
        _hasPlayVideoTime = 0;
        _lastPopupBoxTime = 0;
    }
    /// <summary>
    /// Returns the current energy. Any rise since _lastDiceNum is tracked once as a time-based
    /// gain, and _lastDiceNum is then moved up to match.
    /// </summary>
    public int GetHP()
    {
        if (energyModel.CurEnergy > _lastDiceNum)
        {
            Tracker.Instance.TrackGotDice(ActivityID, energyModel.CurEnergy - _lastDiceNum, TrackMonopolyDiceGainSource.Time);
            _lastDiceNum = energyModel.CurEnergy;
        }
        return energyModel.CurEnergy;
    }
    
    public int GetColdDownTime()
    {
        return energyModel.Countdown;
    }

    /// <summary>
    /// Adds one die. delayNotify suppresses the dice-count event so that a caller can batch changes
    /// and raise the event itself.
    /// </summary>
    public void AddHP(TrackMonopolyDiceGainSource trackSource, bool delayNotify = false)
    {
        energyModel.ChangeEnergy(1);
        if (!delayNotify)
        {
            EventManager.ExecuteEvent(TTEvent.OnMonopolyDiceNumChange.ToString());
        }
        Tracker.Instance.TrackGotDice(ActivityID, 1, trackSource);
    }

    public void AddHP(int num, TrackMonopolyDiceGainSource trackSource, bool delayNotify = false)
    {
        energyModel.ChangeEnergy(num);
        if (!delayNotify)
        {
            EventManager.ExecuteEvent(TTEvent.OnMonopolyDiceNumChange.ToString());
        }
        Tracker.Instance.TrackGotDice(ActivityID, num, trackSource);
    }

    /// <summary>
    /// Sets energy to FreeDice rather than adding to it, then tracks the whole new amount and syncs
    /// _lastDiceNum.
    /// </summary>
    public void RecoverFullHP(TrackMonopolyDiceGainSource trackSource, bool delayNotify = false)
    {
        energyModel.CurEnergy = MonopolyController.adConfig.FreeDice;
        if (!delayNotify)
        {
            EventManager.ExecuteEvent(TTEvent.OnMonopolyDiceNumChange.ToString());
        }
        Tracker.Instance.TrackGotDice(ActivityID, energyModel.CurEnergy, trackSource);
        _lastDiceNum = energyModel.CurEnergy;
    }

    /// <summary>
    /// Returns false without changing energy when it is already 0, so energy never drops below 0
    /// through this path.
    /// </summary>
    public bool ReduceHP()
    {
        if (energyModel.CurEnergy == 0)
        {
            DebugEx.Log("MPL", "current life is 0, cann't reduce.", Color.red);
            return false;
        }
        energyModel.ChangeEnergy(-1);
        return true;
    }

    /// <summary>
    /// A free die from a dice square is used before any energy is spent.
    /// </summary>
    private bool UseDice()
    {
        if (HasFreeDice)
        {
            HasFreeDice = false;
            return true;
        }
        return ReduceHP();
    }
    /// <summary>
    /// Spends a die and returns the rolled value, or returns 0 with nothing changed when no die is
    /// available. The value comes from the current preset group at _step, unless a test value from
    /// 1 to DiceMaxValue overrides it. The token then moves and EndMove applies the landing square.
    /// </summary>
    public int GetRandomStep()
    {
        if (!UseDice())
        {
            DebugEx.Log("MPL", "HP is zero!!", Color.red);
            return 0;
        }
        // Loop 0 and step 0 mark a fresh board, because every later roll leaves _step at 1 or
        // more. The first group is therefore drawn from the New pool.
        if (_loop == 0 && _step == 0)
        {
            _cycleType = RandomCycleType.New;
            RandomCycle();
            _currentPos = 0;
            IsNew = false;
        }
        else
        {
            MonopolyDicesGroupConfigItem currentGroup = MonopolyDicesGroupConfig.Instance.GetItemByID(_currentRandomCycle);
            // Once every value in the current group has been used, a new Normal group is drawn and
            // RandomCycle resets _step to 0.
            if (_step == currentGroup.dices.Count)
            {
                Tracker.Instance.TrackFinishWayGroup(ActivityID, _currentRandomCycle, _randomCycleCount);
                _cycleType = RandomCycleType.Normal;
                RandomCycle();
            }
        }

        MonopolyDicesGroupConfigItem finalGroup = MonopolyDicesGroupConfig.Instance.GetItemByID(_currentRandomCycle);
        Tracker.Instance.TrackNormalDice(Singleton<GameManager>.Instance.User.monopolyModel.ActivityID, _currentRandomCycle);
        int resultNum = finalGroup.dices[_step];
        if (MonopolyController.Instance.testDiceNum > 0 && MonopolyController.Instance.testDiceNum <= MonopolyDataModel.DiceMaxValue)
        {
            resultNum = MonopolyController.Instance.testDiceNum;
        }
        _step++;
        _currentPos += resultNum;

        // Example: position 14 plus a roll of 4 gives 18, which becomes 2 on lap +1. A single
        // subtraction is enough while one move is at most MaxChessNum.
        if (_currentPos >= MonopolyDataModel.MaxChessNum)
        {
            _currentPos -= MonopolyDataModel.MaxChessNum;
            _loop++;
        }
        EndMove();
        thisTimeUseDiceNum++;
        DebugEx.Log("MPL", "随机到骰子点数：" + resultNum + ", 当前的骰子列表id：" + _currentRandomCycle + ", 当前步数 ：" + _step + ", 当前圈数 : " + (_loop+1), Color.green);
        return resultNum;
    }

    /// <summary>
    /// Draws the next dice group ID, logs it in hasRandomCycle, increments the cycle count and
    /// resets _step. A missing New pool only breaks out of the switch, so the previous group ID is
    /// still recorded. A missing Normal pool returns early with nothing changed.
    /// </summary>
    private string RandomCycle()
    {
        switch (_cycleType)
        {
            case RandomCycleType.New:
                if (!MonopolyDicesGroupConfig.Instance.diceGroups.ContainsKey(RandomCycleType.New))
                {
                    Debug.LogError("MonopolyDicesGroupConfig.Instance.diceGroups not containskey : RandomCycleType.New");
                    break;
                }
                int randomIndex = MTRandom.GetRandomInt(0, MonopolyDicesGroupConfig.Instance.diceGroups[RandomCycleType.New].Count - 1);
                _currentRandomCycle = MonopolyDicesGroupConfig.Instance.diceGroups[RandomCycleType.New][randomIndex];
                break;
            case RandomCycleType.Normal:
                if (!MonopolyDicesGroupConfig.Instance.diceGroups.ContainsKey(RandomCycleType.Normal))
                {
                    Debug.LogError("MonopolyDicesGroupConfig.Instance.diceGroups not containskey : RandomCycleType.New");
                    return string.Empty;
                }
                int poolCount = MonopolyDicesGroupConfig.Instance.diceGroups[RandomCycleType.Normal].Count;
                // When the used list is as long as the pool, it is cleared so every group becomes
                // eligible again.
                if (hasRandomCycle.Count == poolCount)
                {
                    hasRandomCycle.Clear();
                }
                List<string> randomPool = new List<string>();
                for (int i = 0; i < poolCount; ++i)
                {
                    if (!hasRandomCycle.Contains(MonopolyDicesGroupConfig.Instance.diceGroups[RandomCycleType.Normal][i]))
                    {
                        randomPool.Add(MonopolyDicesGroupConfig.Instance.diceGroups[RandomCycleType.Normal][i]);
                    }
                }
                int randomedIndex = MTRandom.GetRandomInt(0, randomPool.Count - 1);
                _currentRandomCycle = MonopolyDicesGroupConfig.Instance.GetItemByID(randomPool[randomedIndex]).id;
                break;
        }
        hasRandomCycle.Add(_currentRandomCycle);
        _randomCycleCount++;
        _step = 0;
        Tracker.Instance.TrackStartWayGroup(ActivityID, _currentRandomCycle, _randomCycleCount);
        DebugEx.Log("MPL", "随机到新的骰子列表，id : " + _currentRandomCycle, Color.green);
        return _currentRandomCycle;
    }

    /// <summary>
    /// Advances the level rotation and picks a level ID. New moves to Easy and picks from the
    /// initial list. Easy moves to Hard and picks from the medium list. Hard moves back to Easy and
    /// picks from the hard list. While IsNew is set, it only sets the type to New and picks
    /// nothing.
    /// </summary>
    private void GetRandomLevel()
    {
        if (IsNew)
        {
            _levelType = RandomLevelType.New;
        }
        else
        {
            switch (_levelType)
            {
                case RandomLevelType.New:
                    _levelType = RandomLevelType.Easy;
                    int initialIndex = MTRandom.GetRandomInt(0, MonopolyCommonConfig.monopolyLevelInitial.Count - 1);
                    _currentRandomLevel = MonopolyCommonConfig.monopolyLevelInitial[initialIndex];
                    break;
                case RandomLevelType.Easy:
                    _levelType = RandomLevelType.Hard;
                    int mediumIndex = MTRandom.GetRandomInt(0, MonopolyCommonConfig.monopolyLevelMedium.Count - 1);
                    _currentRandomLevel = MonopolyCommonConfig.monopolyLevelMedium[mediumIndex];
                    break;
                case RandomLevelType.Hard:
                    _levelType = RandomLevelType.Easy;
                    int hardIndex = MTRandom.GetRandomInt(0, MonopolyCommonConfig.monopolyLevelHard.Count - 1);
                    _currentRandomLevel = MonopolyCommonConfig.monopolyLevelHard[hardIndex];
                    break;
            }
        }
        DebugEx.Log("MPL", "当前随机到的关卡ID ：" + _currentRandomLevel, Color.green);
    }

    /// <summary>
    /// Prison roll. It spends energy directly, with no free die, and a 6 releases the player. Once
    /// _diceCounter has reached monopolyDiceMax6Time, a 6 is forced. Example: with a limit of 3,
    /// the first three calls roll at random (counter 1, 2, 3) and the fourth returns 6.
    /// </summary>
    public int GetPrisonDiceNum()
    {
        if (!ReduceHP())
        {
            DebugEx.Log("MPL", "HP is zero!!", Color.red);
            return 0;
        }
        
        if (_diceCounter >= MonopolyCommonConfig.monopolyDiceMax6Time)
        {
            _diceCounter++;
            Tracker.Instance.TrackQuitJail(ActivityID, IsFromBombToPrison ? 1 : 0, PrisonTime, _diceCounter);
            DebugEx.Log("MPL", string.Format("GetPrisonDiceNum : You had random {0} times， this time now gave you a {1}", _diceCounter, 6), Color.green);
            _diceCounter = 0;
            _currentState = MonopolyState.Normal;
            thisTimeUseDiceNum++;
            return 6;
        }
        _diceCounter++;
        int result = MTRandom.GetRandomInt(1, 6);
        if(MonopolyController.Instance.testDiceNum > 0 && MonopolyController.Instance.testDiceNum <= MonopolyDataModel.DiceMaxValue)
        {
            result = MonopolyController.Instance.testDiceNum;
        }
        // A 6, whether rolled or from the test override, ends the prison stay just as the forced 6
        // above does.
        if (result == 6)
        {
            Tracker.Instance.TrackQuitJail(ActivityID, IsFromBombToPrison ? 1 : 0, PrisonTime, _diceCounter);
            _diceCounter = 0;
            _currentState = MonopolyState.Normal;
        }
        DebugEx.Log("MPL", "GetPrisonDiceNum : " + result, Color.green);
        thisTimeUseDiceNum++;
        return result;
    }

    public int GetRemainTime()
    {
        if (activityModel != null)
        {
            return activityModel.Countdown;
        }
        return 0;
    }

    /// <summary>
    /// Rewards can be claimed only after the activity has ended without reward, and only when the
    /// player has moved off the start.
    /// </summary>
    public bool CanGainAward()
    {
        if (activityModel == null)
        {
            return false;
        }
        if (ActivityAwardNum() == 0)
        {
            return false;
        }
        return (activityModel.State == ActivityState.OverNoReward);
    }

    /// <summary>
    /// Applies the effect of the square at _currentPos and sets the next state. An out-of-range
    /// position only logs. A square type with no case here leaves the state unchanged.
    /// </summary>
    private void EndMove()
    {
        if (_currentPos >= MonoPolyFigConfig.Instance.items.Count || _currentPos < 0)
        {
            DebugEx.Log("MPL", "_currentPos is Error! _currentPos : " + _currentPos, Color.red);
            return;
        }
        MonoPolyFigConfigItem chessItem = MonoPolyFigConfig.Instance.items[_currentPos];
        switch (chessItem.type)
        {
            case ChessType.dice:
                _hasFreeDice = true;
                _currentState = MonopolyState.Normal;
                break;
            case ChessType.gift:
                GainGiftAward();
                _currentState = MonopolyState.Normal;
                break;
            case ChessType.level:
                _currentState = MonopolyState.Level;
                GetRandomLevel();
                break;
            case ChessType.material1:
            case ChessType.material2:
                GainMaterial();
                _currentState = MonopolyState.Normal;
                break;
            case ChessType.popcornBomb:
                _currentState = MonopolyState.Prison;
                // Moves the token to the last popcornBox square in the config, or to square 0 if
                // there is none, and marks the stay as coming from a bomb.
                int boxIndex = 0;
                for (int i = 0; i < MonoPolyFigConfig.Instance.items.Count; ++i)
                {
                    if (MonoPolyFigConfig.Instance.items[i].type == ChessType.popcornBox)
                    {
                        boxIndex = i;
                    }
                }
                _currentPos = boxIndex;
                _currentState = MonopolyState.Prison;
                _prisonTime++;
                _diceCounter = 0;
                _isFromBombToPrison = true;
                Tracker.Instance.TrackEnterJail(ActivityID, 1, PrisonTime);
                break;
            case ChessType.popcornBox:
                _currentState = MonopolyState.Prison;
                _prisonTime++;
                _diceCounter = 0;
                _isFromBombToPrison = false;
                Tracker.Instance.TrackEnterJail(ActivityID, 0, PrisonTime);
                break;
        }
    }

    /// <summary>
    /// Only valid in the Level state. It clears the chosen level and flags the completion effect
    /// until CompleteLevelEffect is called.
    /// </summary>
    public void PassLevel()
    {
        if (_currentState != MonopolyState.Level)
        {
            DebugEx.Log("MPL", "Current State is not Level! current state : " + _currentState.ToString(), Color.red);
            return;
        }
        _currentRandomLevel = 0;
        _currentState = MonopolyState.Normal;
        _needPlayLevelCompleteEffect = true;
    }

    public void CompleteLevelEffect()
    {
        _needPlayLevelCompleteEffect = false;
    }

    /// <summary>
    /// Adds the square's base amount plus a bonus that grows with each lap. Example: a base of 2 on
    /// lap 3 with an increase of 1 gives 5. A cake is made once the total reaches the requirement.
    /// </summary>
    private void GainMaterial()
    {
        MonoPolyFigConfigItem chessItem = MonoPolyFigConfig.Instance.items[_currentPos];
        if (chessItem.type != ChessType.material1 && chessItem.type != ChessType.material2)
        {
            DebugEx.Log("MPL", "current chess is not material. _currentPos : " + _currentPos, Color.red);
            return;
        }
        _materialNum += chessItem.result + _loop * MonopolyCommonConfig.monopolyIncrease;
        if (_materialNum >= CurrentCakeNeedMaterialNum)
        {
            GainCakeAward();
        }
    }

    /// <summary>
    /// Makes at most one cake per call. The leftover after subtracting the current requirement
    /// carries over. Example: need 28, have 30 leaves 2. The next requirement is recomputed after
    /// _cakeNum advances, so it uses the next cake entry.
    /// </summary>
    private void GainCakeAward()
    {
        // The index is taken before _cakeNum is incremented, so the reward comes from the cake
        // just completed.
        int index = GetCakeIndex();
        if (_materialNum >= CurrentCakeNeedMaterialNum)
        {
            _currentCakeAwards = GetRandomAward(MonopolyCakeConfig.Instance.items[index].awards);
            if (_currentCakeAwards != null)
            {
                Singleton<GameManager>.Instance.User.GainMonopolyCakeAward(_currentCakeAwards);
            }
            _materialNum -= CurrentCakeNeedMaterialNum;
            DebugEx.Log("MPL", "当前已收集蛋糕数 ： " + _cakeNum + ", 当前的蛋糕奖励ID：" + index, Color.green);
            _cakeNum++;
            string rewardInfo = string.Empty;
            for (int i = 0; _currentCakeAwards != null && i < _currentCakeAwards.Count; i ++)
            {
                if (i != 0)
                {
                    rewardInfo += ";";
                }
                rewardInfo += UserModel.GetSystemId(_currentCakeAwards[i].type, _currentCakeAwards[i].subType) + "." + _currentCakeAwards[i].num;
            }
            Tracker.Instance.TrackMakeCake(ActivityID, _cakeNum, rewardInfo);
            GenerateCakeMaterialNum();
            
        }
    }

    /// <summary>
    /// Maps _cakeNum onto the cake config by repeated subtraction. This equals _cakeNum modulo the
    /// item count for counts of 0 or more.
    /// </summary>
    private int GetCakeIndex()
    {
        int itemCount = MonopolyCakeConfig.Instance.items.Count;
        int cakeCount = _cakeNum;
        while (cakeCount >= itemCount)
        {
            cakeCount -= itemCount;
        }
        return cakeCount;
    }

    private void GainGiftAward()
    {
        MonoPolyFigConfigItem chessItem = MonoPolyFigConfig.Instance.items[_currentPos];
        if (chessItem.type != ChessType.gift)
        {
            DebugEx.Log("MPL", "currentPos is not Gift!! currentPos : " + _currentPos, default(Color));
            return;
        }
        // GetRandomAward may return null for an unknown reward index, in which case nothing is
        // granted or tracked.
        _currentChessAwards = GetRandomAward(chessItem.result);
        if (_currentChessAwards != null)
        {
            Singleton<GameManager>.Instance.User.GainMonopolyGiftAward(_currentChessAwards);
        }
        for (int i = 0; _currentChessAwards != null && i < _currentChessAwards.Count; i++)
        {
            Tracker.Instance.TrackMonopolyGiftBox(ActivityID, UserModel.GetSystemId(_currentChessAwards[i].type, _currentChessAwards[i].subType), _currentChessAwards[i].num);
        }
        DebugEx.Log("MPL", "当前礼盒奖励ID ： " + chessItem.result, Color.green);
    }

    /// <summary>
    /// Weighted pick from the reward group for awardIndex. Example: with weights 3 and 1, a draw
    /// from 0 to 3 gives 0–2 for entry 0 and 3 for entry 1. If the draw is never used up, the last
    /// entry is chosen.
    /// </summary>
    private List<SystemAwardItem> GetRandomAward(int awardIndex)
    {
        if (!MonopolyRewardConfig.Instance.itemDic.ContainsKey(awardIndex))
        {
            DebugEx.Log("MPL", "The reward index is not exist! index : " + awardIndex, default(Color));
            return null;
        }
        List<MonopolyRewardConfigItem> awards = MonopolyRewardConfig.Instance.itemDic[awardIndex];
        int totalWeight = 0;
        for (int i = 0; i < awards.Count; i++)
        {
            totalWeight += awards[i].weight;
        }
        int randomNum = MTRandom.GetRandomInt(0, totalWeight - 1);
        int index = 0;
        for (int i = 0; i < awards.Count; i++)
        {
            index = i;
            int weight = awards[i].weight;
            randomNum -= weight;
            if (randomNum < 0)
            {
                break;
            }
        }
        DebugEx.Log("MPL", "The random award Index : " + awardIndex, Color.green);
        return awards[index].rewards;
    }

    /// <summary>
    /// Returns 0 while the player is still on the start of lap 0. Otherwise it returns a base
    /// reward plus a bonus per completed lap. Example: a base of 10 and 5 per lap on loop 2 give
    /// 20.
    /// </summary>
    public int ActivityAwardNum()
    {
        if (_loop == 0 && _currentPos == 0)
        {
            return 0;
        }
        else
        {
            return MonopolyCommonConfig.monopolyCloseReward + MonopolyCommonConfig.monopolyCloseLoopReward * _loop;
        }
    }

    /// <summary>
    /// Pays the stored amount for activityID as diamonds and removes the entry. It does nothing for
    /// unknown IDs or IDs already in cakeMonopolyIds.
    /// </summary>
    public void GainActivityAward(int activityID)
    {
        if (!lastAwardDic.ContainsKey(activityID))
        {
            DebugEx.Log("MPL", "The activityID is not exist, actiityID : " + activityID, Color.red);
            return;
        }
        if (Singleton<GameManager>.Instance.User.cakeMonopolyIds.Contains(activityID))
        {
            DebugEx.Log("MPL", "奖励已经领取过了，ID： " + activityID, Color.red);
            return;
        }
        List<SystemAwardItem> lastRewards = new List<SystemAwardItem>();
        lastRewards.Add(new SystemAwardItem(UserModel.GetSystemId(SysteItemType.Diamond, 1), lastAwardDic[activityID]));
        Singleton<GameManager>.Instance.User.GainMonopolyActivityAward(lastRewards);
        lastAwardDic.Remove(activityID);
        EventManager.ExecuteEvent(TTEvent.OnMonopolyActivityChange.ToString());
    }

    public bool CanPlayVideo()
    {
        return Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_Monopoly_Energy);
    }

    /// <summary>
    /// At most one popup per calendar day, shown only when the activity is open and dice remain.
    /// The GetHP call may also track gains over time.
    /// </summary>
    public bool NeedPopUpBox()
    {
        if(!IsOpen())
        {
            return false;
        }
        if (TimeUtil.IsToday(_lastPopupBoxTime))
        {
            return false;
        }
        if(Singleton<GameManager>.Instance.User.monopolyModel.GetHP() <= 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Call this after showing the popup so that NeedPopUpBox returns false for the rest of the
    /// day.
    /// </summary>
    public void UpdatePopupBoxTime()
    {
        _lastPopupBoxTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
    }
}
