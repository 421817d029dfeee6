using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// The sheet "halloweenLevelLoseGet": rewards for losing, keyed by level, as in the circus one.
/// </summary>
public static class HalloweenLevelLoseGetConfig
{
    public static Dictionary<int, CircusLevelLoseGetItem> data = new Dictionary<int, CircusLevelLoseGetItem>();

    public static void Init()
    {
        data.Clear();
        var rows = ConfigSheet.Rows(HalloweenConfEnumsFileEnum.halloweenLevelLoseGet.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            data[p.Value.GetInt(KeyhalloweenLevelLoseGetEnum.level.ToString(), 0)] = new CircusLevelLoseGetItem(p.Value.dict);
        }
    }
}
