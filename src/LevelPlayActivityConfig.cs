/*
 * Loads the Activity config sheet into one LPAConf per row, stored in
 * LevelPlayActivityConfig.Current.confs under the row's id. Init must run before confs is read;
 * until then, or when the sheet has no rows, the dictionary is empty.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One timed level activity (instance zone): its levels in play order and the rewards given on
/// passing a level, keyed by that level's id.
/// </summary>
public class LPAConf
{
    public int id;
    public List<int> levels = new List<int>();
    public Dictionary<int, List<SystemAwardItem>> rewards = new Dictionary<int, List<SystemAwardItem>>();
    public string zoneName;
    public int type;
    public int zoneId;
    public bool needNetwork;
    public bool resetOnFail;
    public bool canRepeat;
    public int diamondsPerMinute;
    public bool useRank;
}

/// <summary>
/// The "Activity" sheet; confs is keyed by the activity id.
/// </summary>
public class LevelPlayActivityConfig
{
    private static LevelPlayActivityConfig _current;
    public static LevelPlayActivityConfig Current
    {
        get
        {
            // Created lazily on first access; Init is not called here, so the instance starts with
            // an empty confs.
            if (_current == null) _current = new LevelPlayActivityConfig();
            return _current;
        }
    }

    public Dictionary<int, LPAConf> confs = new Dictionary<int, LPAConf>();

    public void Init()
    {
        // Clearing first lets Init be called again to reload, so rows removed from the sheet do
        // not linger.
        confs.Clear();
        var rows = ConfigSheet.Rows(ConfEnumsFileEnum.Activity.ToString());
        if (rows == null) return;
        foreach (var p in rows)
        {
            MTJSONObject v = p.Value;
            LPAConf c = new LPAConf();
            c.id = v.GetInt(KeyActivityEnum.id.ToString(), 0);
            c.levels = ConfigSheet.Ints(v.Get(KeyActivityEnum.levelId.ToString()));
            // rewards: a list of {"level": id, "awards": [award, ...]}.
            MTJSONObject rewards = v.Get(KeyActivityEnum.rewards.ToString());
            if (rewards != null && rewards.isList)
            {
                for (int i = 0; i < rewards.list.Count; i++)
                {
                    // An entry without a level number lands under key 0, and when two entries name
                    // the same level only the later awards are kept.
                    c.rewards[rewards.list[i].GetInt("level", 0)] = ConfigSheet.Awards(rewards.list[i].Get("awards"));
                }
            }
            c.zoneName = v.GetString(KeyActivityEnum.zoneName.ToString(), string.Empty);
            c.type = v.GetInt(KeyActivityEnum.type.ToString(), 0);
            c.zoneId = v.GetInt(KeyActivityEnum.zoneId.ToString(), 0);
            c.needNetwork = v.GetBool(KeyActivityEnum.needNetwork.ToString(), false);
            c.resetOnFail = v.GetBool(KeyActivityEnum.resetOnFail.ToString(), false);
            c.canRepeat = v.GetBool(KeyActivityEnum.canRepeat.ToString(), false);
            // The per-minute diamond count is read from the timeReward column.
            c.diamondsPerMinute = v.GetInt(KeyActivityEnum.timeReward.ToString(), 0);
            c.useRank = v.GetBool(KeyActivityEnum.useRank.ToString(), false);
            // Rows sharing an id overwrite each other, so the last such row wins; rows lacking an
            // id all share 0.
            confs[c.id] = c;
        }
    }
}
