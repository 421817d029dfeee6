/*
 * Init rebuilds the static levelGroup list from the rows of "halloweenLevelGroupConf", one item
 * per row. It clears the list first, so a repeated call does not duplicate groups. A missing sheet
 * leaves the list empty. Current only gives access to Init.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One group of Halloween levels, played in order; its rewards are given when the last one is won.
/// </summary>
public class HalloweenLevelGroupConfigItem
{
    public string levelGroupId;
    public int number;
    public List<int> levels;
    public List<SystemAwardItem> rewards;
}

/// <summary>
/// The sheet "halloweenLevelGroupConf", groups in file order.
/// </summary>
public class HalloweenLevelGroupConfig
{
    private static HalloweenLevelGroupConfig _current;
    public static HalloweenLevelGroupConfig Current
    {
        get
        {
            if (_current == null) _current = new HalloweenLevelGroupConfig();
            return _current;
        }
    }

    public static List<HalloweenLevelGroupConfigItem> levelGroup = new List<HalloweenLevelGroupConfigItem>();

    public void Init()
    {
        levelGroup.Clear();
        var rows = ConfigSheet.Rows(HalloweenConfEnumsFileEnum.halloweenLevelGroupConf.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            HalloweenLevelGroupConfigItem item = new HalloweenLevelGroupConfigItem();
            // Without an id column, the row's key becomes the group id.
            item.levelGroupId = p.Value.GetString(KeyhalloweenLevelGroupConfEnum.id.ToString(), p.Key);
            // Without a number column, the group gets its 1-based place in the list, so the third
            // row read gets 3.
            item.number = p.Value.GetInt(KeyhalloweenLevelGroupConfEnum.number.ToString(), levelGroup.Count + 1);
            // The level and reward columns are turned into lists by the ConfigSheet helpers.
            item.levels = ConfigSheet.Ints(p.Value.Get(KeyhalloweenLevelGroupConfEnum.level.ToString()));
            item.rewards = ConfigSheet.Awards(p.Value.Get(KeyhalloweenLevelGroupConfEnum.reward.ToString()));
            levelGroup.Add(item);
        }
    }
}
