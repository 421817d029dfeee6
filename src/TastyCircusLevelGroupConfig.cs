using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One group of circus levels, played in order; its rewards are given when the last one is won.
/// </summary>
public class TastyCircusLevelGroupConfigItem
{
    public string levelGroupId;
    public int number;
    public List<int> levels;
    public List<SystemAwardItem> rewards;
}

/// <summary>
/// The circus sheet "levelGroupConf", groups in file order.
/// </summary>
public class TastyCircusLevelGroupConfig
{
    private static TastyCircusLevelGroupConfig _current;
    public static TastyCircusLevelGroupConfig Current
    {
        get
        {
            if (_current == null) _current = new TastyCircusLevelGroupConfig();
            return _current;
        }
    }

    public static List<TastyCircusLevelGroupConfigItem> levelGroup = new List<TastyCircusLevelGroupConfigItem>();

    public void Init()
    {
        levelGroup.Clear();
        var rows = ConfigSheet.Rows(TastyCircusConfEnumsFileEnum.levelGroupConf.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            TastyCircusLevelGroupConfigItem item = new TastyCircusLevelGroupConfigItem();
            item.levelGroupId = p.Value.GetString(KeylevelGroupConfEnum.id.ToString(), p.Key);
            item.number = p.Value.GetInt(KeylevelGroupConfEnum.number.ToString(), levelGroup.Count + 1);
            item.levels = ConfigSheet.Ints(p.Value.Get(KeylevelGroupConfEnum.level.ToString()));
            item.rewards = ConfigSheet.Awards(p.Value.Get(KeylevelGroupConfEnum.reward.ToString()));
            levelGroup.Add(item);
        }
    }
}
