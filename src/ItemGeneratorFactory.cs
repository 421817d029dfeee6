/*
 * Builds the whole generation system from configuration and hands it to an ItemGeneratorManager.
 * The system is one WeightedItems, one ItemGenerateCounter, an optional MultiDropMode, and one
 * ItemGenerator per generator config. Every condition resolves its element configs through the
 * same WeightedItems, so equal configs share one prototype instance, which the counters need.
 * Limits of zero or less and intervals of 0/0 are replaced by MAX_COUNT. Nothing is built when the
 * config turns off the new method.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGeneratorFactory
{
    /// <summary>
    /// Stands in as an unlimited cap, and as an interval long enough that the countdown does not
    /// run out in practice.
    /// </summary>
    const int MAX_COUNT = 99999;
    
    /// <summary>
    /// Set at the start of each manager build and read by CorrectData, so conditions must be
    /// created after that assignment.
    /// </summary>
    private List<TargetModel> _targetModels;

    public ItemGeneratorFactory()
    {
       
    }

    public ItemGeneratorManager CreateItemGeneratorManager(ItemGeneratorManagerConfig mainConf, List<TargetModel> targets)
    {
        bool useNewGenerateMethod = mainConf.useNewMethod;
        if (!useNewGenerateMethod)
        {
            // Callers get null here and must handle a missing manager.
            return null;
        }

        _targetModels = targets;

        //创建CreateWeightedItems
        WeightedItems wItems = CreateWeightedItems(mainConf.weightedItems);

        //创建Counter
        ItemGenerateCounter itemGeneCounter = new ItemGenerateCounter();

        //创建MultiDropMode (Optional)
        MultiDropMode mDropMode = CreateMultiDropMode(mainConf.multiDrop);

        //创建所有ItemGenerator
        List<ItemGenerator> itemGenerators = new List<ItemGenerator>();
        // 0 is not allowed, so put a null in front
        itemGenerators.Add(null);

        List<ItemGeneratorConfig> configs = mainConf.itemGenerators;
        // Generators are stored by position, and the manager looks them up by index: configs[x] is
        // reached with id x+1. generatorID itself is used only for the keep-condition set and log
        // messages.
        for (int x = 0; x < configs.Count; x++)
        {
            ItemGenerator newGenerator = CreateItemGenerator(wItems, itemGeneCounter, mDropMode, configs[x]);
            itemGenerators.Add(newGenerator);
        }

        // Runs after all generators exist because building conditions adds prototypes, including
        // family members made by RegisterSpecialType. Registering earlier would leave those out,
        // and CountPrototype would then throw on them.
        itemGeneCounter.RegisterAllElementPrototypes(wItems.SharedPrototypes);

        //创建ItemGeneratorManager
        ItemGeneratorManager itemGeneratorManager = new ItemGeneratorManager(itemGenerators, wItems, itemGeneCounter, mDropMode);
        return itemGeneratorManager;
    }

    private WeightedItems CreateWeightedItems(WeightedItemsConfig conf)
    {
        WeightedItems wItems = new WeightedItems();
        wItems.InitElemWeights(conf.weights);
        return wItems;
    }

    /// <summary>
    /// A null config means no multi-drop. Intervals of 0 and 0 make every countdown after the first
    /// MAX_COUNT switches long.
    /// </summary>
    private MultiDropMode CreateMultiDropMode(MultiDropModeConfig conf)
    {
        if (conf == null)
        {
            return null;
        }
        
        int minInterval = conf.minInterval;
        int maxInterval = conf.maxInterval;
        if (minInterval == 0 && maxInterval ==0)
        {
            minInterval = maxInterval = MAX_COUNT;
        }
        MultiDropMode mDropMode = new MultiDropMode(conf.initCountDown, minInterval, maxInterval, conf.maxSpawnPerRound);
        return mDropMode;
    }

    /// <summary>
    /// Conditions are added in a fixed order (default, queue, round, elim, keep), which
    /// ItemGenerator uses as the tie-break when it sorts by priority. A missing default only logs a
    /// warning, while the three config lists must not be null.
    /// </summary>
    private ItemGenerator CreateItemGenerator(WeightedItems wItems, ItemGenerateCounter igCounter, MultiDropMode dropMode, ItemGeneratorConfig conf)
    {
        List<IGenerateCondition> generateConditions = new List<IGenerateCondition>();
        if (conf.defaultConfig != null)
        {
            generateConditions.Add(CreateGenerateConditionDefault(wItems, igCounter, dropMode, conf.defaultConfig));
        }
        else
        {
            Debug.LogWarning("Generator:" + conf.generatorID + " doesnt have a default generator condition");
        }

        if (conf.presetQueueConfig != null)
        {
            generateConditions.Add(CreateGenerateConditionItemQueue(conf.presetQueueConfig, wItems));
        }

        for (int x = 0; x < conf.roundConfigs.Count; x++)
        {
            generateConditions.Add(CreateGenerateConditionRoundBased(igCounter, conf.roundConfigs[x], wItems));
        }

        for (int x = 0; x < conf.elimConfigs.Count; x++)
        {
            generateConditions.Add(CreateGenerateConditionItemElim(igCounter, conf.elimConfigs[x], wItems));
        }

        for (int x = 0; x < conf.keepConfigs.Count; x++)
        {
            generateConditions.Add(CreateGenerateConditionKeep(wItems, igCounter, conf.keepConfigs[x]));
        }

        ItemGenerator generator = new ItemGenerator(generateConditions, conf.generatorID);
        return generator;
    }

    private GenerateConditionItemQueue CreateGenerateConditionItemQueue(ItemGenerateConditionPresetQueueConfig conf, WeightedItems wItems)
    {
        List<ElementPrototype> presetEleProtoList = new List<ElementPrototype>();
        for (int x = 0; x < conf.elements.Count; x++)
        {
            presetEleProtoList.Add(wItems.GetSharedPrototype(conf.elements[x]));
        }
        // The queue receives the shared instances resolved above, in config order.
        GenerateConditionItemQueue igc = new GenerateConditionItemQueue(presetEleProtoList, conf.cycleTimes, wItems);
        return igc;
    }

    private GenerateConditionKeep CreateGenerateConditionKeep(WeightedItems wItems, ItemGenerateCounter igCounter, ItemGenerateConditionKeepConfig conf)
    {
        // Resolves the element to its shared instance before it is registered for board counting.
        ElementPrototype igcp = wItems.GetSharedPrototype(conf.element);

        // When the element belongs to a family, the board count is kept for the family prototype,
        // so the keep condition sees every member together.
        if (igcp.CountedEp != null)
        {
            igCounter.RegisterCountsOnBoard(igcp.CountedEp);
        }
        else
        {
            igCounter.RegisterCountsOnBoard(igcp);
        }

        // A maxOnBoard of 0 or less means no cap.
        int maxOnBoard = conf.maxOnBoard > 0 ? conf.maxOnBoard : MAX_COUNT;
        int expectRound = 0;
        // The expected move is drawn once, when the condition is created. Random.Range with int
        // arguments excludes its maximum, so any entry can be picked; an empty list gives 0.
        if (conf.expectedMoves.Count > 0)
        {
            expectRound = conf.expectedMoves[Random.Range(0, conf.expectedMoves.Count)];
        }
        GenerateConditionKeep gck = new GenerateConditionKeep(wItems, igCounter, igcp, conf.minOnBoard, maxOnBoard, conf.startSpawn, expectRound);
        return gck;
    }

    /// <summary>
    /// Gathers per-prototype limits for the default condition, adding only the entries that are
    /// set. maxLimit and maxSpawnPerRound count only when positive, and a positive maxLimit also
    /// turns on board counting. maxSpawnTotal is kept when it is 0 or more, so 0 forbids spawning
    /// while a negative value leaves no cap. reductionRate is a percentage: 80 becomes 0.8, and 100
    /// is left out. A prototype repeated in conf.data makes Add throw.
    /// </summary>
    private GenerateConditionDefault CreateGenerateConditionDefault(WeightedItems wItems, ItemGenerateCounter igCounter, MultiDropMode mDropMode, ItemGenerateConditionDefaultConfig conf)
    {
        Dictionary<ElementPrototype, int> maxLimitDic = new Dictionary<ElementPrototype, int>();
        Dictionary<ElementPrototype, int> maxRoundSpawnDic = new Dictionary<ElementPrototype, int>();
        Dictionary<ElementPrototype, int> maxSpawnDic = new Dictionary<ElementPrototype, int>();
        Dictionary<ElementPrototype, float> reductionRateDic = new Dictionary<ElementPrototype, float>();
        for (int x = 0; x < conf.data.Count; x++)
        {
            var ecKey = conf.data[x].Key;
            var dataConf = conf.data[x].Value;
            ElementPrototype defaultEp = wItems.GetSharedPrototype(ecKey);
            if (dataConf.maxLimit > 0)
            {
                maxLimitDic.Add(defaultEp, dataConf.maxLimit);
                igCounter.RegisterCountsOnBoard(defaultEp);
            }

            if (dataConf.maxSpawnPerRound > 0)
            {
                maxRoundSpawnDic.Add(defaultEp, dataConf.maxSpawnPerRound);
            }

            if (dataConf.maxSpawnTotal >= 0)
            {
                int correctData = CorrectData(defaultEp, dataConf.maxSpawnTotal);
                maxSpawnDic.Add(defaultEp, correctData);
            }

            if (dataConf.reductionRate != 100)
            {
                reductionRateDic.Add(defaultEp, dataConf.reductionRate * 0.01f);
            }
        }
        GenerateConditionDefault gcd = new GenerateConditionDefault(maxLimitDic, maxRoundSpawnDic, maxSpawnDic, reductionRateDic, wItems, igCounter, mDropMode);
        // Every default condition of every generator binds to the one shared MultiDropMode.
        if (mDropMode != null)
        {
            mDropMode.BindGenerateCondition(gcd);
        }
        return gcd;
    }

    /// <summary>
    /// Clamps only music note totals, checking them against the level targets. The first matching
    /// target whose numReq is smaller than the configured value wins. Example: a configured 10 with
    /// numReq 8 logs an error and returns 8.
    /// </summary>
    private int CorrectData(ElementPrototype ep, int originalData)
    {
        if (ep.Type != ElementType.MusicNote) {
            return originalData;
        }

        var targets = _targetModels;
        for (int x = 0; x<targets.Count; x++)
        {
            if (targets[x].type == ItemType.Element && targets[x].subType == 6)
            {
                if (originalData > targets[x].numReq)
                {
                    Debug.LogError("wrong music note config!!!" + originalData);
                    return targets[x].numReq;
                }
            }
        }

        return originalData;
    }

    private GenerateConditionRoundBased CreateGenerateConditionRoundBased(ItemGenerateCounter igCounter, ItemGenerateConditionRoundConfig conf, WeightedItems wItems)
    {
        ElementConfig ec = conf.element;

        ElementPrototype igcp = wItems.GetSharedPrototype(ec);
        int minInterval = conf.minInterval;
        int maxInterval = conf.maxInterval;
        // A value of 0 or less means no cap. When both intervals are 0, the condition fires only
        // after MAX_COUNT rounds.
        int maxPerRound = conf.maxGenePerRound > 0 ? conf.maxGenePerRound : MAX_COUNT;
        int maxInLevel = conf.maxGeneTotal > 0 ? conf.maxGeneTotal : MAX_COUNT;
        if (minInterval == 0 && maxInterval == 0) {
            minInterval = maxInterval = MAX_COUNT;
        }
        GenerateConditionRoundBased igc = new GenerateConditionRoundBased(igcp, igCounter, wItems, conf.initCountDown, minInterval, maxInterval, maxPerRound, maxInLevel);

        return igc;
    }

    private GenerateConditionElim CreateGenerateConditionItemElim(ItemGenerateCounter igCounter, ItemGenerateConditionElimConfig conf, WeightedItems wItems)
    {
        
        ElementPrototype igcp = wItems.GetSharedPrototype(conf.element);
        // Every cap of 0 or less is replaced by MAX_COUNT, so the condition is unlimited on that
        // axis.
        int maxPerRound = conf.maxGenePerRound > 0 ? conf.maxGenePerRound : MAX_COUNT;
        int maxInLevel = conf.maxGeneTotal > 0 ? conf.maxGeneTotal : MAX_COUNT;
        int maxOnBoard = conf.maxOnBoard > 0 ? conf.maxOnBoard : MAX_COUNT;
        bool continuesElimStop = conf.continuesElimStop;
        GenerateConditionElim igc = new GenerateConditionElim(igcp, igCounter, maxPerRound, maxInLevel, maxOnBoard, continuesElimStop);
        return igc;
    }

    #region TEST
    /// <summary>
    /// Returns null; the test region builds no manager.
    /// </summary>
    public ItemGeneratorManager CreateTestItemGeneratorManager()
    {
        return null;
    }

    private WeightedItems CreateTestWeightedItems()
    {
        return null;
    }
    
    private ItemGenerator CreateTestItemGenerator(WeightedItems wItems, ItemGenerateCounter igCounter, MultiDropMode dropMode, int i)
    {
        List<IGenerateCondition> generateConditions = new List<IGenerateCondition>();
        ItemGenerateConditionDefaultConfig conf = new ItemGenerateConditionDefaultConfig(null);
        
        GenerateConditionDefault gcd = CreateGenerateConditionDefault(wItems, igCounter, dropMode, conf);
        
        generateConditions.Add(gcd);
        ItemGenerator generator = new ItemGenerator(generateConditions,i);

        return generator;
    }
    #endregion
}
