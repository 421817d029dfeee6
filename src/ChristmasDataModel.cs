using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

/// <summary>
/// Christmas progress: levels passed (MaxLevel, also the index of the next level in the Christmas
/// level sheet), fails on the current level and the fail count last rewarded.
/// </summary>
public class ChristmasDataModel : IDataModel
{
    private int _lastOpenedActivityId;
    private bool _todayFirstEnter = true;
    private bool _hasSendOpenTrack;
    private int _maxLevel;
    private int _failTimes;
    private int _lastFailRewardTime;

    private static void MarkDirty()
    {
        Singleton<GameManager>.Instance.MarkUserDataIsDirty();
    }

    public int LastOpenedActivityId
    {
        get { return _lastOpenedActivityId; }
        set { _lastOpenedActivityId = value; MarkDirty(); }
    }

    public bool TodayFirstEnter
    {
        get { return _todayFirstEnter; }
        set { _todayFirstEnter = value; MarkDirty(); }
    }

    public bool HasSendOpenTrack
    {
        get { return _hasSendOpenTrack; }
        set { _hasSendOpenTrack = value; MarkDirty(); }
    }

    public int MaxLevel
    {
        get { return _maxLevel; }
    }

    public int FailTimes
    {
        get { return _failTimes; }
        set { _failTimes = value; MarkDirty(); }
    }

    public int LastFailRewardTime
    {
        get { return _lastFailRewardTime; }
        set { _lastFailRewardTime = value; MarkDirty(); }
    }

    /// <summary>The level just played was won: the next one starts with no fails.</summary>
    public void NewLevel()
    {
        SetLevel(_maxLevel + 1);
        EventManager.ExecuteEvent(TTEvent.OnChristmasNewLevel.ToString());
    }

    public void SetLevel(int level)
    {
        _maxLevel = level;
        _failTimes = 0;
        _lastFailRewardTime = 0;
        MarkDirty();
    }

    /// <summary>The background of the level to play (the last one once all are passed).</summary>
    public string GetCurrentLevelBg()
    {
        var items = ChristmasLevelConfig.Instance.items;
        if (items.Count == 0) return string.Empty;
        return items[Mathf.Clamp(_maxLevel, 0, items.Count - 1)].levelbg;
    }

    public MTJSONObject SerializeToJson(bool syncToServer)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Add("LastOpenedActivityId", _lastOpenedActivityId);
        json.Add("MaxLevel", _maxLevel);
        if (!syncToServer)
        {
            json.Add("TodayFirstEnter", _todayFirstEnter);
            json.Add("HasSendOpenTrack", _hasSendOpenTrack);
            json.Add("FailTimes", _failTimes);
            json.Add("LastFailRewardTime", _lastFailRewardTime);
        }
        return json;
    }

    /// <summary>The activity id and the levels passed only move forward.</summary>
    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        if (!json.isDict) return;
        _lastOpenedActivityId = Mathf.Max(json.GetInt("LastOpenedActivityId", _lastOpenedActivityId), _lastOpenedActivityId);
        int maxLevel = json.GetInt("MaxLevel", _maxLevel);
        _maxLevel = syncFromServer ? Mathf.Max(maxLevel, _maxLevel) : maxLevel;
        if (syncFromServer) return;
        _todayFirstEnter = json.GetBool("TodayFirstEnter", _todayFirstEnter);
        _hasSendOpenTrack = json.GetBool("HasSendOpenTrack", _hasSendOpenTrack);
        _failTimes = json.GetInt("FailTimes", _failTimes);
        _lastFailRewardTime = json.GetInt("LastFailRewardTime", _lastFailRewardTime);
    }

    /// <summary>A new activity starts from its first level; the last activity id is kept.</summary>
    public void Reset()
    {
        _todayFirstEnter = true;
        _hasSendOpenTrack = false;
        _maxLevel = 0;
        _failTimes = 0;
        _lastFailRewardTime = 0;
    }
}
