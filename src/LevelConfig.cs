using System;
using System.Collections.Generic;
using QuabeRex.Utils;

/// <summary>
/// One entry of the "levels" config (the same level JSON the level editor writes). Keys: "id",
/// "moves", "targets" (list of {"type","subType","color","num"}), "starScores" (three scores);
/// optional "startProps" and "props" (names of StartPropType / PropsType), "diff", "isShowDirection",
/// "hasCakeBomb" with "cakeBombData", "redGreenPowerEnable", "redGreenPowerFullCount" (100),
/// "diamonsCount" and "seeds". Without "seeds" they are read later from the "seeds_&lt;id&gt;" config
/// through SetSeeds.
/// </summary>
public class LevelConfig
{
    public int id;
    public int moves;
    public List<TargetConfig> targets = new List<TargetConfig>();
    public List<int> starScores = new List<int>();
    public List<StartPropType> startPropList = new List<StartPropType>();
    public List<PropsType> _propInLvList = new List<PropsType>();
    public List<SeedConfig> seeds;
    public bool isShowDirection;
    public bool hasCakeBomb;
    public List<int> cakeBombData = new List<int>();
    public bool redGreenPowerEnable;
    public int redGreenPowerFullCount = 100;
    public int diamonsCount;

    /// <summary>
    /// Which seed each play of the level uses, see DiffController; empty for always the first.
    /// </summary>
    public string DiffConf = string.Empty;

    public LevelConfig(Dictionary<string, MTJSONObject> json)
    {
        id = json["id"].i;
        moves = json.ContainsKey("moves") ? json["moves"].i : 0;
        if (json.ContainsKey("targets"))
        {
            foreach (var t in json["targets"].list) targets.Add(new TargetConfig(t));
        }
        if (json.ContainsKey("starScores"))
        {
            foreach (var s in json["starScores"].list) starScores.Add(s.i);
        }
        if (json.ContainsKey("startProps"))
        {
            foreach (var p in json["startProps"].list)
            {
                StartPropType type;
                if (Enum.TryParse(p.s, out type)) startPropList.Add(type);
            }
        }
        if (json.ContainsKey("props"))
        {
            foreach (var p in json["props"].list)
            {
                PropsType type;
                if (Enum.TryParse(p.s, out type)) _propInLvList.Add(type);
            }
        }
        if (json.ContainsKey("diff")) DiffConf = json["diff"].s ?? string.Empty;
        isShowDirection = json.ContainsKey("isShowDirection") && json["isShowDirection"].b;
        hasCakeBomb = json.ContainsKey("hasCakeBomb") && json["hasCakeBomb"].b;
        if (json.ContainsKey("cakeBombData"))
        {
            foreach (var d in json["cakeBombData"].list) cakeBombData.Add(d.i);
        }
        redGreenPowerEnable = json.ContainsKey("redGreenPowerEnable") && json["redGreenPowerEnable"].b;
        if (json.ContainsKey("redGreenPowerFullCount")) redGreenPowerFullCount = json["redGreenPowerFullCount"].i;
        if (json.ContainsKey("diamonsCount")) diamonsCount = json["diamonsCount"].i;
        if (json.ContainsKey("seeds") && json["seeds"].list != null && json["seeds"].list.Count > 0)
        {
            SetSeeds(json["seeds"].list);
        }
    }

    public void SetSeeds(List<MTJSONObject> list)
    {
        seeds = new List<SeedConfig>(list.Count);
        foreach (var s in list) seeds.Add(new SeedConfig(s.dict));
    }
}
