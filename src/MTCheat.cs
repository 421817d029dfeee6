using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

/// <summary>
/// Cheat authorisation of this device: only the cheat-authorisation server can grant it. The
/// local data file remembers a grant, but is never trusted alone: every TryLocalGetAuth asks the
/// server again, and a refusal (or no answer) leaves the device unauthorised.
/// </summary>
public class MTCheat : MonoBehaviour
{
    public static MTCheat Instance { get; private set; }

    public string appId = string.Empty;
    public string UserId = string.Empty;
    private bool _authorized;
    private readonly List<MTCheatListener> _listeners = new List<MTCheatListener>();

    public bool Authorized
    {
        get { return _authorized; }
    }

    private string LocalDataPath
    {
        get { return Application.persistentDataPath + "/cheat.db"; }
    }

    void Awake()
    {
        Instance = this;
    }

    public void AddListener(MTCheatListener listener)
    {
        if (!_listeners.Contains(listener))
            _listeners.Add(listener);
    }

    public void TryLocalGetAuth()
    {
        StartCoroutine(AskServer());
    }

    private IEnumerator AskServer()
    {
        WWW www = new WWW(ServerSettings.CheatAuthUrl + "auth?appId=" + WWW.EscapeURL(appId) + "&userId=" + WWW.EscapeURL(UserId ?? string.Empty));
        yield return www;
        bool granted = false;
        if (string.IsNullOrEmpty(www.error))
        {
            MTJSONObject res = MTJSON.Deserialize(www.text, true);
            granted = res != null && res.isDict && res.GetBool("authorized", false);
        }
        if (granted)
            File.WriteAllText(LocalDataPath, UserId);
        else if (File.Exists(LocalDataPath))
            File.Delete(LocalDataPath);
        SetAuthorized(granted);
    }

    public void DeleteLocalDataFile()
    {
        if (File.Exists(LocalDataPath))
            File.Delete(LocalDataPath);
        SetAuthorized(false);
    }

    private void SetAuthorized(bool authorized)
    {
        bool before = _authorized;
        _authorized = authorized;
        if (before != authorized)
            foreach (MTCheatListener listener in _listeners.ToArray())
                listener.OnAuthorChanged(before, authorized);
    }
}
