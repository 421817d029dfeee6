/*
 * Holds the generate conditions of one generator in priority order, plus a per-round active flag
 * for each. GenerateElementPrototype asks the active conditions from highest priority down and
 * returns the first non-null prototype. Setup must run at the start of each round; until it first
 * runs, every flag is false and nothing is generated.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGenerator
{
    public const int CON_DEFAULT = 100;
    public const int CON_ITEM_ELIM = 300;
    public const int CON_ROUND_BASED = 400;
    public const int CON_ITEM_KEEP = 450;
    public const int CON_ITEM_QUEUE = 500;

    private int _gid;
    private List<IGenerateCondition> generateConditions;
    private List<bool> conditionActive;

    /// <summary>
    /// Runs a descending insertion sort on GetPriority, directly on the caller's list. The sort is
    /// stable, so conditions with equal priority keep the order the factory added them in.
    /// </summary>
    public ItemGenerator(List<IGenerateCondition> geneCondtions, int gid)
    {
        this.generateConditions = geneCondtions;
        this._gid = gid;
        
        for (int x = 1, y = 0; x < generateConditions.Count; x++)
        {
            // Example: priorities [100, 500, 400] become [500, 100, 400] after x=1 and [500, 400,
            // 100] after x=2.
            for (y = x; y>0 && (generateConditions[y].GetPriority() > generateConditions[y-1].GetPriority()); y--)
            {
                var temp = generateConditions[y];
                generateConditions[y] = generateConditions[y-1];
                generateConditions[y-1] = temp;
            }
        }

        this.conditionActive = new List<bool>();
        for (int x = 0; x < geneCondtions.Count; x++)
        {
            conditionActive.Add(false);
        }
    }

    public int ID
    {
        get
        {
            return _gid;
        }
    }

    public void OnDestroy()
    {
        for (int x = 0; x< generateConditions.Count; x++)
        {
            this.generateConditions[x].OnDestroy();
        }
    }

    /// <summary>
    /// Returns null when no active condition is met or every met condition returns null. The
    /// manager then returns no element.
    /// </summary>
    public ElementPrototype GenerateElementPrototype()
    {
        for (int i = 0; i < generateConditions.Count; i++)
        {
            var generateCondition = generateConditions[i];
            if (conditionActive[i] && generateCondition.IsConditionMet())
            {
                ElementPrototype ep = generateCondition.GenerateElementPrototype();
                if (ep != null) return ep;
            }
        }

        return null;
    }

    /// <summary>
    /// Round-based conditions turn off when startDone is set and the round did not come from a
    /// swap. Elim conditions turn off whenever the round did not come from a swap. Keep conditions
    /// get their per-round reset, and all other conditions stay on. The local bool shadows the
    /// field, which is written through the index.
    /// </summary>
    public void Setup(bool basedOnSwap, bool startDone)
    {
        for (int x = 0; x < generateConditions.Count; x++)
        {
            var generateCondition = generateConditions[x];
            bool conditionActive = true;
            if (generateCondition is GenerateConditionRoundBased && startDone && !basedOnSwap){
                conditionActive = false;
            }else if (generateCondition is GenerateConditionElim && !basedOnSwap){
                conditionActive = false;
            }else if (generateCondition is GenerateConditionKeep){
                (generateCondition as GenerateConditionKeep).SetupPerRound();
            }

            this.conditionActive[x] = conditionActive;
        }
    }

    /// <summary>
    /// The manager calls this once at construction to record which generator IDs have a keep
    /// condition.
    /// </summary>
    public bool HasKeepGenerateCondition()
    {
        for (int x = 0; x < generateConditions.Count; x++)
        {
            if (generateConditions[x] is GenerateConditionKeep) return true;
        }
        return false;
    }

    public override string ToString()
    {
        string msg = "ItemGenerator:\n";
        for (int x = 0; x < generateConditions.Count; x++)
        {
            msg += generateConditions[x].ToString() + "  ";
        }
        return msg;
    }
}
