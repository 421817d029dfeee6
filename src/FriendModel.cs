/*
 * Holds one friend's level and per-level scores and moves them to and from JSON. A full read
 * replaces the stored data, while a sync read only raises it.
 */
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// A friend of the user as the game server reports it: name, highest level and best score per
/// level. A sync merge keeps the higher level and the higher score.
/// </summary>
public class FriendModel
{
    private readonly bool _currUser;
    private readonly Dictionary<int, int> _levelScores = new Dictionary<int, int>();

    public string Id = string.Empty;
    public string Name = string.Empty;
    public int MaxLevel;

    public FriendModel(bool currUser)
    {
        _currUser = currUser;
    }

    public int GetLevelScore(int level)
    {
        int score;
        return _levelScores.TryGetValue(level, out score) ? score : 0;
    }

    public void DeserializeFromJson(MTJSONObject json, bool sync)
    {
        Id = json.GetString("id", Id);
        Name = json.GetString("name", Name);
        int maxLevel = json.GetInt("maxLevel", MaxLevel);
        // With sync the level never drops: a stored 40 and a reported 35 keep 40, while a plain
        // read takes 35.
        MaxLevel = sync && maxLevel < MaxLevel ? MaxLevel : maxLevel;
        MTJSONObject scores = json.Get("scores");
        // Without a scores object the old scores stay, even on a plain read.
        if (scores == null || !scores.isDict)
            return;
        if (!sync)
            _levelScores.Clear();
        foreach (var pair in scores.dict)
        {
            int level;
            // Keys are level numbers written as text, as SerializeToJson writes them; any other
            // key is skipped.
            if (!int.TryParse(pair.Key, out level))
                continue;
            int score = pair.Value.i;
            // Sync keeps the higher score per level, and a level missing from the answer keeps its
            // stored score.
            if (!sync || score > GetLevelScore(level))
                _levelScores[level] = score;
        }
    }

    public MTJSONObject SerializeToJson(bool justSyncData)
    {
        MTJSONObject json = MTJSONObject.CreateDict();
        json.Set("id", Id);
        json.Set("name", Name);
        json.Set("maxLevel", MaxLevel);
        MTJSONObject scores = MTJSONObject.CreateDict();
        foreach (var pair in _levelScores)
            scores.Set(pair.Key.ToString(), pair.Value);
        json.Set("scores", scores);
        return json;
    }
}
