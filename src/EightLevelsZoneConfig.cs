/*
 * Loads the EightLevelsZone table from the game config into a dictionary keyed by each row's id,
 * and serves lookups by index. Fill expects the config root to hold exactly one child dictionary.
 * Each value in that child becomes an EightLevelsZoneItem with two reward lists and two level-id
 * lists. Get reads the same dictionary, so it only finds rows after Fill has run.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex;
using QuabeRex.Utils;

public class EightLevelsZoneConfig : IConfig
{
    /// <summary>
    /// Keyed by the id read from each row, not by the JSON key. Get clamps into 1..Count, so only
    /// ids inside that range can be reached.
    /// </summary>
    private Dictionary<int, EightLevelsZoneItem> _items = new Dictionary<int, EightLevelsZoneItem>();

    public EightLevelsZoneConfig()
    {
    }

    public void Fill()
    {
        string tag = ConfEnumsFileEnum.EightLevelsZone.ToString();
        Dictionary<string, MTJSONObject> jsonObject = Singleton<GameConfig>.Instance.GetConfig(tag, false).dict;

        // Only a root with exactly one entry is accepted. An empty root or one with several
        // entries falls through to the error log and leaves _items empty.
        if (jsonObject != null && jsonObject.Count == 1) 
        {
            // Advances once to reach the single entry, then replaces jsonObject with its inner
            // dictionary so the loop walks the rows.
            Dictionary<string, MTJSONObject>.Enumerator enumerator = jsonObject.GetEnumerator();
            enumerator.MoveNext();
            jsonObject = enumerator.Current.Value.dict;

            foreach (KeyValuePair<string, MTJSONObject> kvp in jsonObject)
            {
                var configItem = new EightLevelsZoneItem();
                MTJSONObject value = kvp.Value;
                // A row without an id gets key 0, which Get can never reach because it clamps to
                // at least 1.
                int key = value.GetInt(KeyEightLevelsZoneEnum.id.ToString(), 0);
                configItem._rewards1 = new List<SystemAwardItem> ();
                MTJSONObject itemJsonObject = value.Get(KeyEightLevelsZoneEnum.rewards1.ToString());
                // If rewards1 is not a list, the list stays empty rather than null; the same holds
                // for the three lists below.
                if (itemJsonObject.isList)
                {
                    for (int i = 0; i < itemJsonObject.list.Count; i++)
                    {
                        SystemAwardItem calendarAwardRewardItem = new SystemAwardItem (itemJsonObject[i]);
                        configItem._rewards1.Add(calendarAwardRewardItem);
                    }
                }

                configItem._rewards2 = new List<SystemAwardItem> ();
                itemJsonObject = value.Get(KeyEightLevelsZoneEnum.rewards2.ToString());
                if (itemJsonObject.isList)
                {
                    for (int i = 0; i < itemJsonObject.list.Count; i++)
                    {
                        SystemAwardItem calendarAwardRewardItem = new SystemAwardItem (itemJsonObject[i]);
                        configItem._rewards2.Add(calendarAwardRewardItem);
                    }
                }

                configItem._levelIds1 = new List<int> ();
                MTJSONObject arrayJsonObject = value.Get(KeyEightLevelsZoneEnum.levelId1.ToString());
                if (arrayJsonObject.isList)
                {
                    for (int i = 0; i < arrayJsonObject.list.Count; i++)
                    {
                        // Each array element is read as an integer level id in order, so index 0
                        // is the first level of the stage.
                        int item = arrayJsonObject[i].i;
                        configItem._levelIds1.Add(item);
                    }
                }

                configItem._levelIds2 = new List<int> ();
                arrayJsonObject = value.Get(KeyEightLevelsZoneEnum.levelId2.ToString());
                if (arrayJsonObject.isList)
                {
                    for (int i = 0; i < arrayJsonObject.list.Count; i++)
                    {
                        int item = arrayJsonObject[i].i;
                        configItem._levelIds2.Add(item);
                    }
                }

                // Dictionary.Add throws on a duplicate id, which stops Fill and keeps only the
                // rows added before it.
                _items.Add(key, configItem);
            }
        }
        else
        {
            Debug.LogError("[EightLevelsZoneConfig]  JsonData is null.");
        }
    }

    public EightLevelsZoneItem Get(int key)
    {
        if (_items.Count > 0) 
        {
            // Out-of-range indexes go to the nearest end: with 4 rows, key 0 becomes 1 and key 9
            // becomes 4.
            key = Mathf.Clamp(key, 1, _items.Count);
            if (_items.ContainsKey(key))
            {
                return _items [key];
            }
        }
        // Also reached when rows exist but the clamped key is absent, for example when ids do not
        // start at 1.
        Debug.LogError("[EightLevelsZoneConfig]  ItemCount is 0.");
        return default(EightLevelsZoneItem);
    }
}
