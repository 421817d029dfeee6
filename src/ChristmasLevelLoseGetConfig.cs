/*
 * Loads the consolation rewards into a dictionary keyed by fail count, which ChristmasLevelFailBox
 * looks up with the number of failed tries. Init clears the dictionary first, so a reload replaces
 * the old contents.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The sheet "christmasLevelLoseGet": a consolation reward keyed by the number of failed tries.
/// </summary>
public class ChristmasLevelLoseGetConfig
{
    public const string SheetName = "christmasLevelLoseGet";

    private static ChristmasLevelLoseGetConfig _instance;
    public static ChristmasLevelLoseGetConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new ChristmasLevelLoseGetConfig();
            return _instance;
        }
    }

    public Dictionary<int, List<SystemAwardItem>> items = new Dictionary<int, List<SystemAwardItem>>();

    public void Init()
    {
        items.Clear();
        var rows = ConfigSheet.Rows(SheetName);
        if (rows == null) return;
        foreach (var p in rows)
        {
            // The indexer assignment means a repeated loseTimes keeps the later row's rewards
            // instead of throwing.
            items[p.Value.GetInt(KeychristmasLevelLoseGetEnum.loseTimes.ToString(), 0)] = ConfigSheet.Awards(p.Value.Get(KeychristmasLevelLoseGetEnum.reward.ToString()));
        }
    }
}
