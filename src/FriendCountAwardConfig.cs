/*
 * Loads the friend-count reward thresholds from the game configuration into a singleton list
 * sorted by required friend count. Init takes the first top-level object of the FriendCountAward
 * file and reads each child into an item with its num, icon, award image and award list. It
 * records the highest num as maxNum. Failures are only logged, and items stays null until a load
 * finds at least one entry.
 */
using System;
using System.Collections.Generic;

using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

[System.Serializable]
public class FriendCountAwardConfigItem
{
    public int num;
    public string icon;
    public string awardImage;
    public List<SystemAwardItem> awardItems = new List<SystemAwardItem>();
}

public class FriendCountAwardConfig
{
    private static FriendCountAwardConfig _instance;

    public List<FriendCountAwardConfigItem> items;

    /// <summary>
    /// Largest num across the loaded items; for example, thresholds of 5, 10 and 3 give 10. Init
    /// does not reset it.
    /// </summary>
    public int maxNum;

    private FriendCountAwardConfig()
    {
    }

    public static FriendCountAwardConfig Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FriendCountAwardConfig();
            }
            return _instance;
        }
    }

    public void Init()
    {
        var json = GameConfig.Instance.GetConfig(ConfEnumsFileEnum.FriendCountAward.ToString(), false);
        var dict = json.dict;
        if (dict != null)
        {
            if (dict.Count != 1)
            {
                UnityEngine.Debug.LogError("FriendCountAwardConfig::Init: Config should has only one object.");
            }
            var awardDictEn = dict.GetEnumerator();
            awardDictEn.MoveNext();
            var awardDict = awardDictEn.Current.Value.dict;
            if (awardDict.Count > 0)
            {
                items = new List<FriendCountAwardConfigItem>(awardDict.Count);

                // Reuses the enumerator variable for the inner dictionary after the first
                // top-level entry has been taken.
                awardDictEn = awardDict.GetEnumerator();
                while (awardDictEn.MoveNext())
                {
                    var subJson = awardDictEn.Current.Value.dict;
                    var item = new FriendCountAwardConfigItem();
                    item.num = subJson["num"].i;
                    item.icon = subJson["icon"].s;
                    item.awardImage = subJson["awardImage"].s;
                    var jAward = subJson["awards"].list;
                    for (int j = 0; j < jAward.Count; j++)
                    {
                        var subJAward = jAward[j].dict;
                        // Expects exactly type, subType and num. Other counts are only logged, and
                        // the three keys are still read.
                        if (subJAward.Count != 3)
                        {
                            UnityEngine.Debug.LogError("[FriendCountAwardConfig] jAward.Count != 3, j = " + j);
                        }
                        SysteItemType awardType = (SysteItemType)subJAward["type"].i;
                        int subType = subJAward["subType"].i;
                        int num = subJAward["num"].i;
                        item.awardItems.Add(new SystemAwardItem(awardType, subType, num));
                    }
                    // Mathf.Max keeps the highest threshold seen, whatever order the entries are
                    // enumerated in.
                    maxNum = Mathf.Max(item.num, maxNum);
                    items.Add(item);
                }
                // Sorts ascending by num, so the list runs from the smallest threshold to the
                // largest. For example, 10, 3 and 5 become 3, 5, 10.
                items.Sort((FriendCountAwardConfigItem x, FriendCountAwardConfigItem y) =>
                {
                    if (x.num < y.num)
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
                UnityEngine.Debug.LogError("FriendCountAwardConfig::Init: Config has no items.");
            }
        }
        else
        {
            UnityEngine.Debug.LogError("FriendCountAwardConfig::Init: Config is null.");
        }
    }

}
