/*
 * Holds the outcome of a deep link reward request: its reward type, the raw award string and that
 * string parsed into a map from item id to amount. HandleRequestResult stores the type and string
 * and refills the shared RewardDic through HandleAward. DeepLinkTrack later reads that map and the
 * type to send a tracking event. The map is created lazily and reused, so each new result replaces
 * the previous contents.
 */
using System;
using System.Collections.Generic;
using QuabeRex;


public class DeepLinkRewardHelper : Singleton<DeepLinkRewardHelper>
{
    #region Property

    /// <summary>
    /// 领取奖励类型
    /// </summary>
    private DeepLinkRewardType _rewardType;
    public DeepLinkRewardType RewardType
    {
        get
        {
            return _rewardType;
        }
        set
        {
            _rewardType = value;
        }
    }

    private string _awardStr;
    public string AwardStr
    {
        get { return _awardStr; }
    }

    /// <summary>
    /// 做了解析出来的Award 数据
    /// </summary>
    private Dictionary<int, int> _rewardDic;
    public Dictionary<int, int> RewardDic
    {
        get
        {
            if (_rewardDic == null)
            {
                _rewardDic = new Dictionary<int, int>();
            }
            return _rewardDic;
        }
    }

    #endregion
    /// <summary>
    /// 请求种类
    /// </summary>
    /// <param name="type"></param>
    public void HandleRequestResult(int type, string award)
    {
        // The int is cast without a range check, e.g. 1 is Valid and 2 is HasGot.
        _rewardType = (DeepLinkRewardType)type;
        _awardStr = award;
        HandleAward(RewardDic, _awardStr);
    }

    /// <summary>
    /// 处理奖励
    /// </summary>
    /// <param name="awardStr">奖励字符串</param>
    public static void HandleAward(Dictionary<int, int> rewardDic ,string awardStr)
    {
        // Clearing first makes each call replace earlier rewards rather than merge with them.
        rewardDic.Clear();

        // Entries are split by ';'; e.g. "item_1001_3;cash_50" gives {1001: 3, diamond id: 50}.
        string[] awardArray = awardStr.Split(';');
        for (int i = 0; i < awardArray.Length; i++)
        {
            //itemId_num
            string[] idArray = awardArray[i].Split('_');

            int key = 0;
            int value = 0;

            if (awardArray[i].StartsWith("item"))
            {
                // A wrong part count is only logged, and parsing continues with the parts that are
                // present.
                if (idArray.Length != 3)
                {
                    UnityEngine.Debug.LogError("The AwardStr format is error! awardStr : " + awardArray[i]);
                }
                key = int.Parse(idArray[1]);
                value = int.Parse(idArray[2]);
            }
            else if (awardArray[i].StartsWith("cash"))
            {
                if (idArray.Length != 2)
                {
                    UnityEngine.Debug.LogError("The AwardStr format is error! awardStr : " + awardArray[i]);
                }
                // Currency and energy entries carry no id in the string; their key is the system
                // item id from UserModel.
                key = UserModel.GetSystemId(SysteItemType.Diamond);
                value = int.Parse(idArray[1]);
            }
            else if (awardArray[i].StartsWith("energy"))
            {
                if (idArray.Length != 2)
                {
                    UnityEngine.Debug.LogError("The AwardStr format is error! awardStr : " + awardArray[i]);
                }
                key = UserModel.GetSystemId(SysteItemType.Energy);
                value = int.Parse(idArray[1]);
            }
            else if (awardArray[i].StartsWith("infiniteEnergy"))
            {
                if (idArray.Length != 2)
                {
                    UnityEngine.Debug.LogError("The AwardStr format is error! awardStr : " + awardArray[i]);
                }
                key = UserModel.GetSystemId(SysteItemType.UnlimitEnergy);
                value = int.Parse(idArray[1]);
            }

            //Ensures that there are no duplicate keys
            if (!rewardDic.ContainsKey(key))
            {
                rewardDic.Add(key, value);
            }
            else
            {
                UnityEngine.Debug.LogError("The AwardStr is contains repeat config! award id : " + key);
            }
        }
    }

    /// <summary>
    /// Deep Link 领取统计
    /// </summary>
    public static void DeepLinkTrack()
    {
        Dictionary<int, int>.Enumerator itor = Instance.RewardDic.GetEnumerator();
        System.Text.StringBuilder rewardItems = new System.Text.StringBuilder(string.Empty);
        while (itor.MoveNext())
        {
            // A comma goes before every pair but the first, giving e.g. "1001.3,5.50".
            if(rewardItems.ToString() != string.Empty)
            {
                rewardItems.Append(",");
            }
            rewardItems.Append(itor.Current.Key.ToString());
            rewardItems.Append(".");
            rewardItems.Append(itor.Current.Value.ToString());
        }
        // The pairs are sent in dictionary enumeration order, together with the reward type as an
        // int.
        Tracker.Instance.TackDeepLink(DeepLinkHelper.DeepLinkID, (int)DeepLinkRewardHelper.Instance.RewardType, rewardItems.ToString());
    }
}
