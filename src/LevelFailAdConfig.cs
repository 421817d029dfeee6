/*
 * Lazily created singleton holding one LevelFailAdItem per level id from the Adloseshow sheet.
 * Init must run before GetItem finds anything, and GetItem answers null for an unknown level.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The weights of the three start props offered for an ad after a failed level.
/// </summary>
public class LevelFailAdItem
{
    public int times;
    public int[] propRate;
}

/// <summary>
/// The sheet "Adloseshow", one row per level id.
/// </summary>
public class LevelFailAdConfig
{
    private static LevelFailAdConfig _current;
    public static LevelFailAdConfig Current
    {
        get
        {
            if (_current == null) _current = new LevelFailAdConfig();
            return _current;
        }
    }

    private Dictionary<int, LevelFailAdItem> _items = new Dictionary<int, LevelFailAdItem>();

    public void Init()
    {
        // Init rebuilds from scratch, so calling it again drops stale rows, and a missing sheet
        // leaves the table empty.
        _items.Clear();
        var rows = ConfigSheet.Rows(ConfEnumsFileEnum.Adloseshow.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            LevelFailAdItem item = new LevelFailAdItem();
            item.times = p.Value.GetInt(KeyAdloseshowEnum.times.ToString(), 0);
            item.propRate = new int[] {
                p.Value.GetInt(KeyAdloseshowEnum.StartProp1.ToString(), 0),
                p.Value.GetInt(KeyAdloseshowEnum.StartProp2.ToString(), 0),
                p.Value.GetInt(KeyAdloseshowEnum.StartProp3.ToString(), 0) };
            // Missing cells read as 0, so a row without an id lands on key 0, and a repeated id
            // keeps the last row.
            _items[p.Value.GetInt(KeyAdloseshowEnum.id.ToString(), 0)] = item;
        }
    }

    public LevelFailAdItem GetItem(int level)
    {
        LevelFailAdItem item;
        _items.TryGetValue(level, out item);
        return item;
    }
}
