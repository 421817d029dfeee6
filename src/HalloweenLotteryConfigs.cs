/*
 * Loads the Halloween lottery table from GameConfig into a lazily created shared instance. Init
 * expects the config to hold one top-level object whose values are the lottery entries. Each entry
 * becomes a HalloweenLotteryConfigItem with a weight, a type and a list of SystemAwardItem awards.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public class HalloweenLotteryConfigItem
{
    public string id;
    public int weights;
    public int type;
    public List<SystemAwardItem> awards;


}

public class HalloweenLotteryConfig
{

    static HalloweenLotteryConfig _instance = null;
    public static HalloweenLotteryConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new HalloweenLotteryConfig();
            }
            return _instance;
        }
    }

    private Dictionary<string, MTJSONObject> _data;
    public List<HalloweenLotteryConfigItem> items;

    public void Init()
    {
        string enumKey = (HalloweenConfEnumsFileEnum.halloweenLottery).ToString();
        Dictionary<string, MTJSONObject> json = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(enumKey, false).dict;
        if (json != null)
        {
            // With more than one top-level object the error is only logged, and Init goes on with
            // the first one the enumerator yields.
            if (json.Count != 1)
            {
                Debug.LogError("HalloweenLotteryConfig::Init: Config should has only one object.");
            }

            Dictionary<string, MTJSONObject>.Enumerator ie = json.GetEnumerator();
            ie.MoveNext();
            _data = ie.Current.Value.dict;
            // Each call to Init replaces items, so entries are not appended twice.
            items = new List<HalloweenLotteryConfigItem>();
            ie = _data.GetEnumerator();
            // The inner keys are not stored; each item's id comes from its own id field.
            while (ie.MoveNext())
            {
                Dictionary<string, MTJSONObject> jItem = ie.Current.Value.dict;
                HalloweenLotteryConfigItem item = new HalloweenLotteryConfigItem();
                
                item.id = jItem["id"].s;
                item.weights = jItem["weights"].i;
                item.type = jItem["type"].i;
                item.awards = new List<SystemAwardItem>();
                List<MTJSONObject> jAwards = jItem["awards"].list;
                for (int j = 0; j < jAwards.Count; j++)
                {
                    Dictionary<string, MTJSONObject> jAward = jAwards[j].dict;
                    // Each award should hold exactly type, subType and num. A different count is
                    // only logged, and a missing key still throws on lookup.
                    if (jAward.Count != 3)
                    {
                        Debug.LogError("[HalloweenLotteryConfig] jAward.Count != 3, j = " + j);
                    }
                    SysteItemType type = (SysteItemType)jAward["type"].i;
                    int subType = jAward["subType"].i;
                    int num = jAward["num"].i;
                    item.awards.Add(new SystemAwardItem(type, subType, num));
                }
                items.Add(item);
            }
        }
        else
        {
            // items keeps its previous value, which is null if Init has never succeeded.
            Debug.LogError("HalloweenLotteryConfig::Init: Config is null.");

        }

    }
}
