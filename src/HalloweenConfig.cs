/*
 * Holds the Halloween settings as static fields that start with built-in defaults. Init reads the
 * "halloweenConf" key/value sheet and overwrites the fields from it. Each number is read with its
 * current value as the fallback. Each list is replaced only when its key is present. The Current
 * instance only gives access to Init, since every field is static, so a second Init reads the
 * sheet again over the present values.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The Halloween key/value sheet "halloweenConf"; keys are the halloweenConfEnum names.
/// </summary>
public class HalloweenConfig
{
    private static HalloweenConfig _current;
    public static HalloweenConfig Current
    {
        get
        {
            if (_current == null) _current = new HalloweenConfig();
            return _current;
        }
    }

    public static int halloweenTicketsMax = 5;
    public static int halloweenOpenWheelStartGroup = 1;
    public static int halloweenLotteryType1MaxTime = 10;
    public static List<int> halloweenLevelWinCoin = new List<int>();
    public static int halloweenLevelBombCoin;
    public static List<string> halloweenLotteryNewAward = new List<string>();
    public static int halloweenLotteryPay = 1;
    public static int halloweenLotteryAutoCoin = int.MaxValue;
    public static int halloweenCoinToDiamond = 1;

    public void Init()
    {
        // Every lookup below goes to this one key/value map. Each key is the name of a
        // halloweenConfEnum member.
        var v = ConfigSheet.Values(HalloweenConfEnumsFileEnum.halloweenConf.ToString());
        // The sheet key here is halloweenTickets, so this field's name differs from its key.
        halloweenTicketsMax = ConfigSheet.Int(v, halloweenConfEnum.halloweenTickets.ToString(), halloweenTicketsMax);
        halloweenOpenWheelStartGroup = ConfigSheet.Int(v, halloweenConfEnum.halloweenOpenWheelStartGroup.ToString(), halloweenOpenWheelStartGroup);
        halloweenLotteryType1MaxTime = ConfigSheet.Int(v, halloweenConfEnum.halloweenLotteryType1MaxTime.ToString(), halloweenLotteryType1MaxTime);
        MTJSONObject j;
        // Without this key the earlier list stays, which by default is empty.
        if (v.TryGetValue(halloweenConfEnum.halloweenLevelWinCoin.ToString(), out j)) halloweenLevelWinCoin = ConfigSheet.Ints(j);
        halloweenLevelBombCoin = ConfigSheet.Int(v, halloweenConfEnum.halloweenLevelBombCoin.ToString(), halloweenLevelBombCoin);
        if (v.TryGetValue(halloweenConfEnum.halloweenLotteryNewAward.ToString(), out j)) halloweenLotteryNewAward = ConfigSheet.Strings(j);
        halloweenLotteryPay = ConfigSheet.Int(v, halloweenConfEnum.halloweenLotteryPay.ToString(), halloweenLotteryPay);
        halloweenLotteryAutoCoin = ConfigSheet.Int(v, halloweenConfEnum.halloweenLotteryAutoCoin.ToString(), halloweenLotteryAutoCoin);
        halloweenCoinToDiamond = ConfigSheet.Int(v, halloweenConfEnum.halloweenCoinToDiamond.ToString(), halloweenCoinToDiamond);
    }
}
