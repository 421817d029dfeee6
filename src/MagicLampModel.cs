/*
 * Holds the player's magic lamp progress and converts it to and from JSON. Each setter marks the
 * user data dirty only when the model belongs to the current user, so Reset and deserialization
 * also flag a save through the setters.
 */
using QuabeRex;
using QuabeRex.Utils;

public class MagicLampModel
{
    bool curUser;
    bool hasTriggerUI ;
    long firstTriggerTime;
    int lampLevel;

    public MagicLampModel(bool curUser)
    {
        this.curUser = curUser;
    }

    public bool  HasTriggerUI
    {
        get
        {
            return hasTriggerUI;
        }
        set
        {
            hasTriggerUI = value;
            if (curUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }
    public long FirstTriggerTime
    {
        get
        {
            return firstTriggerTime;
        }
        set
        {
            firstTriggerTime = value;
            if (curUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }
    public int LampLevel
    {
        get
        {
            return lampLevel;
        }
        set
        {
            lampLevel = value;
            if (curUser)
                GameManager.Instance.MarkUserDataIsDirty();
        }
    }

    public void Reset()
    {
        HasTriggerUI = false;
        FirstTriggerTime = 0;
        LampLevel = 0;
    }
    public void DeserializeFromJson(MTJSONObject json, bool sync)
    {
        if (sync)
        {
            long oldFirstTriggerTime = FirstTriggerTime;
            // A sync merge keeps the larger of the server and local values, so trigger time and
            // level never move backward, and a missing key falls back to the local value. When the
            // trigger time changes to non-zero, the activity countdown is re-registered from it,
            // with duration hours times 3600 seconds.
            FirstTriggerTime = System.Math.Max(json.GetLong("lampBeginTime", FirstTriggerTime), FirstTriggerTime);
            if(FirstTriggerTime != oldFirstTriggerTime && FirstTriggerTime != 0)
            {
                ActivityMgr.Set(FunctionType.MagicLamp, GameManager.Instance.User.MagicLamp.FirstTriggerTime, CommonConfig.magicLampDuration * 3600, true);
            }
            LampLevel = System.Math.Max(json.GetInt("lampLevel", LampLevel), LampLevel);
        }
        else
        {
            // A local load overwrites directly, with each current value as the default for a
            // missing key.
            FirstTriggerTime = json.GetLong("lampBeginTime", FirstTriggerTime);
            LampLevel = json.GetInt("lampLevel", LampLevel);
            HasTriggerUI = json.GetBool("hasTriggerUI", HasTriggerUI);
        }
        DebugEx.Log(MagicLampManager.TAG, "DeserializeFromJson : " + ToString(), MagicLampManager.COLOR);
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Add("lampBeginTime", FirstTriggerTime);
        json.Add("lampLevel", LampLevel);
        // Sync payloads carry only the trigger time and level; hasTriggerUI is written only for
        // the full local save.
        if (!justSyncData)
        {
            json.Add("hasTriggerUI", HasTriggerUI);
        }
        DebugEx.Log(MagicLampManager.TAG, "SerializeToJson : " + json.ToString(), MagicLampManager.COLOR);
        return json;
    }

    public override string ToString()
    {
        return string.Format("[MagicLampModel: HasTriggerUI={0}, FirstTriggerTime={1}, LampLevel={2}]",  HasTriggerUI, FirstTriggerTime, LampLevel);
    }
}
