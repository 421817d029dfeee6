/*
 * Loads dice groups from the monopolyDicesGroup sheet. Each group is indexed by id for lookup, and
 * its id is listed under its RandomCycleType in row order. Callers pick a group id of the wanted
 * type and then fetch its dice with GetItemByID. Init clears both tables first, so calling it
 * again reloads rather than appends.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One fixed sequence of dice values; type says whether it opens an event (New) or is drawn later
/// (Normal).
/// </summary>
public class MonopolyDicesGroupConfigItem
{
    public string id;
    public MonopolyDataModel.RandomCycleType type;
    public List<int> dices;
}

/// <summary>
/// The "monopolyDicesGroup" sheet; diceGroups lists the group ids of each type in file order.
/// </summary>
public class MonopolyDicesGroupConfig
{
    private static MonopolyDicesGroupConfig _instance;
    public static MonopolyDicesGroupConfig Instance
    {
        get
        {
            if (_instance == null) _instance = new MonopolyDicesGroupConfig();
            return _instance;
        }
    }

    private Dictionary<string, MonopolyDicesGroupConfigItem> _items = new Dictionary<string, MonopolyDicesGroupConfigItem>();
    public Dictionary<MonopolyDataModel.RandomCycleType, List<string>> diceGroups = new Dictionary<MonopolyDataModel.RandomCycleType, List<string>>();

    public void Init()
    {
        _items.Clear();
        diceGroups.Clear();
        var rows = ConfigSheet.Rows(MonopolyConfEnumsFileEnum.monopolyDicesGroup.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            MonopolyDicesGroupConfigItem item = new MonopolyDicesGroupConfigItem();
            // A row without an id uses its row key, and a row without a type counts as Normal.
            item.id = p.Value.GetString(KeymonopolyDicesGroupEnum.id.ToString(), p.Key);
            item.type = (MonopolyDataModel.RandomCycleType)p.Value.GetInt(KeymonopolyDicesGroupEnum.type.ToString(), (int)MonopolyDataModel.RandomCycleType.Normal);
            item.dices = ConfigSheet.Ints(p.Value.Get(KeymonopolyDicesGroupEnum.dices.ToString()));
            // A repeated id overwrites the earlier item here but is added again below, so that id
            // appears twice in its type's list.
            _items[item.id] = item;
            if (!diceGroups.ContainsKey(item.type)) diceGroups.Add(item.type, new List<string>());
            diceGroups[item.type].Add(item.id);
        }
    }

    /// <summary>
    /// Returns null for an unknown id.
    /// </summary>
    public MonopolyDicesGroupConfigItem GetItemByID(string id)
    {
        MonopolyDicesGroupConfigItem item;
        _items.TryGetValue(id, out item);
        return item;
    }
}
