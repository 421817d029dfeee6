/*
 * Loads the witch pitch reward table from the game config into items, which stays null until Init
 * runs. The config should hold one top-level object whose values are entries; each entry has a key
 * and six award slots awards1 to awards6. Each slot is a one-element list carrying type, subType,
 * num and weights. The awards and weights lists stay parallel, with index i in both taken from
 * slot i + 1.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
public class WitchPitchConfigItem
{
    public string key;

    public List<SystemAwardItem> awards;
    public List<int> weights;
}

public class WitchPitchConfig
{
    /// <summary>
    /// Created on the first read of Instance.
    /// </summary>
    private static WitchPitchConfig _instance = null;

    public static WitchPitchConfig Instance
    {
        get
        {
            if(_instance == null)
            {
                _instance = new WitchPitchConfig();
            }
            return _instance;
        }
    }

    public const int AwardCount = 6;
    private Dictionary<string, MTJSONObject> _data;
    public List<WitchPitchConfigItem> items;

    public void Init()
    {
        // The config key is the enum member's name, via nameof.
        const string key = nameof(ConfEnumsFileEnum.witchPitch);
        Dictionary<string, MTJSONObject> configJson = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(key).dict;
        if(configJson != null)
        {
            // More than one object only logs; the first object the enumerator yields is still
            // used.
            if(configJson.Count != 1)
            {
                Debug.LogError("WitchPitchConfig::Init: Config should has only one object.");
            }

            var enumerator = configJson.GetEnumerator();
            enumerator.MoveNext();
            _data = enumerator.Current.Value.dict;

            items = new List<WitchPitchConfigItem>();

            enumerator = _data.GetEnumerator();
            while(enumerator.MoveNext())
            {
                Dictionary<string, MTJSONObject> tmpData = enumerator.Current.Value.dict;
                WitchPitchConfigItem tmpItem = new WitchPitchConfigItem();
                tmpItem.key = tmpData["key"].s;
                tmpItem.weights = new List<int>();
                tmpItem.awards = new List<SystemAwardItem>();
                for(int i = 0; i < AwardCount; ++i)
                {
                    MTJSONObject awardsJson = tmpData["awards" + (i + 1)];
                    // A slot that is not a one-element list is logged, and reading goes on with
                    // its first element.
                    if(!awardsJson.isList || awardsJson.count != 1)
                    {
                        Debug.LogError(string.Format("[WitchPitchConfig] award{0} is Error!" , i));
                    }
                    
                    List<MTJSONObject> awardsInfoList = awardsJson.list;

                    SysteItemType type = (SysteItemType)awardsInfoList[0]["type"].i;
                    int subType = awardsInfoList[0]["subType"].i;
                    int count = awardsInfoList[0]["num"].i;
                    tmpItem.awards.Add(new SystemAwardItem(type,subType,count));
                    int weights = awardsInfoList[0]["weights"].i;
                    tmpItem.weights.Add(weights);
                }
                items.Add(tmpItem);
            }
        }
        else
        {
            Debug.LogError("WitchPitchConfig::Init: Config is null.");
        }
    }
}
