/*
 * Loads quest illustration entries, each an icon and an illustration string, from the
 * QuestIllustration config into a singleton keyed by QuestIllustrationEnum. Entries receive enum
 * values by their position in the config, starting at 0, so the config order has to follow the
 * enum order. GetItem then looks an entry up by that enum.
 */
using System.Collections.Generic;
using QuabeRex.Utils;
using UnityEngine;
using QuabeRex;

public class QuestIllustrationConfig {
    private static QuestIllustrationConfig _questIllustrationConf;
    private Dictionary<QuestIllustrationEnum, QuestIllustrationItemConfig> config = new Dictionary<QuestIllustrationEnum, QuestIllustrationItemConfig>();

    public static QuestIllustrationConfig current {
        get {
            if(_questIllustrationConf == null) {
                _questIllustrationConf = new QuestIllustrationConfig();
            }
            return _questIllustrationConf;
        }
    }

    public void Init() {
        string confName = ConfEnumsFileEnum.QuestIllustration.ToString();
        Dictionary<string, MTJSONObject> confDict = QuabeRex.Singleton<GameConfig>.Instance.GetConfig(confName).dict;
        if (confDict != null) {
            if (confDict.Count != 1) {
                Debug.LogError("QuestIllustrationConfig::Init: Config should has only one object.");
            }

            foreach (KeyValuePair<string, MTJSONObject> p in confDict) {
                Dictionary<string, MTJSONObject> data = p.Value.dict;
            
                if (data.Count > 0) {
                    // The third entry becomes (QuestIllustrationEnum)2, whatever key it has in the
                    // config.
                    int lowerId = 0;
                    foreach (KeyValuePair<string, MTJSONObject> q in data) {
                        Dictionary<string, MTJSONObject> illustrationDict = q.Value.dict;
                        QuestIllustrationItemConfig illustrationItem = new QuestIllustrationItemConfig((QuestIllustrationEnum)lowerId++, illustrationDict);
                        // config is never cleared, and Dictionary.Add throws on a key already
                        // present, so a second Init call fails at its first entry.
                        config.Add(illustrationItem.type, illustrationItem);
                    }
                }else {
                    Debug.LogError("QuestIllustration::Init: Config has no items.");
                }
                break;
            }
        }else {
            Debug.LogError("QuestIllustration::Init: Config is null.");
        }
    }

    public QuestIllustrationItemConfig GetItem(QuestIllustrationEnum type) {
        // The dictionary indexer throws KeyNotFoundException for a type that was not loaded,
        // including on any call made before Init.
        return config[type];
    }
}

public class QuestIllustrationItemConfig {
    public readonly QuestIllustrationEnum type;
    public readonly string icon;
    public readonly string illustration;

    public QuestIllustrationItemConfig (QuestIllustrationEnum key ,Dictionary<string, MTJSONObject> data) {
        this.type = key;
        this.icon = data["icon"].s;
        this.illustration = data["illustration"].s;
    }
}
