/*
 * Remembers the last app version strings seen on Android and iOS, both defaulting to "0.0", and
 * setting either one marks the current user's data dirty. They are saved and loaded only with
 * local data: a server-sync serialize returns an empty dict, and a server-sync load changes
 * nothing.
 */
using QuabeRex;
using QuabeRex.Utils;

public class UpdateRewardModel
{
    bool _currentUser;

    private string _oldVersionNumAndroid = "0.0";
    private string _oldVersionNumIOS = "0.0";

    public UpdateRewardModel(bool current)
    {
        _currentUser = current;      
    }

    void MarkDirty()
    {
        if (_currentUser)
        {
            Singleton<GameManager>.Instance.MarkUserDataIsDirty();
        }
    }
    
    public string OldVersionNumAndroid
    {
        get
        {
            return _oldVersionNumAndroid;
        }
        set
        {
            _oldVersionNumAndroid = value;
            MarkDirty();
        }
    }

    public string OldVersionNumIOS
    {
        get
        {
            return _oldVersionNumIOS;
        }
        set
        {
            _oldVersionNumIOS = value;
            MarkDirty();
        }
    }

    public MTJSONObject SerializeToJson(bool syncToServer)
    {

        MTJSONObject json = MTJSONObject.CreateDict();
        if (!syncToServer)
        {
            json.Add("OldVersionNumAndroid", OldVersionNumAndroid);
            json.Add("OldVersionNumIOS", OldVersionNumIOS);
        }

        return json;
    }

    public void DeserializeFromJson(MTJSONObject json, bool syncFromServer)
    {
        if (!syncFromServer)
        {
            // Missing keys keep the current values. Loading still goes through the setters, so it
            // marks data dirty for the current user.
            OldVersionNumAndroid = json.GetString("OldVersionNumAndroid", OldVersionNumAndroid);
            OldVersionNumIOS = json.GetString("OldVersionNumIOS", OldVersionNumIOS);
        }
    }

    public void Reset()
    {
    }
}
