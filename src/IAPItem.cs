using System.Collections.Generic;
using QuabeRex.Purchase;

/// <summary>
/// IAP 物品
/// </summary>
[System.Serializable]
public class IAPItem
{
    /// <summary>
    /// IAP 的Key
    /// </summary>
    public string iapKey;
    /// <summary>
    /// 默认价格（表格的价格）
    /// </summary>
    public float defaultPrice;
    /// <summary>
    /// 图片
    /// </summary>
    public string icon;
    /// <summary>
    /// 描述的Key
    /// </summary>
    public string desKey;
    /// <summary>
    /// ItemType 的名称，科目类型，目前有两种，正常的和订阅的
    /// </summary>
    public MTIPurchasePlatformItemType type;
    /// <summary>
    /// 订阅的话为，天数
    /// </summary>
    public int subscribeDays;
    /// <summary>
    /// 是否购买钻石给额外赠送
    /// </summary>
    public bool hasBuyDiamondGet;

    /// <summary>
    /// 奖励物品
    /// </summary>
    public List<SystemAwardItem> awardItems = new List<SystemAwardItem>();

    public override string ToString()
    {
        string log = string.Format("[IAPItem][iapKey = {0}, defaultPrice = {1}, icon = {2}, desKey = {3}]",
            iapKey, defaultPrice, icon, desKey);
        for (int i = 0; i < awardItems.Count; i++)
        {
            // Award lines are joined with "\n\r".
            log += "\n\r" + awardItems[i].ToString();
        }
        return log;
    }

    /// <summary>
    /// 获取指定类型和子类型的奖励数量
    /// </summary>
    /// <param name="type"></param>
    /// <param name="subType"></param>
    /// <returns></returns>
    public int GetAwardNum(SysteItemType type, int subType)
    {
        int num = 0;
        for (int i = 0; i < awardItems.Count; i++)
        {
            if (awardItems[i].type == type)
            {
                // subType -1 matches every subtype of the type. With awards of the type at
                // (subType 1, num 5) and (subType 2, num 3), -1 gives 8 and 1 gives 5. No match
                // gives 0.
                if(awardItems[i].subType == subType || subType == -1)
                {
                    num += awardItems[i].num;
                }
            }
        }
        return num;

    }
}
