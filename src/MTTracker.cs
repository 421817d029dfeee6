using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// A device identifier and the kind of source it came from.
/// </summary>
public class DeviceID
{
    public string id;
    public DeviceIDType type;

    public DeviceID(string id, DeviceIDType type)
    {
        this.id = id;
        this.type = type;
    }
}

/// <summary>
/// The platform's device identifier. This platform has no native advertising id, so it is a GUID
/// made on the first call and kept in PlayerPrefs.
/// </summary>
public static class NativeUtil
{
    public static DeviceID GetDeviceIdentifier()
    {
        string id = PlayerPrefs.GetString("NativeUtil.DeviceId", string.Empty);
        if (string.IsNullOrEmpty(id))
        {
            id = Guid.NewGuid().ToString("N");
            PlayerPrefs.SetString("NativeUtil.DeviceId", id);
            PlayerPrefs.Save();
        }
        return new DeviceID(id, DeviceIDType.GUID);
    }
}

/// <summary>
/// One tracking event: name, level, time and its ordered fields.
/// </summary>
public class TrackItem
{
    public string name;
    public int level;
    public long time;
    public bool realtime;
    public string[] values;
}

/// <summary>
/// Collects tracking events and posts them in batches to baseUrl, signed like the game's other
/// requests, and what is pending when the app pauses or quits; a failed batch waits for the next post.
/// </summary>
public class MTTracker : MonoBehaviour
{
    public const int BatchSize = 20;
    public string appId = string.Empty;
    public string signKey = string.Empty;
    public string baseUrl = string.Empty;
    public bool debug;
    private int _confVersion;
    private DeviceID _trackId;
    private List<TrackItem> _pending = new List<TrackItem>();
    private List<TrackItem> _failed = new List<TrackItem>();

    /// <summary>The id this install is tracked by; it stays the same across launches.</summary>
    public DeviceID TrackId
    {
        get
        {
            if (_trackId == null)
            {
                string id = PlayerPrefs.GetString("MTTracker.TrackId", string.Empty);
                DeviceIDType type = (DeviceIDType)PlayerPrefs.GetInt("MTTracker.TrackIdType", (int)DeviceIDType.GUID);
                if (string.IsNullOrEmpty(id))
                {
                    DeviceID device = NativeUtil.GetDeviceIdentifier();
                    id = device.id;
                    type = device.type;
                    PlayerPrefs.SetString("MTTracker.TrackId", id);
                    PlayerPrefs.SetInt("MTTracker.TrackIdType", (int)type);
                    PlayerPrefs.Save();
                }
                _trackId = new DeviceID(id, type);
            }
            return _trackId;
        }
    }

    public void UpdateConfVersion(int confVersion)
    {
        _confVersion = confVersion;
    }

    public virtual void TrackInstall()
    {
        Track("install", 0, new string[] { });
    }

    public void TrackDeviceInfo()
    {
        Track("deviceInfo", 0, Application.platform.ToString(), Application.systemLanguage.ToString(), SystemInfo.systemMemorySize.ToString());
    }

    public TrackItem BuildTrackItem(string name, int level, bool realtime, string[] values)
    {
        TrackItem item = new TrackItem();
        item.name = name;
        item.level = level;
        item.time = TimeUtil.GetUTCTimestamp(TimeUtil.TimeUnit.Seconds);
        item.realtime = realtime;
        item.values = values ?? new string[0];
        return item;
    }

    public Dictionary<string, object> BuildTrackMessage(List<TrackItem> items)
    {
        List<object> events = new List<object>();
        foreach (TrackItem item in items)
        {
            Dictionary<string, object> e = new Dictionary<string, object>();
            e["name"] = item.name;
            e["level"] = item.level;
            e["time"] = item.time;
            e["realtime"] = item.realtime;
            e["values"] = new List<object>(item.values);
            events.Add(e);
        }
        Dictionary<string, object> message = new Dictionary<string, object>();
        message["appId"] = appId;
        message["trackId"] = TrackId.id;
        message["idType"] = (int)TrackId.type;
        message["confVersion"] = _confVersion;
        message["events"] = events;
        return message;
    }

    public void Track(string name, int level, params string[] values)
    {
        if (debug)
            Debug.Log("[Track] " + name + " " + level + " " + string.Join(",", values ?? new string[0]));
        _pending.Add(BuildTrackItem(name, level, false, values));
        if (_pending.Count >= BatchSize)
            Flush();
    }

    /// <summary>Posts the events of failed posts and the pending ones as one batch.</summary>
    void Flush()
    {
        if (_pending.Count == 0 && _failed.Count == 0)
            return;
        List<TrackItem> batch = _failed;
        batch.AddRange(_pending);
        _failed = new List<TrackItem>();
        _pending = new List<TrackItem>();
        StartCoroutine(Post(batch));
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
            Flush();
    }

    void OnApplicationQuit()
    {
        Flush();
    }

    private IEnumerator Post(List<TrackItem> batch)
    {
        string body = MTJSON.Serialize(BuildTrackMessage(batch));
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers["sign"] = MTSecurity.Md5Sum(body + signKey);
        headers["Content-Type"] = "application/json";
        WWW www = new WWW(baseUrl, Encoding.UTF8.GetBytes(body), headers);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
            _failed.InsertRange(0, batch);
    }
}
