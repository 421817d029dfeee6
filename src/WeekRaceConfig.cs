/*
 * Loads the week race reward table from the game config sheet and answers reward lookups on it.
 * Init must run first. It clears both lists and refills them from the first object in the sheet.
 * Each entry becomes a stage reward, reached by total score, and, if it has a rank range, also a
 * settlement reward, given by final rank. GetStageRewardItems walks the stage list by score. The
 * two rank lookups scan the settlement ranges in load order and return the first hit.
 */
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;

public class WeekRaceConfig
{
    /// <summary>
    /// Created lazily by Instance on first access. It holds no data until Init is called.
    /// </summary>
    private static WeekRaceConfig instance;

    public List<StageRewardItem> stageRewardItems = new List<StageRewardItem>();
    public List<SettlementRewardItem> settlementRewardItems = new List<SettlementRewardItem>();

    public static WeekRaceConfig Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new WeekRaceConfig();
            }
            return instance;
        }
    }

    public void Init()
    {
        InitWeekRaceRankConfig();
    }

    /// <summary>
    /// Returns the leading run of stage rewards whose goal the score reaches, and stops at the
    /// first unmet goal, so the list is treated as ordered by goal. Example: goals 100, 300 and 600
    /// with totalScore 350 give the first two items, and a score below 100 gives an empty list.
    /// </summary>
    public List<StageRewardItem> GetStageRewardItems(int totalScore)
    {
        List<StageRewardItem> list = new List<StageRewardItem>();
        for (int i = 0; i < stageRewardItems.Count; i++)
        {
            if (totalScore >= stageRewardItems[i].goal)
                list.Add(stageRewardItems[i]);
            else
                break;
        }
        return list;
    }


    void InitWeekRaceRankConfig()
    {
        stageRewardItems.Clear();
        settlementRewardItems.Clear();

        int settlementCount = 0;
        string sheetName = ConfEnumsFileEnum.LemonStand.ToString();
        var config = Singleton<GameConfig>.Instance.GetConfig(sheetName);
        if (config.dict != null)
        {
            if (config.dict.Count != 1)
            {
                Debug.LogWarning("[WeekRaceConfig] :: Init : Config should has only one object.");
            }

            // Only the first top-level object is read. Any others are ignored after the warning
            // above.
            var allLemonStage = config.dict.GetEnumerator();
            // get first object.
            allLemonStage.MoveNext();
            // dict is LemonConfig list.
            var allLemonConfig = allLemonStage.Current.Value.dict;
            if (allLemonConfig.Count > 0)
            {
                var lemonConfigs = allLemonConfig.GetEnumerator();
                while (lemonConfigs.MoveNext())
                {
                    var lemonConfig = lemonConfigs.Current.Value.dict;
                    int id = lemonConfig["id"].i;
                    int goal = lemonConfig["goal"].i;
                    List<MTJSONObject> rankRange = lemonConfig["rankRange"].list;
                    List<SystemAwardItem> rewards = new List<SystemAwardItem>();
                    List<MTJSONObject> rewardList = lemonConfig["rewards"].list;
                    for (int i = 0; i < rewardList.Count; i++)
                    {
                        var rewardConfig = rewardList[i].dict;
                        SysteItemType type = (SysteItemType)rewardConfig["type"].i;
                        int subType = rewardConfig["subType"].i;
                        int num = rewardConfig["num"].i;
                        SystemAwardItem systemAwardItem = new SystemAwardItem(type, subType, num);
                        rewards.Add(systemAwardItem);
                    }

                    // Entries with goal 0 stay out of the stage list but can still become
                    // settlement rewards. Both kinds of item share the same rewards list instance.
                    if (goal != 0)
                        stageRewardItems.Add(new StageRewardItem(id, goal, rewards));

                    // A rank range is read as [min, max], so a non-empty range needs two values.
                    // The stage number counts settlement entries in enumeration order, starting at
                    // 0.
                    if (rankRange.Count > 0)
                    {
                        int minRank = rankRange[0].i;
                        int maxRank = rankRange[1].i;
                        settlementRewardItems.Add(new SettlementRewardItem(minRank, maxRank, settlementCount, rewards));
                        settlementCount++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns the rewards of the first settlement range that contains rank, with both bounds
    /// inclusive. Returns null when no range matches or Init has not run.
    /// </summary>
    public List<SystemAwardItem> GetAwardBySettlementRewardItems(int rank)
    {
        for (int i = 0; i < settlementRewardItems.Count; i++)
        {
            SettlementRewardItem settlementRewardItem = settlementRewardItems[i];
            if (rank >= settlementRewardItem.minRank && rank <= settlementRewardItem.maxRank)
            {
                return settlementRewardItem.rewards;
            }
        }
        return null;
    }

    /// <summary>
    /// Does the same scan as above but returns the settlement stage. Example: ranges [1,1], [2,3]
    /// and [4,10], loaded in that order, give stage 1 for rank 3 and -1 for rank 11.
    /// </summary>
    public int GetSettlementRewardStageFromItems(int rank)
    {
        for (int i = 0; i < settlementRewardItems.Count; i++)
        {
            SettlementRewardItem settlementRewardItem = settlementRewardItems[i];
            if (rank >= settlementRewardItem.minRank && rank <= settlementRewardItem.maxRank)
            {
                return settlementRewardItem.stage;
            }
        }
        return -1;
    }
}

public class StageRewardItem
{
    public int id;
    public int goal;
    public List<SystemAwardItem> rewards;

    public StageRewardItem(int id, int goal, List<SystemAwardItem> rewards)
    {
        this.id = id;
        this.goal = goal;
        this.rewards = rewards;
    }
}

public class SettlementRewardItem
{
    public int minRank;
    public int maxRank;
    public int stage;
    public List<SystemAwardItem> rewards;

    public SettlementRewardItem(int minRank, int maxRank, int stage, List<SystemAwardItem> rewards)
    {
        this.minRank = minRank;
        this.maxRank = maxRank;
        this.stage = stage;
        this.rewards = rewards;
    }
}
