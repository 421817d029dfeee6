/*
 * Loads the free gift tiers from the game configuration into a singleton list and totals their
 * counts. Init takes the first top-level object of the FreeGift file and reads each child into a
 * FreeGiftConfigItem with its "id", "number", "awardType" and "awards" list. It adds each tier's
 * number to maxNum. Failures are only logged.
 */
using System.Collections.Generic;

using QuabeRex;
using QuabeRex.Utils;

[System.Serializable]
public class FreeGiftConfigItem
{
    public string ID;

    public int num;
    public FreeGiftType awardType;
    public List<SystemAwardItem> awardItems = new List<SystemAwardItem>();
}

public class FreeGiftConfig
{
    private static FreeGiftConfig _instance;

    public List<FreeGiftConfigItem> items;

    /// <summary>
    /// Sum of every loaded item's num. Init adds to it without resetting it; for example, tiers of
    /// 2, 3 and 5 give 10 after one load.
    /// </summary>
    public int maxNum;
    /// <summary>
    /// Private, so Current is the only way to get an instance.
    /// </summary>
    private FreeGiftConfig()
    {
    }

    public static FreeGiftConfig Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new FreeGiftConfig();
            }
            return _instance;
        }
    }

    public void Init()
    {
        var json = GameConfig.Instance.GetConfig(ConfEnumsFileEnum.FreeGift.ToString(), false);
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
                // Items keep the order in which the dictionary enumerates them, and unlike
                // FriendCountAwardConfig, nothing sorts them.
                items = new List<FreeGiftConfigItem>(awardDict.Count);

                awardDictEn = awardDict.GetEnumerator();
                while (awardDictEn.MoveNext())
                {

                    var subJson = awardDictEn.Current.Value.dict;
                    var item = new FreeGiftConfigItem();
                    item.ID = subJson["id"].s;
                    item.num = subJson["number"].i;
                    item.awardType = (FreeGiftType)subJson["awardType"].i;
                    var jAward = subJson["awards"].list;
                    for (int j = 0; j < jAward.Count; j++)
                    {
                        var subJAward = jAward[j].dict;
                        // Each award entry is expected to hold exactly type, subType and num. A
                        // wrong count is only logged, and the three keys are still read.
                        if (subJAward.Count != 3)
                        {
                            UnityEngine.Debug.LogError("[FreeGiftConfig] jAward.Count != 3, j = " + j);
                        }
                        SysteItemType awardType = (SysteItemType)subJAward["type"].i;
                        int subType = subJAward["subType"].i;
                        int num = subJAward["num"].i;
                        item.awardItems.Add(new SystemAwardItem(awardType, subType, num));
                    }
                    maxNum += item.num;
                    items.Add(item);
                }
            }
            else
            {
                UnityEngine.Debug.LogError("FreeGiftConfig::Init: Config has no items.");
            }
        }
        else
        {
            UnityEngine.Debug.LogError("FreeGiftConfig::Init: Config is null.");
        }
    }

}
