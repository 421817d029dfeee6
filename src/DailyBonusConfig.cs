/*
 * Loads the daily bonus table from the game configuration into singleton lists of per-day reward
 * entries, and does the same for an older table with a different key layout. Each Init call asks
 * GameConfig for the named file, takes the first top-level object, and turns each of its child
 * entries into one item. Problems are only logged, so the lists keep their previous contents when
 * the file has no items. Call Init on Current before reading items, because the constructors do no
 * loading.
 */
using System.Collections.Generic;

using UnityEngine;

using QuabeRex;
using QuabeRex.Utils;


public class DailyBonusConfig
{
    public List<DailyBonusConfigItem> items = new List<DailyBonusConfigItem>();

    private static DailyBonusConfig _instance;

    public DailyBonusConfig()
    {

    }

    /// <summary>
    /// Creates the shared instance on first access. The constructor is public, so other instances
    /// can still be made, and Init on them does not fill the one Current returns.
    /// </summary>
    public static DailyBonusConfig Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DailyBonusConfig();
            }
            return _instance;
        }
    }

    public void Init()
    {
        string file = ConfEnumsFileEnum.DailyBonus.ToString();
        var json = GameConfig.Instance.GetConfig(file, false);
        var dict = json.dict;
        if (dict != null)
        {
            // This check only logs. Loading continues with whichever entry the enumerator yields
            // first, and any other entries are ignored.
            if (dict.Count != 1)
            {
                Debug.LogError("DailyBonusConfig::Init: Config should has only one object.");
            }
            Dictionary<string, MTJSONObject>.Enumerator dictEn = dict.GetEnumerator();
            dictEn.MoveNext();
            var awardDict = dictEn.Current.Value.dict;
            if (awardDict.Count > 0)
            {
                // Replaces the list rather than appending to it, so repeated Init calls don't
                // duplicate days.
                items = new List<DailyBonusConfigItem>(awardDict.Count);
                int index = 0;
                foreach (var keyValPair in awardDict)
                {
                    // Incremented before use, so the first entry gets dayIndex 1 and the second
                    // gets 2, in the dictionary's enumeration order.
                    index++;
                    var subJson = keyValPair.Value.dict;
                    items.Add(new DailyBonusConfigItem(index, subJson));
                }
            }
            else
            {
                Debug.LogError("DailyBonusConfig::Init: Config has no items.");
            }
        }
        else
        {
            Debug.LogError("DailyBonusConfig::Init: Config is null.");
        }
    }

}
[System.Serializable]
public class DailyBonusConfigItem
{
    public readonly int dayIndex = -1;
    public List<DailyBonusConfigSubItem> items = new List<DailyBonusConfigSubItem>();
    public DailyBonusConfigSubItem curItem;
    public DailyBonusConfigItem(int dayIndex, Dictionary<string, MTJSONObject> table, DailyBonusConfigSubItem subItem = null)
    {
        this.dayIndex = dayIndex;
        // A day without an "Award" key keeps an empty reward list. curItem is not read from the
        // table and stays null unless a caller passes one.
        if (table.ContainsKey("Award"))
        {
            var subTable = table["Award"].list;
            for (int i = 0; i < subTable.Count; i++)
            {
                items.Add(new DailyBonusConfigSubItem(subTable[i]));
            }
        }
        curItem = subItem;
    }

}

[System.Serializable]
public class DailyBonusConfigSubItem
{
    public SysteItemType type;
    public int subType;
    public int count;
    public int weight;
    public DailyBonusConfigSubItem(MTJSONObject jAward)
    {
        type = (SysteItemType)jAward["type"].i;
        subType = jAward["subType"].i;
        count = jAward["num"].i;
        weight = jAward["weight"].i;
    }

    public DailyBonusConfigSubItem() { }

    /// <summary>
    /// Writes the same four keys the JSON constructor reads, so its output can be parsed back into
    /// an equal item.
    /// </summary>
    public MTJSONObject SerializeToJson()
    {
        var json = MTJSONObject.CreateDict();
        json.Set("type", (int)type);
        json.Set("subType", subType);
        json.Set("num", count);
        json.Set("weight", weight);
        return json;
    }

}

public class OldDailyBonusConfig
{
    public List<DailyBonusConfigSubItem> items = new List<DailyBonusConfigSubItem>();

    private static OldDailyBonusConfig _instance;

    public OldDailyBonusConfig()
    {

    }

    public static OldDailyBonusConfig Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new OldDailyBonusConfig();
            }
            return _instance;
        }
    }

    public void Init()
    {
        string file = "OldDailyBonus";
        var json = GameConfig.Instance.GetConfig(file, false);
        var dict = json.dict;
        if (dict != null)
        {
            if (dict.Count != 1)
            {
                Debug.LogError("OldDailyBonus::Init: Config should has only one object.");
            }
            Dictionary<string, MTJSONObject>.Enumerator dictEn = dict.GetEnumerator();
            dictEn.MoveNext();
            var awardDict = dictEn.Current.Value.dict;
            if (awardDict.Count > 0)
            {
                items = new List<DailyBonusConfigSubItem>(awardDict.Count);
                int index = 0;
                foreach (var keyValPair in awardDict)
                {
                    index++;
                    var subJson = keyValPair.Value.dict;
                    // The older table uses capitalised "Type", "SubType" and "Count" keys and has
                    // no weight, so weight stays 0 and the index counter is never stored.
                    var item = new DailyBonusConfigSubItem();
                    item.type = (SysteItemType)subJson["Type"].i;
                    item.subType = subJson["SubType"].i;
                    item.count = subJson["Count"].i;
                    items.Add(item);
                }
            }
            else
            {
                Debug.LogError("DailyBonusConfig::Init: Config has no items.");
            }
        }
        else
        {
            Debug.LogError("DailyBonusConfig::Init: Config is null.");
        }
    }

}
