/*
 * Loads the activity table from game config into a dictionary keyed by each row's id, with each
 * entry holding a reward list and a level id list. Fill expects the named config to have exactly
 * one top-level entry and reads the rows from the dictionary inside it; otherwise it logs and
 * leaves _items empty.
 */
using QuabeRex;
using QuabeRex.Utils;

using System.Collections.Generic;
using UnityEngine;


public class FiveLevelsZoneItem
{
    public List<SystemAwardItem> _rewards;
    public List<int> _levelIds;
}

public class FiveLevelsZoneConfig : IConfig
{
    public Dictionary<int, FiveLevelsZoneItem> _items = new Dictionary<int, FiveLevelsZoneItem>();
    public void Fill()
    {
        string name = ConfEnumsFileEnum.FiveLevelsZone.ToString();
        Dictionary<string, MTJSONObject> list = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(name).dict;

        // Exactly one key is required; its single value's dictionary holds the rows.
        if(list != null && list.Count == 1)
        {
            var enumerator = list.GetEnumerator();
            enumerator.MoveNext();
            list = enumerator.Current.Value.dict;

            FiveLevelsZoneItem item;

            foreach (KeyValuePair<string, MTJSONObject> pairs in list)
            {
                MTJSONObject value = pairs.Value;

                // The row id becomes the dictionary key, so a repeated id makes Dictionary.Add
                // throw. Callers clamp their index to 1..count before calling Get.
                int id = value.GetInt(KeyFiveLevelsZoneEnum.id.ToString());

                item = new FiveLevelsZoneItem();

                item._rewards = new List<SystemAwardItem>();
                // rewards
                MTJSONObject awards = value.Get(KeyFiveLevelsZoneEnum.rewards.ToString());
                // A rewards value that is not a list leaves the reward list empty; level ids below
                // are handled the same way.
                if (awards.isList)
                {
                    for (int i = 0; i < awards.list.Count; i++)
                    {
                        SystemAwardItem award = new SystemAwardItem(awards[i]);
                        item._rewards.Add(award);
                    }
                }
                // levelIds
                item._levelIds = new List<int>();
                MTJSONObject ids = value.Get(KeyFiveLevelsZoneEnum.levelId.ToString());
                if (ids.isList)
                {
                    for (int i = 0; i < ids.list.Count; i++)
                    {
                        int levelId = ids[i].i;
                        item._levelIds.Add(levelId);
                    }
                }

                _items.Add(id, item);
            }
        }
        else
        {
            DebugEx.Log("FiveLevelsZoneConfig", "JsonData is null.");
        }


    }

    /// <summary>
    /// For a missing key this logs and returns null, the default for a class.
    /// </summary>
    public FiveLevelsZoneItem Get(int key)
    {
        if(_items.ContainsKey(key))
        {
            return _items[key];
        }
        DebugEx.Log("FiveLevelsZoneConfig", "The key is not exist.");
        return default(FiveLevelsZoneItem);
    }
}
