using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// A server clock: the server's UTC seconds at the last refresh, advanced by real time since. An
/// invalid timer (never refreshed, or refreshed with -1) reads the device clock plus offset.
/// </summary>
public class CommonServerTimer
{
    private long _serverTime = -1;
    private float _refreshedAt;
    public long offset;

    public bool IsValid
    {
        get { return _serverTime >= 0; }
    }

    public void RefreshTime(long serverTime)
    {
        _serverTime = serverTime;
        _refreshedAt = Time.realtimeSinceStartup;
    }

    public long CurrentUtcTime()
    {
        if (IsValid)
            return _serverTime + (long)(Time.realtimeSinceStartup - _refreshedAt);
        return TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds) + offset;
    }
}

/// <summary>
/// The user's saved part of the server clock: how far the server's clock was ahead of the device
/// at the last successful read, used while the server cannot be reached.
/// </summary>
public class TimeManagerModel
{
    private readonly bool _currUser;
    private long _serverOffset;

    public TimeManagerModel(bool currUser)
    {
        _currUser = currUser;
    }

    public long ServerOffset
    {
        get { return _serverOffset; }
        set
        {
            _serverOffset = value;
            if (_currUser)
                Singleton<GameManager>.Instance.MarkUserDataIsDirty();
        }
    }

    public void Reset()
    {
        _serverOffset = 0;
    }

    public void DeserializeFromJson(MTJSONObject json, bool sync)
    {
        if (!sync)
            _serverOffset = json.GetLong("serverOffset", _serverOffset);
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        if (!justSyncData)
            json.Set("serverOffset", _serverOffset);
        return json;
    }
}

/// <summary>
/// Reads the game server's clock at launch and on each resume.
/// </summary>
public class TimeManager : Singleton<TimeManager>
{
    private readonly CommonServerTimer _serverTimer = new CommonServerTimer();

    public CommonServerTimer ServerTimer
    {
        get { return _serverTimer; }
    }

    public void Init()
    {
        TimeManagerModel model = Singleton<GameManager>.Instance.User.TimeManagerModel;
        _serverTimer.offset = model.ServerOffset;
        GameServerHelper.Instance.GetRealTime(www =>
        {
            long serverTime;
            if (string.IsNullOrEmpty(www.error) && long.TryParse(www.text, out serverTime))
            {
                _serverTimer.RefreshTime(serverTime);
                _serverTimer.offset = model.ServerOffset = serverTime - TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
            }
            else
            {
                _serverTimer.RefreshTime(-1);
            }
        });
    }

    void OnApplicationPause(bool pause)
    {
        if (!pause && Singleton<GameManager>.Instance.User != null)
            Init();
    }
}
