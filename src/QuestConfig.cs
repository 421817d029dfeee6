/*
 * Builds quest definitions from the Quest config and groups them by priority in the QuestConfig
 * singleton. QuestConfig.Init first maps each QuestIllustrationEnum name to a value, then creates
 * one QuestItemConfig per config entry with a running id. Each quest reads its title, rewards,
 * repeat count and up to three collection targets. Targets are resolved through questStringEnum
 * and QuestIllustrationConfig.current, so QuestIllustrationConfig must be initialised before
 * QuestConfig.Init runs.
 */
using System;
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;

[Serializable]
public class QuestItemConfig {
    /// <summary>
    /// Parses a reward list and also builds rewardsStr: each reward becomes its system id from
    /// UserModel.GetSystemId, a dot and its amount, joined by commas with no trailing comma, as in
    /// "&lt;id1&gt;.&lt;num1&gt;,&lt;id2&gt;.&lt;num2&gt;".
    /// </summary>
    public class RewardConfig {
        public readonly string rewardsStr;
        public List<RewardConfigItem> rewards = new List<RewardConfigItem>();
        public RewardConfig (MTJSONObject jAwards) {
            this.rewardsStr = string.Empty;
            List<MTJSONObject> jaRewards = jAwards.list;
            for (int i = 0; i < jaRewards.Count; i++) {
                RewardConfigItem item = new RewardConfigItem(jaRewards[i]);
                rewards.Add(item);
                string type = UserModel.GetSystemId(rewards[i].type, rewards[i].subType).ToString();
                this.rewardsStr += type + "." + rewards[i].num.ToString();
                if (i < jaRewards.Count - 1) { this.rewardsStr += ","; }
            }
        }
    }

    [System.Serializable]
    public class RewardConfigItem {
        public SysteItemType type;
        public int subType;
        public int num;

        public RewardConfigItem (MTJSONObject jAward) {
            // A count other than three is only logged; a missing key still fails at the indexers
            // below.
            if (jAward.count != 3) {
                Debug.LogError("[IAPConfig] jAward.Count != 3");
            }
            this.type = (SysteItemType)(jAward["type"].i);
            this.subType = jAward["subType"].i;
            this.num = jAward["num"].i;
        }
    }

    public readonly RewardConfig rewardConfig;
    public readonly string questTitle;
    public int times;

    public int id = -1;
    /// <summary>
    /// Left at 0 when the key is absent, so quests without a priority are grouped under 0.
    /// </summary>
    public readonly int priority;

    public QuestIllustrationItemConfig target1;
    public int num1;

    public QuestIllustrationItemConfig target2;
    public int num2;

    public QuestIllustrationItemConfig target3;
    public int num3;

    /// <summary>
    /// Every key is optional: a missing questReward leaves rewardConfig null, and a missing
    /// questTitle leaves questTitle null.
    /// </summary>
    public QuestItemConfig (Dictionary<string, MTJSONObject> table, int index) {
        this.id = index;
        if (table.ContainsKey("questTitle")) {
            this.questTitle = table["questTitle"].s;
        }
        if (table.ContainsKey("questReward")) {
            this.rewardConfig = new RewardConfig(table["questReward"]);
        }
        if (table.ContainsKey("times")) {
            this.times = table["times"].i;
        }
        if (table.ContainsKey("priority")) {
            this.priority = table["priority"].i;
        }
        // A collection name that is not an enum name throws from the questStringEnum lookup. Each
        // num key is read only when its collection is set.
        if (table.ContainsKey("collection1") && !string.IsNullOrEmpty(table["collection1"].s)) {
            this.target1 = QuestIllustrationConfig.current.GetItem(QuestConfig.Current.questStringEnum[table["collection1"].s]);
            this.num1 = table["num1"].i;
        }
        if (table.ContainsKey("collection2") && !string.IsNullOrEmpty(table["collection2"].s)) {
            this.target2 = QuestIllustrationConfig.current.GetItem(QuestConfig.Current.questStringEnum[table["collection2"].s]);
            this.num2 = table["num2"].i;
        }
        if (table.ContainsKey("collection3") && !string.IsNullOrEmpty(table["collection3"].s)) {
            this.target3 = QuestIllustrationConfig.current.GetItem(QuestConfig.Current.questStringEnum[table["collection3"].s]);
            this.num3 = table["num3"].i;
        }
        // A missing, zero or negative times value is replaced with 999999, so every quest ends up
        // with a positive repeat count.
        if (this.times <= 0) {
            this.times = 999999;
        }
    }
}

public class QuestConfig {
    private static QuestConfig _instance;

    public static QuestConfig Current {
        get {
            if(_instance == null) {
                _instance = new QuestConfig();
            }
            return _instance;
        }
    }

    public QuestConfig () {

    }

    public Dictionary<string, QuestIllustrationEnum> questStringEnum = new Dictionary<string, QuestIllustrationEnum>();

    public Dictionary<int, List<QuestItemConfig>> items = new Dictionary<int, List<QuestItemConfig>>();

    public void Init() {
        // Filled only once, so repeated Init calls add no duplicate keys. The running index
        // matches the enum values only if they run 0, 1, 2 in declaration order.
        if (questStringEnum.Count == 0) {
            int index = 0;
            foreach (string i in Enum.GetNames(typeof(QuestIllustrationEnum))) {
                questStringEnum.Add(i, (QuestIllustrationEnum)index++);
            }
        }

        string confName = ConfEnumsFileEnum.Quest.ToString();
        Dictionary<string, MTJSONObject> confDict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(confName).dict;
        if (confDict != null) {
            if (confDict.Count != 1) {
                Debug.LogError("QuestConfig::Init: Config should has only one object.");
            }

            foreach (KeyValuePair<string, MTJSONObject> p in confDict) {
                Dictionary<string, MTJSONObject> data = p.Value.dict;
                // Counts entries from 0 in config order, so a quest's id is its position in the
                // table rather than a value read from it.
                int id = 0;
                if (data.Count > 0) {
                    foreach (KeyValuePair<string, MTJSONObject> q in data) {
                        Dictionary<string, MTJSONObject> questDict = q.Value.dict;
                        QuestItemConfig quest = new QuestItemConfig(questDict, id++);
                        List<QuestItemConfig> list;
                        // items is never cleared here, so each further Init call appends another
                        // copy of every quest to its priority list.
                        if (items.TryGetValue(quest.priority, out list)) {
                            list.Add(quest);
                        }else {
                            list = new List<QuestItemConfig>();
                            list.Add(quest);
                            items.Add(quest.priority, list);
                        }
                    }
                }else {
                    Debug.LogError("QuestConfig::Init: Config has no items.");
                }
                break;
            }
        }else {
            Debug.LogError("QuestConfig::Init: Config is null.");
        }
    }
}
