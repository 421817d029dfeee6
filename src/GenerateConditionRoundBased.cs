/*
 * Lets a prototype spawn only on rounds chosen by a countdown. Each successful switch decrements
 * the countdown; when it reaches zero the condition holds until the next switch, and a new random
 * interval from minInterval to maxInterval begins. The first countdown is a random pick from
 * initCounts, or 0 when the list is empty. Generation returns null once the round or total cap is
 * reached, and a prototype that cannot spawn is swapped for a random spawnable one. OnDestroy must
 * be called to unbind the switch handler.
 */
using System.Collections.Generic;
using QuabeRex;
using UnityEngine;
/// <summary>
/// sub class of GenerateCondition
/// 距离上次出现间隔为N次后可刷
/// </summary>
public class GenerateConditionRoundBased : IGenerateCondition
{
    private ElementPrototype _prototype;
    private int minInterval;
    private int maxInterval;
    private int maxGenerateCountPerRound;
    private int maxGenerateCountTotal;
    private int count;

    private bool _willSpawnThisRound;
    private ItemGenerateCounter _counter;
    private WeightedItems _weightedItems;

    public GenerateConditionRoundBased(ElementPrototype prototype,
                                        ItemGenerateCounter counter,
                                        WeightedItems weighedItems,
                                        List<int> initCounts,
                                        int minI,
                                        int maxI,
                                        int maxPerRound,
                                        int maxTotal)
    {
        _prototype = prototype;
        _counter = counter;
        _weightedItems = weighedItems;
        count = initCounts.Count > 0 ? initCounts[Random.Range(0, initCounts.Count)] : 0;
        _willSpawnThisRound = false;

        minInterval = minI;
        maxInterval = maxI;
        maxGenerateCountPerRound = maxPerRound;
        maxGenerateCountTotal = maxTotal;

        // A first countdown of 0 or less makes the first round eligible, and the countdown
        // restarts right away with a fresh interval.
        if (count <= 0)
        {
            //初始化为马上出现
            _willSpawnThisRound = true;
            ResetCounter();
        }

        ModelBinder.BindProp(ModelPropKey.SuccessfulSwitch.ToString(), OnSuccessfulSwitch);
    }

    public void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.SuccessfulSwitch.ToString(), OnSuccessfulSwitch);
    }

    public bool IsConditionMet()
    {
        return _willSpawnThisRound;
    }

    public int GetPriority()
    {
        return 400;
    }

    public ElementPrototype GenerateElementPrototype()
    {
        //次操作是否满足生成执行
        if (ReachGenerateLimit(_prototype))
        {
            return null;
        }
        if (!_prototype.IsNotSpawnable())
        {
            return _prototype;
        }
        else
        {
            List<ElementPrototype> protos = _weightedItems.GetSpawnablePrototypes(_prototype);
            return protos[Random.Range(0, protos.Count)];
        }

    }
    /// <summary>
    /// The counter dictionaries are indexed directly, so the prototype must already have entries in
    /// both.
    /// </summary>
    private bool ReachGenerateLimit(ElementPrototype ep)
    {
        if (_counter.roundGeneCount[ep] >= maxGenerateCountPerRound
            || _counter.totalGeneCount[ep] >= maxGenerateCountTotal)
        {
            return true;
        }
        return false;
    }

    void ResetCounter()
    {
        // The +1 makes maxInterval reachable because integer Random.Range excludes its upper
        // bound; min 2 and max 4 give 2, 3 or 4.
        count = Random.Range(minInterval, maxInterval + 1);
    }

    /// <summary>
    /// A countdown of 2 goes to 1 on the first switch, which leaves spawning off. The second switch
    /// brings it to 0, turns spawning on for that round and draws a new interval.
    /// </summary>
    void OnSuccessfulSwitch(object obj)
    {
        _willSpawnThisRound = false;

        if ((count-=1) > 0)
        {
            return;
        }
        _willSpawnThisRound = true;
        ResetCounter();
    }
}
