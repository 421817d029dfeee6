/*
 * Holds the monopoly tuning numbers as static fields with built-in defaults, and Init overwrites
 * them from the common config sheet. Callers read the static fields directly, so the defaults are
 * in effect until Init runs. Instance gives an object to call Init on, but the values themselves
 * are static and shared.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The monopoly key/value sheet "monopolyCommonConf"; keys are the monopolyCommonConfEnum names.
/// </summary>
public class MonopolyCommonConfig
{
    private static MonopolyCommonConfig _instance;
    public static MonopolyCommonConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new MonopolyCommonConfig();
            return _instance;
        }
    }

    /// <summary>
    /// These defaults stay in effect until Init runs. Each read in Init passes the field's current
    /// value as the fallback, so a key that is absent from the sheet keeps that value.
    /// </summary>
    public static int monopolyDiceRecoverInterval = 1;
    public static int monopolyDiceMax6Time = 10;
    /// <summary>
    /// The three level lists start empty and stay empty if the sheet lacks their key.
    /// </summary>
    public static List<int> monopolyLevelInitial = new List<int>();
    public static List<int> monopolyLevelMedium = new List<int>();
    public static List<int> monopolyLevelHard = new List<int>();
    public static float monopolyCakeMaterial = 1f;
    public static int monopolyIncrease;
    public static int monopolyCloseReward;
    public static int monopolyCloseLoopReward;
    public static int monopolyBuyDice = 5;
    public static int monopolyDiamondPriceOfBuyDice = 10;
    /// <summary>The dice value shown with the special dice face.</summary>
    public static int monopolySpecialDiceNum = 6;

    public void Init()
    {
        var v = ConfigSheet.Values(MonopolyConfEnumsFileEnum.monopolyCommonConf.ToString());
        monopolyDiceRecoverInterval = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyDiceRecoverInterval.ToString(), monopolyDiceRecoverInterval);
        monopolyDiceMax6Time = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyDiceMax6Time.ToString(), monopolyDiceMax6Time);
        // A list is replaced only when its key is found through TryGetValue, so a missing key
        // keeps the previous list.
        MTJSONObject j;
        if (v.TryGetValue(monopolyCommonConfEnum.monopolyLevelInitial.ToString(), out j)) monopolyLevelInitial = ConfigSheet.Ints(j);
        if (v.TryGetValue(monopolyCommonConfEnum.monopolyLevelMedium.ToString(), out j)) monopolyLevelMedium = ConfigSheet.Ints(j);
        if (v.TryGetValue(monopolyCommonConfEnum.monopolyLevelHard.ToString(), out j)) monopolyLevelHard = ConfigSheet.Ints(j);
        monopolyCakeMaterial = ConfigSheet.Float(v, monopolyCommonConfEnum.monopolyCakeMaterial.ToString(), monopolyCakeMaterial);
        monopolyIncrease = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyIncrease.ToString(), monopolyIncrease);
        monopolyCloseReward = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyCloseReward.ToString(), monopolyCloseReward);
        monopolyCloseLoopReward = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyCloseLoopReward.ToString(), monopolyCloseLoopReward);
        monopolyBuyDice = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyBuyDice.ToString(), monopolyBuyDice);
        monopolyDiamondPriceOfBuyDice = ConfigSheet.Int(v, monopolyCommonConfEnum.monopolyDiamondPriceOfBuyDice.ToString(), monopolyDiamondPriceOfBuyDice);
        // This key is looked up by a literal string rather than by a monopolyCommonConfEnum name.
        monopolySpecialDiceNum = ConfigSheet.Int(v, "monopolySpecialDiceNum", monopolySpecialDiceNum);
    }
}
