using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The circus key/value sheet "tastyCircusConf"; keys are the tastyCircusConfEnum names.
/// </summary>
public class TastyCircusConfig
{
    private static TastyCircusConfig _current;
    public static TastyCircusConfig Current
    {
        get
        {
            if (_current == null) _current = new TastyCircusConfig();
            return _current;
        }
    }

    public static int tastyCircusTicketsMax = 5;
    public static int tastyCircusOpenWheelStartGroup = 1;
    public static int tastyCircusLotteryType1MaxTime = 10;
    /// <summary>Coins for winning the level at each index of a group.</summary>
    public static List<int> tastyCircusLevelWinCoin = new List<int>();
    public static int tastyCircusLevelBombCoin;
    /// <summary>Lottery item ids drawn in this order for the first draws.</summary>
    public static List<string> tastyCircusLotteryNewAward = new List<string>();
    public static int tastyCircusLotteryPay = 1;
    /// <summary>A coin total that opens the lottery box by itself on the circus screen.</summary>
    public static int tastyCircusLotteryAutoCoin = int.MaxValue;
    public static int tastyCirusCoinToDiamond = 1;

    public void Init()
    {
        var v = ConfigSheet.Values(TastyCircusConfEnumsFileEnum.tastyCircusConf.ToString());
        tastyCircusTicketsMax = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusTickets.ToString(), tastyCircusTicketsMax);
        tastyCircusOpenWheelStartGroup = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusOpenWheelStartGroup.ToString(), tastyCircusOpenWheelStartGroup);
        tastyCircusLotteryType1MaxTime = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusLotteryType1MaxTime.ToString(), tastyCircusLotteryType1MaxTime);
        MTJSONObject j;
        if (v.TryGetValue(tastyCircusConfEnum.tastyCircusLevelWinCoin.ToString(), out j)) tastyCircusLevelWinCoin = ConfigSheet.Ints(j);
        tastyCircusLevelBombCoin = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusLevelBombCoin.ToString(), tastyCircusLevelBombCoin);
        if (v.TryGetValue(tastyCircusConfEnum.tastyCircusLotteryNewAward.ToString(), out j)) tastyCircusLotteryNewAward = ConfigSheet.Strings(j);
        tastyCircusLotteryPay = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusLotteryPay.ToString(), tastyCircusLotteryPay);
        tastyCircusLotteryAutoCoin = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusLotteryAutoCoin.ToString(), tastyCircusLotteryAutoCoin);
        tastyCirusCoinToDiamond = ConfigSheet.Int(v, tastyCircusConfEnum.tastyCircusCoinToDiamond.ToString(), tastyCirusCoinToDiamond);
    }
}
