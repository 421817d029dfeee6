using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One cake: the material it needs, its icon name and the reward index (MonopolyRewardConfig)
/// drawn when it is made.
/// </summary>
public class MonopolyCakeConfigItem
{
    public int id;
    public int materialNum;
    public string cakeIcon;
    public int awards;
}

/// <summary>
/// The "monopolyCake" sheet, cakes ordered by id.
/// </summary>
public class MonopolyCakeConfig
{
    private static MonopolyCakeConfig _instance;
    public static MonopolyCakeConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new MonopolyCakeConfig();
            return _instance;
        }
    }

    public List<MonopolyCakeConfigItem> items = new List<MonopolyCakeConfigItem>();

    public void Init()
    {
        items.Clear();
        var rows = ConfigSheet.Rows(MonopolyConfEnumsFileEnum.monopolyCake.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            MonopolyCakeConfigItem item = new MonopolyCakeConfigItem();
            item.id = p.Value.GetInt(KeymonopolyCakeEnum.id.ToString(), items.Count);
            item.materialNum = p.Value.GetInt(KeymonopolyCakeEnum.material.ToString(), 0);
            item.cakeIcon = p.Value.GetString(KeymonopolyCakeEnum.cakeIcon.ToString(), "Cake1");
            item.awards = p.Value.GetInt(KeymonopolyCakeEnum.awards.ToString(), 0);
            items.Add(item);
        }
        items.Sort((a, b) => a.id.CompareTo(b.id));
    }
}
