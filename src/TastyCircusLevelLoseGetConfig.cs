/*
 * Loads the level-lose reward table into a static dictionary keyed by level. Init reads the first
 * top-level object and builds one CircusLevelLoseGetItem per child entry, keyed by its "level"
 * value. Each item turns its "reward" list into award items.
 */
using System.Collections.Generic;
using UnityEngine;
using QuabeRex.Utils;

public class CircusLevelLoseGetConfig
{
    public static Dictionary<int, CircusLevelLoseGetItem> data = new Dictionary<int, CircusLevelLoseGetItem>();

    public static void Init()
    {
        var filename = TastyCircusConfEnumsFileEnum.levelLoseGet.ToString();
        var orgJson = GameConfig.Instance.GetConfig(filename).dict;
        if (orgJson != null)
        {
            if (orgJson.Count != 1)
            {
                Debug.LogErrorFormat("{0} :: {1} :: {2}", "TastyCircusConfig", "Init", "Config should has only one object.");
            }
            var enmr = orgJson.GetEnumerator();
            enmr.MoveNext();
            var l1 = enmr.Current.Value.dict;
            enmr = l1.GetEnumerator();
            while (enmr.MoveNext())
            {
                var l2 = enmr.Current.Value.dict;
                var key = l2["level"].i;
                // Add throws if two entries share a level, and also if Init runs again, because
                // data is static and keeps earlier keys.
                data.Add(key, new CircusLevelLoseGetItem(l2));
            }
        }
        else
        {
            Debug.LogErrorFormat("{0} :: {1} :: {2}", "TastyCircusConfig", "Init", "Config is null.");
        }
    }
}

public class CircusLevelLoseGetItem
{
    public List<SystemAwardItem> awards = new List<SystemAwardItem>();

    public CircusLevelLoseGetItem(Dictionary<string, MTJSONObject> v)
    {
        // A missing "reward" key throws; an empty list gives an item with no awards.
        var list = v["reward"].list;
        for (var i = 0; i < list.Count; i++)
        {
            awards.Add(new SystemAwardItem(list[i]));
        }
    }
}
