using System;
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One square of the board: what it is and its number (material amount or reward index).
/// </summary>
public class MonoPolyFigConfigItem
{
    public int id;
    public MonopolyDataModel.ChessType type;
    public int result;
}

/// <summary>
/// The "monopolyFig" sheet: the board squares ordered by id.
/// </summary>
public class MonoPolyFigConfig
{
    private static MonoPolyFigConfig _instance;
    public static MonoPolyFigConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new MonoPolyFigConfig();
            return _instance;
        }
    }

    public List<MonoPolyFigConfigItem> items = new List<MonoPolyFigConfigItem>();

    public void Init()
    {
        items.Clear();
        var rows = ConfigSheet.Rows(MonopolyConfEnumsFileEnum.monopolyFig.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            MonoPolyFigConfigItem item = new MonoPolyFigConfigItem();
            item.id = p.Value.GetInt(KeymonopolyFigEnum.id.ToString(), items.Count);
            // fig is the square type, by name ("go", "material1", ...) or by number.
            MTJSONObject fig = p.Value.Get(KeymonopolyFigEnum.fig.ToString());
            MonopolyDataModel.ChessType t;
            if (fig != null && !string.IsNullOrEmpty(fig.s) && Enum.TryParse(fig.s, true, out t)) item.type = t;
            else if (fig != null) item.type = (MonopolyDataModel.ChessType)fig.i;
            item.result = p.Value.GetInt(KeymonopolyFigEnum.result.ToString(), 0);
            items.Add(item);
        }
        items.Sort((a, b) => a.id.CompareTo(b.id));
    }
}
