/*
 * Keeps an on/off switch and an optional JSON config block for each FunctionType. Both move to and
 * from a JSON object whose functionSwitchStatus and functionConfigStatus sections are keyed by the
 * numeric type id. Both dictionaries are created lazily by their properties, so all access goes
 * through those properties rather than the fields. IsOpen is the query the switches feed, and for
 * the Activity function it adds level and remaining-time checks.
 */
using QuabeRex.Utils;
using System;
using System.Collections.Generic;

[Serializable]
public class FunctionStatusInfo
{
    private Dictionary<FunctionType, bool> _functionSwitchDic;

    private Dictionary<FunctionType, MTJSONObject> _functionInfoConfigDic;

    public FunctionStatusInfo()
    {

    }

    public Dictionary<FunctionType, bool> FunctionSwitchDic
    {
        get
        {
            if (_functionSwitchDic == null)
            {
                _functionSwitchDic = new Dictionary<FunctionType, bool>();
            }
            return _functionSwitchDic;
        }
    }

    public Dictionary<FunctionType, MTJSONObject> FunctionConfigDic
    {
        get
        {
            if (_functionInfoConfigDic == null)
            {
                _functionInfoConfigDic = new Dictionary<FunctionType, MTJSONObject>();
            }
            return _functionInfoConfigDic;
        }
    }

    public void ReSet()
    {
        FunctionSwitchDic.Clear();
        FunctionConfigDic.Clear();
    }

    private bool GetFunctionSwitch(FunctionType type)
    {
        // An unknown type counts as closed, except FirstPay, which counts as open until a switch
        // for it is stored.
        if (FunctionSwitchDic.ContainsKey(type))
        {
            return FunctionSwitchDic[type];
        }

        if (type == FunctionType.FirstPay)
        {
            return true;
        }
        return false;
    }

    public MTJSONObject GetFunctionConfig(FunctionType type)
    {
        if (FunctionConfigDic.ContainsKey(type))
        {
            return FunctionConfigDic[type];
        }
        return null;
    }

    public bool IsOpen(FunctionType type)
    {
        bool isOpen = GetFunctionSwitch(type);

        if (type == FunctionType.Activity)
        {
            if (QuabeRex.Singleton<GameManager>.Instance.User == null)
            {
                return false;
            }

            // Activity also needs a max level of at least activityEnableLevel and LpaStatus
            // remaining time of at least activityDelayTime times 60; with a delay of 10, the
            // remaining time must be 600 or more.
            return isOpen &&
                QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel >= CommonConfig.activityEnableLevel &&
                !(QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.GetRemainTime() < (CommonConfig.activityDelayTime * 60));
        }

        return isOpen;
    }

    public void ChangeFunctionInfo(int id, bool isOpen, MTJSONObject config)
    {
        // Adds or overwrites both maps for the id. A null config is stored as such, and
        // GetFunctionConfig returns null for it just as for a missing entry.
        if (FunctionSwitchDic.ContainsKey((FunctionType)id))
        {
            FunctionSwitchDic[(FunctionType)id] = isOpen;
        }
        else
        {
            FunctionSwitchDic.Add((FunctionType)id, isOpen);
        }
        if (FunctionConfigDic.ContainsKey((FunctionType)id))
        {
            FunctionConfigDic[(FunctionType)id] = config;
        }
        else
        {
            FunctionConfigDic.Add((FunctionType)id, config);
        }
    }

    public void DeserializeFromJson(MTJSONObject curJson, bool sync)
    {
        MTJSONObject switchStatus = curJson.Get("functionSwitchStatus");
        MTJSONObject configStatus = curJson.Get("functionConfigStatus");

        // Nothing changes unless both sections are present. A full load (sync false) wipes the
        // existing state first, while a sync merges entries over what is already held.
        if (switchStatus != null && configStatus != null)
        {
            if (!sync)
            {
                FunctionSwitchDic.Clear();
                FunctionConfigDic.Clear();
            }
            if (switchStatus.count > 0)
            {
                Dictionary<string, MTJSONObject>.Enumerator enumerator = switchStatus.dict.GetEnumerator();
                Dictionary<string, MTJSONObject> dict = configStatus.dict;
                // Only ids listed in the switch section are applied: a config entry without a
                // matching switch is ignored, and a switch without a config stores a null config.
                // Convert.ToInt32 throws on a key that is not an integer.
                while (enumerator.MoveNext())
                {
                    string strId = enumerator.Current.Key;
                    int id = Convert.ToInt32(strId);
                    bool isOpen = enumerator.Current.Value.b;
                    MTJSONObject config = null;
                    if (dict.ContainsKey(strId))
                    {
                        config = dict[strId];
                    }
                    ChangeFunctionInfo(id, isOpen, config);
                }
            }
        }
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        // Writes the inverse of DeserializeFromJson, turning each FunctionType into its integer
        // string key, so a round trip restores both maps.
        MTJSONObject jsonObject = MTJSONObject.CreateDict();
        MTJSONObject switchStatus = MTJSONObject.CreateDict();
        Dictionary<FunctionType, bool>.Enumerator enumerator = FunctionSwitchDic.GetEnumerator();

        while (enumerator.MoveNext())
        {
            KeyValuePair<FunctionType, bool> current = enumerator.Current;
            switchStatus.Set(((int)current.Key).ToString(), current.Value);
        }
        MTJSONObject configStatus = MTJSONObject.CreateDict();
        Dictionary<FunctionType, MTJSONObject>.Enumerator enumerator2 = FunctionConfigDic.GetEnumerator();
        while (enumerator2.MoveNext())
        {
            KeyValuePair<FunctionType, MTJSONObject> current = enumerator2.Current;
            configStatus.Set(((int)current.Key).ToString(), current.Value);
        }

        jsonObject.Set("functionSwitchStatus", switchStatus);
        jsonObject.Set("functionConfigStatus", configStatus);

        return jsonObject;
    }
}
