/*
 * Per-play record filled in by the game. The caller sets RoundType during a round and reports
 * matches, bomb explosions and prop use. RoundEnd folds the round into level-wide counters, but
 * only for manual rounds. SerializeToJson keeps just the identifying fields and progress, and
 * DeserializeToJson reads them back with defaults.
 */
using System.Collections.Generic;
using System.Text;
using QuabeRex.Utils;

/// <summary>
/// What happened in one play of a level, for the end-of-level tracking and for a level left by
/// quitting the app (kept in the user data). Round counters are updated by the engine between
/// RoundStart and RoundEnd.
/// </summary>
public class LevelLog
{
    public int level;
    public LevelLaunchSource source;
    /// <summary>
    /// QuiteApp is also the fallback when loading, so a log whose result was never set reads as a
    /// quit.
    /// </summary>
    public LevelLogResult result = LevelLogResult.QuiteApp;
    public int seed;
    public int playCount;
    public int lastScore;
    public int score;
    public int stars;
    public int gold;
    public int initMoves;
    public int currMoves;
    public int moveStepLeft;
    public int addFiveStep;
    public int collectCount;
    public int curRangeIndex;
    public string targetInfo = string.Empty;
    public int activityId;
    public string activityLevelGroupId = string.Empty;
    public int groupIndex;
    public int weeksId;
    public int weeksLoopId;
    public bool HasSendEndTrack;

    public int bombCreated;
    public int shuffleCount;
    public int roundSwapPairCount;
    public int roundSwapPairBombCount;
    public int roundSwapPairGenarateBombCount;
    public SwapablePair roundSwapPair;
    public LevelRoundType RoundType;

    public int RoundCollapseGenrateBombCount;
    public int ManualRoundBombExplodeMove;
    public int ManualRoundUneffectiveCount;
    public int ContinuityMakeBombMaxCount;
    public int TriggerColorCount;
    public int ColorSwapColorCount;

    private bool _roundEffective;
    private bool _roundBombExplode;
    private int _roundCollapseCount;
    private int _roundBombCreatedAtStart;
    /// <summary>
    /// Length of the current streak of manual rounds that created a bomb.
    /// </summary>
    private int _continuityMakeBomb;
    private List<int> _manualRoundCollapses = new List<int>();
    private Dictionary<PropsType, int> _propsUsed = new Dictionary<PropsType, int>();
    private Dictionary<StartPropType, int> _startPropsUsed = new Dictionary<StartPropType, int>();

    public void RoundStart()
    {
        _roundEffective = false;
        _roundBombExplode = false;
        _roundCollapseCount = 0;
        // Snapshot of bombCreated, compared at RoundEnd to tell whether this round made a bomb.
        _roundBombCreatedAtStart = bombCreated;
    }

    public void RoundEnd()
    {
        // Only ManualSwap and ManualProp rounds feed the manual counters; other rounds just clear
        // RoundType.
        bool manual = RoundType == LevelRoundType.ManualSwap || RoundType == LevelRoundType.ManualProp;
        if (manual)
        {
            if (!_roundEffective) ManualRoundUneffectiveCount++;
            if (_roundBombExplode) ManualRoundBombExplodeMove++;
            _manualRoundCollapses.Add(_roundCollapseCount);
            // Consecutive bomb-making rounds build a streak, and the best streak is kept: rounds
            // with bomb, bomb, none, bomb give streaks 1, 2, 0, 1 and a maximum of 2.
            if (bombCreated > _roundBombCreatedAtStart)
            {
                _continuityMakeBomb++;
                if (_continuityMakeBomb > ContinuityMakeBombMaxCount) ContinuityMakeBombMaxCount = _continuityMakeBomb;
            }
            else
            {
                _continuityMakeBomb = 0;
            }
        }
        // The type falls back to Defalut, so each round must set it again to be counted as manual.
        RoundType = LevelRoundType.Defalut;
    }

    public void MarkRoundEffective()
    {
        _roundEffective = true;
    }

    public void MarkRoundBombExplode()
    {
        _roundBombExplode = true;
        // An explosion also makes the round effective.
        _roundEffective = true;
    }

    public void RoundCollapse(List<MatchInfo> infos)
    {
        _roundEffective = true;
        // Counts matches, not cells. RoundCollapseGenrateBombCount is level-wide, and RoundStart
        // does not reset it.
        _roundCollapseCount += infos.Count;
        for (int i = 0; i < infos.Count; i++)
        {
            if (infos[i].GenarateBomb) RoundCollapseGenrateBombCount++;
        }
    }

    public void MarkTriggerColorCount(int count)
    {
        TriggerColorCount += count;
    }

    public void MarkColorSwapColor()
    {
        ColorSwapColorCount++;
    }

    public void AddPropUsed(PropsType type, int count)
    {
        int n;
        // A missing type reads as 0, so repeated calls add up.
        _propsUsed.TryGetValue(type, out n);
        _propsUsed[type] = n + count;
    }

    public void AddStartPropUsed(StartPropType type, int count)
    {
        int n;
        _startPropsUsed.TryGetValue(type, out n);
        _startPropsUsed[type] = n + count;
    }

    /// <summary>
    /// "name:count" pairs of the props and start props used, joined by commas.
    /// </summary>
    public string UsedPropsInfo()
    {
        var sb = new StringBuilder();
        // Start props come first, then props, with commas only between pairs; if nothing was used
        // the result is an empty string.
        foreach (var kvp in _startPropsUsed) sb.Append(sb.Length > 0 ? "," : "").Append(kvp.Key).Append(':').Append(kvp.Value);
        foreach (var kvp in _propsUsed) sb.Append(sb.Length > 0 ? "," : "").Append(kvp.Key).Append(':').Append(kvp.Value);
        return sb.ToString();
    }

    /// <summary>
    /// The number of cascade matches of each manual round, dot separated.
    /// </summary>
    public string GetManualRoundCollapseInfo()
    {
        // Rounds with 2, 0 and 3 matches give "2.0.3", and no manual rounds give an empty string.
        return string.Join(".", _manualRoundCollapses.ConvertAll(n => n.ToString()).ToArray());
    }

    public MTJSONObject SerializeToJson()
    {
        var jo = MTJSONObject.CreateDict();
        // Only identity and progress fields are saved. Round statistics, prop counts, gold,
        // targets and lastScore are not, and a null group id is written as empty.
        jo.Add("level", level);
        jo.Add("source", (int)source);
        jo.Add("result", (int)result);
        jo.Add("seed", seed);
        jo.Add("playCount", playCount);
        jo.Add("score", score);
        jo.Add("stars", stars);
        jo.Add("initMoves", initMoves);
        jo.Add("currMoves", currMoves);
        jo.Add("activityId", activityId);
        jo.Add("activityLevelGroupId", activityLevelGroupId ?? string.Empty);
        jo.Add("groupIndex", groupIndex);
        return jo;
    }

    public void DeserializeToJson(MTJSONObject jo)
    {
        // Missing keys fall back to 0 or empty, and fields not in the JSON keep their current
        // values.
        level = jo.GetInt("level", 0);
        source = (LevelLaunchSource)jo.GetInt("source", 0);
        result = (LevelLogResult)jo.GetInt("result", (int)LevelLogResult.QuiteApp);
        seed = jo.GetInt("seed", 0);
        playCount = jo.GetInt("playCount", 0);
        score = jo.GetInt("score", 0);
        stars = jo.GetInt("stars", 0);
        initMoves = jo.GetInt("initMoves", 0);
        currMoves = jo.GetInt("currMoves", 0);
        activityId = jo.GetInt("activityId", 0);
        activityLevelGroupId = jo.GetString("activityLevelGroupId", string.Empty);
        groupIndex = jo.GetInt("groupIndex", 0);
    }
}
