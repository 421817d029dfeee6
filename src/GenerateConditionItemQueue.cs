/*
 * Generates prototypes from a fixed list in order, wrapping back to the start. Each full pass uses
 * up one cycle, and the condition holds only while cycles remain. A queued prototype that cannot
 * spawn is replaced by a random spawnable one from the weighted items.
 */
using QuabeRex;
using System.Collections.Generic;
using UnityEngine;
/// <summary>
/// sub class of GenerateCondition
/// 连续刷新几个
/// </summary>
public class GenerateConditionItemQueue : IGenerateCondition
{
    private List<ElementPrototype> prototypeQueue;
    private int cycles;
    private int index;
    private WeightedItems _weightedItems;

    public GenerateConditionItemQueue(List<ElementPrototype> prototypes, int cycleCount, WeightedItems wItems)
    {
        prototypeQueue = prototypes;
        cycles = cycleCount;
        index = 0;
        _weightedItems = wItems;
    }

    public void OnDestroy()
    {
        
    }

    public bool IsConditionMet()
    {
        return cycles > 0;
    }

    public int GetPriority()
    {
        return 500;
    }

    public ElementPrototype GenerateElementPrototype()
    {
        ElementPrototype proto = prototypeQueue[index];
        // The position advances before the spawnability check, so an entry is consumed even when
        // null is returned. A queue of 3 with 2 cycles yields entries 0, 1, 2, 0, 1, 2, and then
        // IsConditionMet turns false.
        index += 1;
        if (index >= prototypeQueue.Count)
        {
            index = 0;
            cycles--;
        }

        if (proto.IsNotSpawnable())
        {
            //虽然指定了果酱，但现在由随机方块活动叠加怪物果酱，代表果酱的非怪物版本均非可刷新。
            //当调用此GenerateFunction时，需要找到所有可刷新的elementType，并且随机选择一个作为刷新出的果酱。
            List<ElementPrototype> protos = _weightedItems.GetSpawnablePrototypes(proto);
            if (protos == null)
            {
                Debug.LogError("this happended!!");
                return null;
            }
            // Any of the returned spawnable prototypes can be picked, with equal chance.
            int randomIndex = Random.Range(0, protos.Count);
            return protos[randomIndex];
        }

        return proto;
    }
}
