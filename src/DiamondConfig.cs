/*
 * Loads the diamond purchase offers from the game configuration into a singleton list sorted by
 * each offer's order value. Init takes the first top-level object of the DiamondPay file and reads
 * every child entry into a DiamondPayItem, and every listed key must be present. Errors are only
 * logged, and diamondPayItems stays null until an Init finds at least one entry.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using QuabeRex;
using QuabeRex.Utils;

[System.Serializable]
public class DiamondPayItem
{
    public string iapKey;
    public int order;
    public int num;
    public int disNum;
    public bool isDis;
    public string icon;
    public int special;
    public DiamondIApType type;
}


public class DiamondPayConfig
{
    public List<DiamondPayItem> diamondPayItems;

    private static DiamondPayConfig _instance;

    /// <summary>
    /// Private, so Current is the only way to get an instance.
    /// </summary>
    private DiamondPayConfig()
    {

    }

    public static DiamondPayConfig Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DiamondPayConfig();
            }
            return _instance;
        }
    }

    public void Init()
    {
        string file = ConfEnumsFileEnum.DiamondPay.ToString();
        var json = GameConfig.Instance.GetConfig(file, false);
        var dict = json.dict;
        if (dict != null)
        {
            if (dict.Count != 1)
            {
                // This check only logs. The first enumerated entry is used and any others are
                // ignored.
                Debug.LogError("DiamondPayConfig::Init: Config should has only one object.");
            }
            Dictionary<string, MTJSONObject>.Enumerator dictEn = dict.GetEnumerator();
            dictEn.MoveNext();
            var payDict = dictEn.Current.Value.dict;
            if (payDict.Count > 0)
            {
                // Reuses the enumerator variable for the inner dictionary, since the outer one is
                // no longer needed once the first entry is read.
                diamondPayItems = new List<DiamondPayItem>(payDict.Count);
                dictEn = payDict.GetEnumerator();
                while (dictEn.MoveNext())
                {
                    var subJson = dictEn.Current.Value.dict;
                    var item = new DiamondPayItem();
                    item.order = subJson["order"].i;
                    item.iapKey = subJson["iapKey"].s;
                    item.num = subJson["num"].i;
                    item.disNum = subJson["disNum"].i;
                    // Only the integer 1 means discounted, so 0, 2 or any other value gives false.
                    item.isDis = subJson["isDis"].i == 1;
                    item.icon = subJson["icon"].s;
                    item.special = subJson["special"].i;
                    item.type = (DiamondIApType)subJson["type"].i;
                    diamondPayItems.Add(item);
                }
                // Orders entries by ascending order. For example, entries with order 3, 1 and 2
                // end up as 1, 2, 3.
                diamondPayItems.Sort((DiamondPayItem x, DiamondPayItem y)=>
                {
                    if (x.order < y.order)
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                });
            }
            else
            {
                Debug.LogError("DiamondPayConfig::Init: Config has no items.");
            }
        }
        else
        {
            Debug.LogError("DiamondPayConfig::Init: Config is null.");
        }
    }

}
