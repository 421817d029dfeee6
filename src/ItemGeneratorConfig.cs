/*
 * Holds the editable item-generation settings for one generator and converts them to and from
 * MTJSONObject trees. ItemGeneratorConfig owns one optional default condition, one optional
 * preset-queue condition, and lists of elim, round and keep conditions. Its constructor hands each
 * JSON sub-object to the matching condition class, and its GetJsonData asks each part for its own
 * GetJsonData and nests the results under the same keys. WeightedItemsConfig, MultiDropModeConfig
 * and InitUnmatchConfig follow the same read/write pattern on their own. Add and Remove members
 * either append a preset entry or drop the last one. Constructors use preset defaults for missing
 * keys, and serializers mostly leave out fields that hold a default or non-positive value.
 */
using System.Collections.Generic;
using UnityEngine;

using QuabeRex.Utils;
public class ItemGeneratorConfig
{
    public int generatorID;
    public ItemGenerateConditionPresetQueueConfig presetQueueConfig;
    public ItemGenerateConditionDefaultConfig defaultConfig;
    public List<ItemGenerateConditionElimConfig> elimConfigs;
    public List<ItemGenerateConditionRoundConfig> roundConfigs;
    public List<ItemGenerateConditionKeepConfig> keepConfigs;

    /// <summary>
    /// Every key is optional. A missing key leaves generatorID at 0, the default and preset-queue
    /// conditions null, and the lists empty. geneConditionDefault is read as a list while
    /// geneConditionPresetQueue is read as a dict, because that is the shape each condition's
    /// constructor takes.
    /// </summary>
    public ItemGeneratorConfig(Dictionary<string, MTJSONObject> json = null)
    {
        // The lists are created before the null check, so they exist even for a config built
        // without JSON; GetJsonData and the Add/Remove methods read their Count without checking
        // for null.
        elimConfigs = new List<ItemGenerateConditionElimConfig>();
        roundConfigs = new List<ItemGenerateConditionRoundConfig>();
        keepConfigs = new List<ItemGenerateConditionKeepConfig>();
        if (json == null)
        {
            return;
        }
        if (json.ContainsKey("generatorID"))
        {
            generatorID = json["generatorID"].i;
        }
        if (json.ContainsKey("geneConditionDefault"))
        {
            defaultConfig = new ItemGenerateConditionDefaultConfig(json["geneConditionDefault"].list);
        }
        if (json.ContainsKey("geneConditionPresetQueue"))
        {
            presetQueueConfig = new ItemGenerateConditionPresetQueueConfig(json["geneConditionPresetQueue"].dict);
        }
        if (json.ContainsKey("geneConditionElim"))
        {
            // Each list element must be a JSON object; its dict goes to the condition constructor,
            // and file order is kept.
            List<MTJSONObject> objList = json["geneConditionElim"].list;
            for (int i = 0; i < objList.Count; i++)
            {
                elimConfigs.Add(new ItemGenerateConditionElimConfig(objList[i].dict));
            }
        }
        if (json.ContainsKey("geneConditionRound"))
        {
            List<MTJSONObject> objList = json["geneConditionRound"].list;
            for (int i = 0; i < objList.Count; i++)
            {
                roundConfigs.Add(new ItemGenerateConditionRoundConfig(objList[i].dict));
            }
        }
        if (json.ContainsKey("geneConditionKeep"))
        {
            List<MTJSONObject> objList = json["geneConditionKeep"].list;
            for (int i = 0; i < objList.Count; i++)
            {
                keepConfigs.Add(new ItemGenerateConditionKeepConfig(objList[i].dict));
            }
        }
    }

    /// <summary>
    /// generatorID is always written. A null single condition or an empty list is left out
    /// entirely, so reading the result back through the constructor restores the same null or empty
    /// state.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject jsonObject = MTJSONObject.CreateDict();
        jsonObject.Add("generatorID", generatorID);
        if (defaultConfig != null)
        {
            jsonObject.Add("geneConditionDefault", defaultConfig.GetJsonData());
        }
        if (presetQueueConfig != null)
        {
            jsonObject.Add("geneConditionPresetQueue", presetQueueConfig.GetJsonData());
        }
        if (elimConfigs.Count > 0)
        {
            MTJSONObject subJsonObject = MTJSONObject.CreateList();
            for (int i = 0; i < elimConfigs.Count; i++)
            {
                subJsonObject.Add(elimConfigs[i].GetJsonData());
            }
            jsonObject.Add("geneConditionElim", subJsonObject);
        }
        if (roundConfigs.Count > 0)
        {
            MTJSONObject subJsonObject = MTJSONObject.CreateList();
            for (int i = 0; i < roundConfigs.Count; i++)
            {
                subJsonObject.Add(roundConfigs[i].GetJsonData());
            }
            jsonObject.Add("geneConditionRound", subJsonObject);
        }
        if (keepConfigs.Count > 0)
        {
            MTJSONObject subJsonObject = MTJSONObject.CreateList();
            for (int i = 0; i < keepConfigs.Count; i++)
            {
                subJsonObject.Add(keepConfigs[i].GetJsonData());
            }
            jsonObject.Add("geneConditionKeep", subJsonObject);
        }
        return jsonObject;
    }

    /// <summary>
    /// The name picks the condition to create. "default" and "presetQueue" are single slots: asking
    /// for a second one logs a warning and returns false. "elim", "round" and "keep" append a fresh
    /// default entry on every call. Any other name returns false without logging.
    /// </summary>
    public bool AddGeneratorCondition(string name)
    {
        if (name == "default")
        {
            if (defaultConfig != null)
            {
                Debug.LogWarning("Already Have a Default Condtion for Generator:" + generatorID);
                return false;
            }
            defaultConfig = new ItemGenerateConditionDefaultConfig();
            return true;
        }
        if (name == "presetQueue")
        {
            if (presetQueueConfig != null)
            {
                Debug.LogWarning("Already Have a PresetQueue Condtion for Generator:" + generatorID);
                return false;
            }
            presetQueueConfig = new ItemGenerateConditionPresetQueueConfig();
            return true;
        }
        if (name == "elim")
        {
            elimConfigs.Add(new ItemGenerateConditionElimConfig());
            return true;
        }
        if (name == "round")
        {
            roundConfigs.Add(new ItemGenerateConditionRoundConfig());
            return true;
        }
        if (name == "keep")
        {
            keepConfigs.Add(new ItemGenerateConditionKeepConfig());
            return true;
        }
        return false;
    }

    /// <summary>
    /// "default" and "presetQueue" are set to null and return true even when they were already
    /// null. The list kinds drop their last entry. An empty list or an unknown name falls through
    /// to the log message and false.
    /// </summary>
    public bool RemoveGeneratorCondition(string name)
    {
        if (name == "default")
        {
            defaultConfig = null;
            return true;
        }
        if (name == "presetQueue")
        {
            presetQueueConfig = null;
            return true;
        }
        if (name == "elim")
        {
            // The Count check keeps RemoveAt from being called with index -1 on an empty list. An
            // empty list instead falls past the remaining name checks to the log and false.
            if (elimConfigs.Count > 0)
            {
                elimConfigs.RemoveAt(elimConfigs.Count - 1);
                return true;
            }
        }
        if (name == "round")
        {
            if (roundConfigs.Count > 0)
            {
                roundConfigs.RemoveAt(roundConfigs.Count - 1);
                return true;
            }
        }

        if (name == "keep")
        {
            if (keepConfigs.Count > 0)
            {
                keepConfigs.RemoveAt(keepConfigs.Count - 1);
                return true;
            }
        }
        Debug.Log("Cannot Find GeneratorCondition:" + name);
        return false;
    }
}

/// <summary>
/// Maps each ElementConfig to an integer weight.
/// </summary>
public class WeightedItemsConfig
{
    public Dictionary<ElementConfig, int> weights;

    /// <summary>
    /// With a list, every entry needs an "element" object and a "weight" number. With null, the six
    /// Jelly colors are filled in at 1000 each. An empty list, unlike null, gives an empty map.
    /// </summary>
    public WeightedItemsConfig(List<MTJSONObject> jsonList = null)
    {
        weights = new Dictionary<ElementConfig, int>();
        if (jsonList != null)
        {
            for (int i = 0; i < jsonList.Count; i++)
            {
                MTJSONObject element = jsonList[i];
                ElementConfig itemElement = new ElementConfig(element["element"].dict);
                int weight = element["weight"].i;
                weights.Add(itemElement, weight);
            }
        }
        else
        {
            CreateDefaultWeightedItemsConfig();

        }
    }

    private void CreateDefaultWeightedItemsConfig()
    {
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Blue, 1), 1000);
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Green, 1), 1000);
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Yellow, 1), 1000);
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Red, 1), 1000);
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Brown, 1), 1000);
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Purple, 1), 1000);
    }

    /// <summary>
    /// Rebuilds the map from a plain list, where index i holds the weight for color value i + 1.
    /// For example, [500, 0, 300] gives Jelly entries with color values 1, 2 and 3 and weights 500,
    /// 0 and 300. A null list logs a message and leaves the current weights untouched.
    /// </summary>
    public void CreateWeightedItemsConfigByOldConfig(List<int> oldWeightColor)
    {
        if (oldWeightColor == null)
        {
            Debug.Log("Cant find old weight color data");
            return;
        }
        weights.Clear();
        for (int i = 0; i < oldWeightColor.Count; i++)
        {
            ElementColor color = (ElementColor)(i + 1);
            ElementConfig element = new ElementConfig(ElementType.Jelly, color, 1);
            weights.Add(element, oldWeightColor[i]);
        }
    }

    /// <summary>
    /// Only positive weights are written, so zero or negative entries do not survive a save and
    /// reload. The dict created for a skipped entry is simply discarded.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject config = MTJSONObject.CreateList();
        foreach (var weightedItem in weights)
        {
            MTJSONObject subConfig = MTJSONObject.CreateDict();
            int weight = weightedItem.Value;
            if (weight > 0)
            {
                subConfig.Add("element", weightedItem.Key.GetJsonData());
                subConfig.Add("weight", weight);
                config.Add(subConfig);
            }
        }
        return config;
    }

    /// <summary>
    /// Appends a Popcorn Jelly entry with weight 1000.
    /// </summary>
    public void Add()
    {
        weights.Add(new ElementConfig(ElementType.Jelly, ElementColor.Popcorn, 1), 1000);
    }

    /// <summary>
    /// The keys are copied into a list so the last one, in the order Keys enumerates them, can be
    /// picked by index. Returns false when the map is empty.
    /// </summary>
    public bool Remove()
    {
        List<ElementConfig> elements = new List<ElementConfig>(weights.Keys);
        if (elements.Count > 0)
        {
            ElementConfig removeItem = elements[elements.Count - 1];
            weights.Remove(removeItem);
            return true;
        }
        else
        {
            return false;
        }
    }
}

/// <summary>
/// Drop-mode settings: a list of initial countdowns, an interval range that defaults to 0..0, and a
/// per-round spawn cap that defaults to 50.
/// </summary>
public class MultiDropModeConfig
{
    public List<int> initCountDown;
    public int minInterval;
    public int maxInterval;
    public int maxSpawnPerRound;

    public MultiDropModeConfig(Dictionary<string, MTJSONObject> json = null)
    {
        initCountDown = new List<int>();
        minInterval = 0;
        maxInterval = 0;
        maxSpawnPerRound = 50;
        if (json == null)
        {
            return;
        }
        // "initCount" may be a single number or a list; both are stored as a list. GetJsonData
        // always writes a list, even an empty one, and so does not round-trip the single-number
        // form.
        if (json.ContainsKey("initCount"))
        {
            if (json["initCount"].isList)
            {
                List<MTJSONObject> jsonInList = json["initCount"].list;
                for (int i = 0; i < jsonInList.Count; i++)
                {
                    initCountDown.Add(jsonInList[i].i);
                }
            }
            else
            {
                initCountDown.Add(json["initCount"].i);
            }
        }
        if (json.ContainsKey("minInterval"))
        {
            minInterval = json["minInterval"].i;
        }
        if (json.ContainsKey("maxInterval"))
        {
            maxInterval = json["maxInterval"].i;
        }
        if (json.ContainsKey("maxSpawnPerRound"))
        {
            maxSpawnPerRound = json["maxSpawnPerRound"].i;
        }
    }

    /// <summary>
    /// Unlike the condition classes, every field is written here, including zero intervals.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject baseData = MTJSONObject.CreateDict();
        MTJSONObject initJsonData = MTJSONObject.CreateList();
        for (int i = 0; i < initCountDown.Count; i++)
        {
            initJsonData.Add(initCountDown[i]);
        }
        baseData.Add("initCount", initJsonData);
        baseData.Add("minInterval", minInterval);
        baseData.Add("maxInterval", maxInterval);
        baseData.Add("maxSpawnPerRound", maxSpawnPerRound);
        return baseData;
    }
}

/// <summary>
/// Per-color integer weights.
/// </summary>
public class InitUnmatchConfig
{
    public Dictionary<ElementColor, int> colorWeights;// Color=>Weight
    /// <summary>
    /// Accepts two shapes. The first is a dict that maps color names, parsed with
    /// DataUtil.ParseEnum, to weights. The second is a list of {color, weight} objects that give
    /// the color as its integer enum value. GetJsonData writes only the list shape, so dict-form
    /// input is converted when saved.
    /// </summary>
    public InitUnmatchConfig(MTJSONObject json = null)
    {
        colorWeights = new Dictionary<ElementColor, int>();
        if (json != null)
        {
            if (json.isDict)
            {
                var weightDic = json.dict;
                foreach (var item in weightDic)
                {
                    colorWeights.Add(DataUtil.ParseEnum<ElementColor>(item.Key), item.Value.i);
                }
            }
            else
            {
                List<MTJSONObject> configs = json.list;
                for (int i = 0; i < configs.Count; i++)
                {
                    MTJSONObject subConfig = configs[i];
                    ElementColor c = (ElementColor)subConfig["color"].i;
                    int weight = subConfig["weight"].i;
                    colorWeights.Add(c, weight);
                }
            }
        }
    }

    /// <summary>
    /// Writes only positive weights, with each color stored as its integer value.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject data = MTJSONObject.CreateList();
        foreach (var item in colorWeights)
        {
            MTJSONObject subConfig = MTJSONObject.CreateDict();
            int weight = item.Value;
            if (weight > 0)
            {
                subConfig.Add("color", (int)item.Key);
                subConfig.Add("weight", weight);
                data.Add(subConfig);
            }
        }
        return data;
    }

    /// <summary>
    /// Acts as a toggle. A non-empty map is cleared; an empty map is filled with seven colors at
    /// 1000 each. Two calls in a row therefore return the map to its starting state.
    /// </summary>
    public void Add()
    {
        if (colorWeights.Count > 0)
        {
            colorWeights.Clear();
        }
        else
        {
            colorWeights.Add(ElementColor.Blue, 1000);
            colorWeights.Add(ElementColor.Brown, 1000);
            colorWeights.Add(ElementColor.Green, 1000);
            colorWeights.Add(ElementColor.Yellow, 1000);
            colorWeights.Add(ElementColor.Red, 1000);
            colorWeights.Add(ElementColor.Purple, 1000);
            colorWeights.Add(ElementColor.MagicMirror, 1000);
        }

    }
}

/// <summary>
/// Per-element limits for the default condition. Entries are kept in a list of pairs, so order is
/// preserved and nothing prevents the same element from appearing twice.
/// </summary>
public class ItemGenerateConditionDefaultConfig
{
    public class DefaultConditionData
    {
        public int maxLimit;
        public int maxSpawnPerRound;
        public int maxSpawnTotal;
        public int reductionRate;
        /// <summary>
        /// Defaults are 0 for the two limits, 99999 for maxSpawnTotal and 100 for reductionRate.
        /// GetJsonData omits maxLimit and maxSpawnPerRound when they are 0 and reductionRate when
        /// it is 100, so these values round-trip as absent keys.
        /// </summary>
        public DefaultConditionData()
        {
            maxLimit = 0;
            maxSpawnPerRound = 0;
            maxSpawnTotal = 99999;
            reductionRate = 100;
        }
    }
    public List<KeyValuePair<ElementConfig, DefaultConditionData>> data;

    public ItemGenerateConditionDefaultConfig(List<MTJSONObject> jsonList = null)
    {
        data = new List<KeyValuePair<ElementConfig, DefaultConditionData>>();
        if (jsonList == null)
        {
            return;
        }

        for (int i = 0; i < jsonList.Count; i++)
        {
            Dictionary<string, MTJSONObject> dataJson = jsonList[i].dict;
            // "element" is required in every entry; the four limit keys are optional.
            ElementConfig element = new ElementConfig(dataJson["element"].dict);
            DefaultConditionData conditionData = new DefaultConditionData();
            if (dataJson.ContainsKey("maxLimit"))
            {
                conditionData.maxLimit = dataJson["maxLimit"].i;
            }
            if (dataJson.ContainsKey("maxSpawnPerRound"))
            {
                conditionData.maxSpawnPerRound = dataJson["maxSpawnPerRound"].i;
            }
            if (dataJson.ContainsKey("maxSpawnTotal"))
            {
                conditionData.maxSpawnTotal = dataJson["maxSpawnTotal"].i;
            }
            if (dataJson.ContainsKey("reductionRate"))
            {
                conditionData.reductionRate = dataJson["reductionRate"].i;
            }
            data.Add(new KeyValuePair<ElementConfig, DefaultConditionData>(element, conditionData));
        }
    }


    /// <summary>
    /// maxSpawnTotal is written whenever it is &gt;= 0, so the default 99999 is always saved. A
    /// negative value is omitted and reads back as 99999; for example, -1 is saved as nothing and
    /// loads as 99999.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject subConfig = MTJSONObject.CreateList();
        for (int i = 0; i < data.Count; i++)
        {
            ElementConfig element = data[i].Key;
            DefaultConditionData deData = data[i].Value;
            MTJSONObject conditionJson = MTJSONObject.CreateDict();
            conditionJson.Add("element", element.GetJsonData());
            if (deData.maxLimit > 0)
            {
                conditionJson.Add("maxLimit", deData.maxLimit);
            }
            if (deData.maxSpawnPerRound > 0)
            {
                conditionJson.Add("maxSpawnPerRound", deData.maxSpawnPerRound);
            }
            if (deData.maxSpawnTotal >= 0)
            {
                conditionJson.Add("maxSpawnTotal", deData.maxSpawnTotal);
            }
            if (deData.reductionRate != 100)
            {
                conditionJson.Add("reductionRate", deData.reductionRate);
            }
            subConfig.Add(conditionJson);
        }
        return subConfig;
    }

    /// <summary>
    /// Walks the weighted keys in enumeration order and counts those with a positive weight. As
    /// soon as the count exceeds the number of existing entries, that element is added. With n
    /// entries, this picks the (n+1)-th positively weighted element. For example, with weights
    /// {Blue:1000, Green:0, Red:500} and one existing entry, Blue makes the count 1 (not &gt; 1),
    /// Green leaves it at 1, and Red makes it 2, so Red is added.
    /// </summary>
    public void AddByWeightedItem(WeightedItemsConfig conf)
    {
        List<ElementConfig> elements = new List<ElementConfig>(conf.weights.Keys);
        int shouldAdd = 0;
        for (int i = 0; i < elements.Count; i++)
        {
            ElementConfig itemSelement = elements[i];
            if (conf.weights[itemSelement] > 0)
            {
                shouldAdd++;
            }
            if (shouldAdd > data.Count)
            {
                // Builds a separate ElementConfig from the key's type, color, hp and subType
                // instead of sharing the key object with the weighted-items map.
                data.Add(new KeyValuePair<ElementConfig, DefaultConditionData>(new ElementConfig(itemSelement.type, itemSelement.color, itemSelement.hp, itemSelement.subType), new DefaultConditionData()));
                return;
            }
        }
        Debug.LogWarning("Cant find a valid element from weighted items");
        // Reached when there are too few positively weighted elements to pass the entry count; a
        // Popcorn Jelly is added instead.
        data.Add(new KeyValuePair<ElementConfig, DefaultConditionData>(new ElementConfig(ElementType.Jelly, ElementColor.Popcorn, 1), new DefaultConditionData()));
    }

    /// <summary>
    /// An index at or beyond Count is ignored.
    /// </summary>
    public void Remove(int index)
    {
        if (data.Count > index)
        {
            data.RemoveAt(index);
        }
    }
}

/// <summary>
/// An ordered queue of elements plus a cycle count that defaults to 1 when the key is missing.
/// </summary>
public class ItemGenerateConditionPresetQueueConfig
{
    public List<ElementConfig> elements;
    public int cycleTimes;
    public ItemGenerateConditionPresetQueueConfig(Dictionary<string, MTJSONObject> json = null)
    {
        elements = new List<ElementConfig>();
        cycleTimes = 1;
        if (json == null)
        {
            return;
        }
        if (json.ContainsKey("presetQueue"))
        {
            List<MTJSONObject> queueInConditionList = json["presetQueue"].list;
            for (int i = 0; i < queueInConditionList.Count; i++)
            {
                elements.Add(new ElementConfig(queueInConditionList[i].dict));
            }
        }
        if (json.ContainsKey("cycleTimes"))
        {
            cycleTimes = json["cycleTimes"].i;
        }
    }

    /// <summary>
    /// The queue is written even when it is empty, after a warning; cycleTimes is always written.
    /// </summary>
    public MTJSONObject GetJsonData()
    {

        MTJSONObject conditionJson = MTJSONObject.CreateDict();
        MTJSONObject queueInCondition = MTJSONObject.CreateList();
        if (elements.Count == 0)
        {
            Debug.LogWarning("None elements for PresetQueueCondition");
        }
        for (int i = 0; i < elements.Count; i++)
        {
            queueInCondition.Add(elements[i].GetJsonData());
        }
        conditionJson.Add("presetQueue", queueInCondition);
        conditionJson.Add("cycleTimes", cycleTimes);
        return conditionJson;
    }

    /// <summary>
    /// Appends a Blue Jelly; Remove below drops the last element and returns false when the queue
    /// is empty.
    /// </summary>
    public void Add()
    {
        elements.Add(new ElementConfig(ElementType.Jelly, ElementColor.Blue, 1));
    }

    public bool Remove()
    {
        if (elements.Count > 0)
        {
            elements.RemoveAt(elements.Count - 1);
            return true;
        }
        return false;
    }
}

/// <summary>
/// Elimination condition. The element defaults to a Blue Jelly and all limits to 0. The JSON keys
/// maxSpawnPerRound and maxSpawnTotal are read into maxGenePerRound and maxGeneTotal.
/// </summary>
public class ItemGenerateConditionElimConfig
{
    public ElementConfig element;
    public int maxGenePerRound;
    public int maxGeneTotal;
    public int maxOnBoard;
    public bool continuesElimStop;
    public ItemGenerateConditionElimConfig(Dictionary<string, MTJSONObject> json = null)
    {
        element = new ElementConfig(ElementType.Jelly, ElementColor.Blue, 1);
        maxGenePerRound = 0;
        maxGeneTotal = 0;
        maxOnBoard = 0;
        continuesElimStop = false;
        if (json == null)
        {
            return;
        }
        if (json.ContainsKey("element"))
        {
            element = new ElementConfig(json["element"].dict);
        }
        if (json.ContainsKey("maxSpawnPerRound"))
        {
            maxGenePerRound = json["maxSpawnPerRound"].i;
        }
        if (json.ContainsKey("maxSpawnTotal"))
        {
            maxGeneTotal = json["maxSpawnTotal"].i;
        }
        if (json.ContainsKey("maxOnBoard"))
        {
            maxOnBoard = json["maxOnBoard"].i;
        }
        if (json.ContainsKey("continuesElimStop"))
        {
            // continuesElimStop is read as a boolean through .b.
            continuesElimStop = json["continuesElimStop"].b;
        }
    }

    /// <summary>
    /// Only positive limits and a true flag are written, so zero, negative or false values read
    /// back as the defaults 0 and false. The constructor never leaves element null, but the field
    /// is public and can be set to null.
    /// </summary>
    public MTJSONObject GetJsonData()
    {
        MTJSONObject baseJson = MTJSONObject.CreateDict();
        if (element != null)
        {
            baseJson.Add("element", element.GetJsonData());
        }
        if (maxGenePerRound > 0)
        {
            baseJson.Add("maxSpawnPerRound", maxGenePerRound);
        }
        if (maxGeneTotal > 0)
        {
            baseJson.Add("maxSpawnTotal", maxGeneTotal);
        }
        if (maxOnBoard > 0)
        {
            baseJson.Add("maxOnBoard", maxOnBoard);
        }
        if (continuesElimStop)
        {
            baseJson.Add("continuesElimStop", continuesElimStop);
        }

        return baseJson;
    }
}

/// <summary>
/// Keep condition. It defaults to a Red MusicNote with hp 1 and minOnBoard 1; the other counts
/// default to 0 and expectedMoves to an empty list.
/// </summary>
public class ItemGenerateConditionKeepConfig
{
    public ElementConfig element;

    public int minOnBoard;
    public int maxOnBoard;
    public int startSpawn;
    public List<int> expectedMoves;

    public ItemGenerateConditionKeepConfig(Dictionary<string, MTJSONObject> json = null)
    {
        element = new ElementConfig(ElementType.MusicNote, ElementColor.Red, 1);
        minOnBoard = 1;
        maxOnBoard = 0;
        startSpawn = 0;
        expectedMoves = new List<int>();
        if (json == null)
        {
            return;
        }
        if (json.ContainsKey("element"))
        {
            element = new ElementConfig(json["element"].dict);
        }
        if (json.ContainsKey("minOnBoard"))
        {
            minOnBoard = json["minOnBoard"].i;
        }
        if (json.ContainsKey("maxOnBoard"))
        {
            maxOnBoard = json["maxOnBoard"].i;
        }
        if (json.ContainsKey("startSpawn"))
        {
            startSpawn = json["startSpawn"].i;
        }
        if (json.ContainsKey("expectedMoves"))
        {
            List<MTJSONObject> movesList = json["expectedMoves"].list;
            for (int i = 0; i < movesList.Count; i++)
            {
                expectedMoves.Add(movesList[i].i);
            }
        }
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject baseJson = MTJSONObject.CreateDict();
        if (element != null)
        {
            baseJson.Add("element", element.GetJsonData());
        }
        // A minOnBoard of 0 or less is omitted, and a missing key loads as 1, so a saved 0 comes
        // back as 1.
        if (minOnBoard > 0)
        {
            baseJson.Add("minOnBoard", minOnBoard);
        }
        if (maxOnBoard > 0)
        {
            baseJson.Add("maxOnBoard", maxOnBoard);
        }
        if (startSpawn > 0)
        {
            baseJson.Add("startSpawn", startSpawn);
        }
        if (expectedMoves.Count > 0)
        {
            MTJSONObject movesJson = MTJSONObject.CreateList();
            for (int i = 0; i < expectedMoves.Count; i++)
            {
                movesJson.Add(expectedMoves[i]);
            }
            baseJson.Add("expectedMoves", movesJson);
        }

        return baseJson;
    }
}

/// <summary>
/// Round-based condition. Its element, spawn caps, countdown list and interval range all default
/// the same way as the elimination condition's matching fields.
/// </summary>
public class ItemGenerateConditionRoundConfig
{
    public ElementConfig element;
    public List<int> initCountDown;
    public int minInterval;
    public int maxInterval;
    public int maxGenePerRound;
    public int maxGeneTotal;
    public ItemGenerateConditionRoundConfig(Dictionary<string, MTJSONObject> json = null)
    {
        element = new ElementConfig(ElementType.Jelly, ElementColor.Blue, 1);
        initCountDown = new List<int>();
        minInterval = 0;
        maxInterval = 0;
        maxGenePerRound = 0;
        maxGeneTotal = 0;
        if (json == null)
        {
            return;
        }
        if (json.ContainsKey("element"))
        {
            element = new ElementConfig(json["element"].dict);
        }
        if (json.ContainsKey("maxSpawnPerRound"))
        {
            maxGenePerRound = json["maxSpawnPerRound"].i;
        }
        if (json.ContainsKey("maxSpawnTotal"))
        {
            maxGeneTotal = json["maxSpawnTotal"].i;
        }
        // "initCountDown" may be a single number or a list and is stored as a list either way. It
        // is written back only when non-empty, and always as a list.
        if (json.ContainsKey("initCountDown"))
        {
            if (json["initCountDown"].isList)
            {
                List<MTJSONObject> jsonInList = json["initCountDown"].list;
                for (int i = 0; i < jsonInList.Count; i++)
                {
                    initCountDown.Add(jsonInList[i].i);
                }
            }
            else
            {
                int countdown = json["initCountDown"].i;
                initCountDown.Add(countdown);
            }
        }
        if (json.ContainsKey("minInterval"))
        {
            minInterval = json["minInterval"].i;
        }
        if (json.ContainsKey("maxInterval"))
        {
            maxInterval = json["maxInterval"].i;
        }
    }

    public MTJSONObject GetJsonData()
    {
        MTJSONObject baseData = MTJSONObject.CreateDict();
        if (element != null)
        {
            baseData.Add("element", element.GetJsonData());
        }
        if (maxGenePerRound > 0)
        {
            baseData.Add("maxSpawnPerRound", maxGenePerRound);
        }
        if (maxGeneTotal > 0)
        {
            baseData.Add("maxSpawnTotal", maxGeneTotal);
        }
        if (initCountDown.Count > 0)
        {
            MTJSONObject jsonList = MTJSONObject.CreateList();
            for (int i = 0; i < initCountDown.Count; i++)
            {
                jsonList.Add(initCountDown[i]);
            }
            baseData.Add("initCountDown", jsonList);
        }
        if (minInterval > 0)
        {
            baseData.Add("minInterval", minInterval);
        }
        if (maxInterval > 0)
        {
            baseData.Add("maxInterval", maxInterval);
        }
        // Logs an error when exactly one interval is zero, or when min exceeds max. For example,
        // min 0 and max 3 gives sum 3 and product 0, so it logs; min 2 and max 3 passes; both 0
        // passes. The data is returned either way.
        if ((minInterval + maxInterval != 0 && minInterval * maxInterval == 0) || minInterval > maxInterval)
        {
            Debug.LogError("wrong minInterval/maxInterval with GenerateConditionRound !!!!");
        }

        return baseData;
    }
}
