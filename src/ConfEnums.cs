/*
 * Holds the ordered list of configuration file names under one shared static array, so other code
 * can refer to the whole set of configuration files from one place.
 */
using UnityEngine;

public  static class ConfEnums
{
    /// <summary>
    /// Order and spelling are kept as listed, and several names repeat with a "cn" suffix.
    /// </summary>
    public static readonly string[] fileNames = new string[]
         {"CommonConf", "OnLineSale", "TimeLimitedSale", "IAP", "HardLevel", "FiveLevelsZone" ,"EightLevelsZone","LemonStand","Activity", "ItemTypeConf", "PropConf","StartPropConf" ,"StartBombConf" ,"witchPitch","levelOpenWheel","DailyBonus","FreeGift", "add5Roulette","Adloseshow","Add5Moves","DiamondPay","PropPay","Quest","QuestIllustration","Achievement","FriendCountAward","ElimConf","BombWeight","BombGen","LvPropConf","CommonConfcn" , "PropConfcn" ,"StartPropConfcn","Mechanism","TurnConf","PropPaycn","DiamondPaycn","IAPcn" ,"OldDailyBonus","DiscountConf"};
}
