using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One Christmas level: the level id played, its story text key, its reward and background.
/// </summary>
public class ChristmasLevelConfigItem
{
    public int level;
    public string story;
    public List<SystemAwardItem> reward;
    public string levelbg;
}

/// <summary>
/// The sheet "christmasLevel": the event's levels in play order.
/// </summary>
public class ChristmasLevelConfig
{
    public const string SheetName = "christmasLevel";

    private static ChristmasLevelConfig _instance;
    public static ChristmasLevelConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new ChristmasLevelConfig();
            return _instance;
        }
    }

    public List<ChristmasLevelConfigItem> items = new List<ChristmasLevelConfigItem>();

    public void Init()
    {
        items.Clear();
        var rows = ConfigSheet.Rows(SheetName);
        if (rows == null) return;
        foreach (var p in rows)
        {
            ChristmasLevelConfigItem item = new ChristmasLevelConfigItem();
            item.level = p.Value.GetInt(KeychristmasLevelEnum.level.ToString(), 0);
            item.story = p.Value.GetString(KeychristmasLevelEnum.story.ToString(), string.Empty);
            item.reward = ConfigSheet.Awards(p.Value.Get(KeychristmasLevelEnum.reward.ToString()));
            item.levelbg = p.Value.GetString(KeychristmasLevelEnum.levelbg.ToString(), string.Empty);
            items.Add(item);
        }
    }

    /// <summary>The item at a 0-based position in the event, or null past the end.</summary>
    public ChristmasLevelConfigItem Get(int index)
    {
        return index >= 0 && index < items.Count ? items[index] : null;
    }
}
