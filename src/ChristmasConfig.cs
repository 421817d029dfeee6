/*
 * Holds the Christmas event's tunables as static fields with built-in defaults, and Init
 * overwrites them from the "christmasConf" key/value sheet. Callers such as the bell shop and
 * ChristmasManager read the static fields directly, so they see the defaults until Init has run.
 */
using QuabeRex.Utils;

/// <summary>
/// The Christmas key/value sheet "christmasConf"; keys are the christmasConfEnum names.
/// </summary>
public class ChristmasConfig
{
    public const string SheetName = "christmasConf";

    private static ChristmasConfig _instance;
    public static ChristmasConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new ChristmasConfig();
            return _instance;
        }
    }

    /// <summary>
    /// The cap on bells: ChristmasManager uses it as the energy maximum, and the buy box refills up
    /// to it and shows it in its text.
    /// </summary>
    public static int christmasBellsMax = 5;
    public static int christmasDiamondPriceOfFullBells = 100;
    /// <summary>Seconds to recover one bell.</summary>
    public static int christmasBellsRecoverInterval = 1800;
    public static int christmasStartBoosterOpenLevel = 1;

    public void Init()
    {
        // Each read passes the field's current value as the fallback, and each sheet key is the
        // enum member's name.
        var v = ConfigSheet.Values(SheetName);
        christmasBellsMax = ConfigSheet.Int(v, christmasConfEnum.christmasBellsMax.ToString(), christmasBellsMax);
        christmasDiamondPriceOfFullBells = ConfigSheet.Int(v, christmasConfEnum.christmasDiamondPriceOfFullBells.ToString(), christmasDiamondPriceOfFullBells);
        christmasBellsRecoverInterval = ConfigSheet.Int(v, christmasConfEnum.christmasBellsRecoverInterval.ToString(), christmasBellsRecoverInterval);
        christmasStartBoosterOpenLevel = ConfigSheet.Int(v, christmasConfEnum.christmasStartBoosterOpenLevel.ToString(), christmasStartBoosterOpenLevel);
    }
}
