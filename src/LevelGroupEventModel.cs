/*
 * Abstract base whose subclasses supply the energy function, the coin threshold for the automatic
 * lottery popup and the names of the events to fire. Every public setter writes a private field
 * and then calls MarkDirty. Reset writes fields directly and marks dirty once, while
 * DeserializeFromJson does not mark dirty at all. Coins and level progress change through AddCoin,
 * NewLevel and ResetLevel, which also broadcast the subclass's events. Tickets are not stored here
 * but forwarded to EnergyMgr.
 */
using System;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Saved state shared by the circus and Halloween events: groups of levels played in order, event
/// coins spent in the lottery and exchanged for diamonds when the event ends, tickets kept in the
/// event's EnergyModel, and the popup flags the map checks. Only the current user's instance marks
/// user data dirty.
/// </summary>
public abstract class LevelGroupEventModel
{
    private bool _currUser;
    private int _coin;
    private int _noExchangeCoin;
    private int _currentLevelIndex;
    private int _groupCount;
    private int _lastOpenedActivityId;
    private int _lotteryHasExchangeTimes;
    private int _lotteryNoBigAwardTimes;
    /// <summary>
    /// Timestamp in seconds of the last start box showing, or 0 when cleared.
    /// </summary>
    private long _startBoxTime;
    private bool _needPopupActivityAwardBox;
    private bool _needPopupPassAwardBox;
    private bool _lotteryAutoPopped;
    private List<string> _lotteryHasGotAwardList = new List<string>();

    protected LevelGroupEventModel(bool currUser)
    {
        _currUser = currUser;
    }

    protected abstract FunctionType Function { get; }
    protected abstract int LotteryAutoCoin { get; }
    protected abstract TTEvent CoinChangeEvent { get; }
    protected abstract TTEvent TicketChangeEvent { get; }
    protected abstract TTEvent NewLevelEvent { get; }
    protected abstract TTEvent ResetLevelEvent { get; }

    protected void MarkDirty()
    {
        if (_currUser) Singleton<GameManager>.Instance.MarkUserDataIsDirty();
    }

    public int Coin
    {
        get { return _coin; }
        set
        {
            // Coins never go below 0, and falling under LotteryAutoCoin re-arms the automatic
            // popup. With a threshold of 100, spending from 120 to 90 re-arms it, and climbing
            // back to 100 makes NeedPopupLotteryBox true again.
            _coin = Math.Max(0, value);
            if (_coin < LotteryAutoCoin) _lotteryAutoPopped = false;
            MarkDirty();
        }
    }

    /// <summary>Coins left from an ended event, waiting to be exchanged for diamonds.</summary>
    public int NoExchangeCoin
    {
        get { return _noExchangeCoin; }
        // Unlike Coin, no lower bound is applied.
        set { _noExchangeCoin = value; MarkDirty(); }
    }

    public int CurrentLevelIndex
    {
        get { return _currentLevelIndex; }
        set { _currentLevelIndex = value; MarkDirty(); }
    }

    /// <summary>Groups finished in this activity; the current group is the next one in the config.</summary>
    public int GroupCount
    {
        get { return _groupCount; }
        set { _groupCount = value; MarkDirty(); }
    }

    public int LastOpenedActivityId
    {
        get { return _lastOpenedActivityId; }
        set { _lastOpenedActivityId = value; MarkDirty(); }
    }

    public bool HasShowStartBoxToday
    {
        // The flag lapses by itself on a new day; setting it true stamps the current time in
        // seconds, and false clears it.
        get { return _startBoxTime > 0 && TimeUtil.IsToday(_startBoxTime); }
        set { _startBoxTime = value ? TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds) : 0; MarkDirty(); }
    }

    public bool NeedPopupActivityAwardBox
    {
        get { return _needPopupActivityAwardBox; }
        set { _needPopupActivityAwardBox = value; MarkDirty(); }
    }

    public bool NeedPopupPassAwardBox
    {
        get { return _needPopupPassAwardBox; }
        set { _needPopupPassAwardBox = value; MarkDirty(); }
    }

    /// <summary>True once the coins reach the auto lottery amount, until the box has opened by itself.</summary>
    public bool NeedPopupLotteryBox
    {
        // Coin > 0 keeps the popup off at zero coins when the threshold is 0 or below.
        get { return !_lotteryAutoPopped && Coin >= LotteryAutoCoin && Coin > 0; }
    }

    public void AutoPopupLotteryBox()
    {
        _lotteryAutoPopped = true;
        MarkDirty();
    }

    public int LotteryHasExchangeTimes
    {
        get { return _lotteryHasExchangeTimes; }
    }

    /// <summary>
    /// The count can only grow through this method, and Reset sets it back to 0.
    /// </summary>
    public void AddLotteryHasExchangeTimes(int times)
    {
        _lotteryHasExchangeTimes += times;
        MarkDirty();
    }

    public int LotteryNoBigAwardTimes
    {
        get { return _lotteryNoBigAwardTimes; }
        set { _lotteryNoBigAwardTimes = value; MarkDirty(); }
    }

    public void AddLotteryNoBigAwardTimes(int times)
    {
        // Goes through the property so the change is marked dirty.
        LotteryNoBigAwardTimes += times;
    }

    public List<string> LotteryHasGotAwardList
    {
        get { return _lotteryHasGotAwardList; }
    }

    public void AddLotteryHasGotAwardListItem(string id)
    {
        // An id already in the list is skipped, yet the model is still marked dirty.
        if (!_lotteryHasGotAwardList.Contains(id)) _lotteryHasGotAwardList.Add(id);
        MarkDirty();
    }

    protected void AddCoin(int num, bool notification)
    {
        // Going through Coin applies its clamp and popup re-arm; the event fires only when asked.
        Coin += num;
        if (notification) EventManager.ExecuteEvent(CoinChangeEvent.ToString());
    }

    protected void AddTicket(int num, bool notification)
    {
        // Tickets live in the energy store under Function, so they are not part of this model's
        // JSON.
        EnergyMgr.ChangeEnergy(Function, num);
        if (notification) EventManager.ExecuteEvent(TicketChangeEvent.ToString());
    }

    public void NewLevel()
    {
        // The index grows without an upper bound here, and listeners of NewLevelEvent see the new
        // value because the increment comes first.
        CurrentLevelIndex++;
        EventManager.ExecuteEvent(NewLevelEvent.ToString());
    }

    public void ResetLevel()
    {
        CurrentLevelIndex = 0;
        EventManager.ExecuteEvent(ResetLevelEvent.ToString());
    }

    /// <summary>The groups repeat in config order for as long as the event runs.</summary>
    protected T GroupItem<T>(List<T> groups) where T : class
    {
        // The index wraps modulo the list size, and a negative count is treated as 0. With 3
        // groups and GroupCount 4 the item is groups[1]; an empty list gives null.
        return groups.Count == 0 ? null : groups[Math.Max(0, _groupCount) % groups.Count];
    }

    /// <summary>A new activity: progress and lottery history start over; the activity id is kept.</summary>
    public virtual void Reset()
    {
        // NoExchangeCoin, NeedPopupActivityAwardBox and LastOpenedActivityId survive a reset.
        _coin = 0;
        _currentLevelIndex = 0;
        _groupCount = 0;
        _lotteryHasExchangeTimes = 0;
        _lotteryNoBigAwardTimes = 0;
        _lotteryHasGotAwardList.Clear();
        _startBoxTime = 0;
        _needPopupPassAwardBox = false;
        _lotteryAutoPopped = false;
        MarkDirty();
    }

    public virtual MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        // Server sync carries only the activity id.
        json.Add("LastOpenedActivityId", _lastOpenedActivityId);
        if (!syncToServer)
        {
            json.Add("Coin", _coin);
            json.Add("NoExchangeCoin", _noExchangeCoin);
            json.Add("CurrentLevelIndex", _currentLevelIndex);
            json.Add("GroupCount", _groupCount);
            json.Add("LotteryHasExchangeTimes", _lotteryHasExchangeTimes);
            json.Add("LotteryNoBigAwardTimes", _lotteryNoBigAwardTimes);
            json.Add("StartBoxTime", _startBoxTime);
            json.Add("NeedPopupActivityAwardBox", _needPopupActivityAwardBox);
            json.Add("NeedPopupPassAwardBox", _needPopupPassAwardBox);
            json.Add("LotteryAutoPopped", _lotteryAutoPopped);
            MTJSONObject list = MTJSONObject.CreateList();
            for (int i = 0; i < _lotteryHasGotAwardList.Count; i++) list.Add(_lotteryHasGotAwardList[i]);
            json.Add("LotteryHasGotAwardList", list);
        }
        return json;
    }

    /// <summary>The activity id only moves forward, so older data cannot reopen an activity.</summary>
    public virtual void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        if (!json.isDict) return;
        // With 12 stored and 10 in the JSON the id stays 12, and a missing key keeps the stored
        // value.
        _lastOpenedActivityId = Math.Max(json.GetInt("LastOpenedActivityId", _lastOpenedActivityId), _lastOpenedActivityId);
        if (syncFromServer) return;
        // From here on, missing keys keep the current values, and values are taken as they are,
        // without Coin's clamp or a dirty mark.
        _coin = json.GetInt("Coin", _coin);
        _noExchangeCoin = json.GetInt("NoExchangeCoin", _noExchangeCoin);
        _currentLevelIndex = json.GetInt("CurrentLevelIndex", _currentLevelIndex);
        _groupCount = json.GetInt("GroupCount", _groupCount);
        _lotteryHasExchangeTimes = json.GetInt("LotteryHasExchangeTimes", _lotteryHasExchangeTimes);
        _lotteryNoBigAwardTimes = json.GetInt("LotteryNoBigAwardTimes", _lotteryNoBigAwardTimes);
        _startBoxTime = json.GetLong("StartBoxTime", _startBoxTime);
        _needPopupActivityAwardBox = json.GetBool("NeedPopupActivityAwardBox", _needPopupActivityAwardBox);
        _needPopupPassAwardBox = json.GetBool("NeedPopupPassAwardBox", _needPopupPassAwardBox);
        _lotteryAutoPopped = json.GetBool("LotteryAutoPopped", _lotteryAutoPopped);
        MTJSONObject list = json.Get("LotteryHasGotAwardList");
        // The award list is replaced only when the JSON holds a list; otherwise the current ids
        // stay.
        if (list != null && list.isList)
        {
            _lotteryHasGotAwardList.Clear();
            for (int i = 0; i < list.list.Count; i++) _lotteryHasGotAwardList.Add(list.list[i].s);
        }
    }
}
