/*
 * Fallback generation rule that always reports its condition as met and draws an element prototype
 * from the level's weighted list. A candidate is dropped first if it, or the prototype it is
 * counted as (CountedEp), has reached a per-round, total or on-board cap read from the shared
 * ItemGenerateCounter. After a satisfied element target, the weights of matching prototypes are
 * multiplied by configured reduction rates. When a MultiDropMode is present, it can answer before
 * the draw and is told of each drawn prototype. OnDestroy must be called to unbind the target
 * listener.
 */
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
/// <summary>
/// sub class of GenerateCondition
/// 特殊：一定会有返回
/// 是最基本的逻辑
/// </summary>
public class GenerateConditionDefault : IGenerateCondition
{
    /// <summary>
    /// Caps keyed by prototype; a prototype missing from a dictionary has no cap of that kind.
    /// </summary>
    private Dictionary<ElementPrototype, int> maxCountsOnBoard;
    private Dictionary<ElementPrototype, int> maxGenerateCountsPerRound;
    private Dictionary<ElementPrototype, int> maxGenerateCountsTotal;
    /// <summary>
    /// Configured reduction rates, which only take effect after OnLevelTargetSatisfied copies them
    /// into _activeReductionRate.
    /// </summary>
    private Dictionary<ElementPrototype, float> elemReductionRate;

    private WeightedItems _weightedItems;
    private ItemGenerateCounter _itemCounter;
    private MultiDropMode _multiDropMode;
    /// <summary>
    /// Scratch lists refilled on each call; entry i of _validElements and entry i of
    /// _validElementsWeight describe the same candidate.
    /// </summary>
    private List<ElementPrototype> _validElements;
    private List<int> _validElementsWeight;
    /// <summary>
    /// Stays empty until an element target is satisfied; entries are never removed, so a reduction
    /// lasts for the object's lifetime.
    /// </summary>
    private Dictionary<ElementPrototype, float> _activeReductionRate;

    public GenerateConditionDefault(Dictionary<ElementPrototype, int> mCountsOnBoard,
                                    Dictionary<ElementPrototype, int> mgCountsPerBoard,
                                    Dictionary<ElementPrototype, int> mgCountsTotal,
                                    Dictionary<ElementPrototype, float> reductionRate,
                                    WeightedItems wItems,
                                    ItemGenerateCounter generateCounter,
                                    MultiDropMode mDropMode)
    {
        maxCountsOnBoard = mCountsOnBoard;
        maxGenerateCountsPerRound = mgCountsPerBoard;
        maxGenerateCountsTotal = mgCountsTotal;
        elemReductionRate = reductionRate;

        _weightedItems = wItems;
        _itemCounter = generateCounter;
        _multiDropMode = mDropMode;
        _validElements = new List<ElementPrototype>();
        _validElementsWeight = new List<int>();
        _activeReductionRate = new Dictionary<ElementPrototype, float>();

        // OnDestroy removes this binding.
        ModelBinder.BindProp(ModelPropKey.LevelTargetSatisfied.ToString(), OnLevelTargetSatisfied);
    }

    public ElementPrototype GenerateElementPrototype()
    {
        if (_multiDropMode != null)
        {
            // A non-null prototype from the multi-drop mode is returned as is, skipping caps and
            // the weighted draw.
            ElementPrototype multiDropEP = _multiDropMode.TryGetElementPrototype(this);
            if (multiDropEP != null)
            {
                return multiDropEP;
            }
        }

        _validElements.Clear();
        _validElementsWeight.Clear();

        for (int i = 0; i < _weightedItems.elemWeights.Count; i++)
        {
            ElementPrototype elementPrototype = _weightedItems.elemWeights[i].Key;
            if (ReachGenerateLimit(elementPrototype))
            {
                continue;
            }

            // A prototype that is counted under another one is also blocked once that other
            // prototype's caps are reached.
            if (elementPrototype.CountedEp != null && ReachGenerateLimit(elementPrototype.CountedEp))
            {
                continue;
            }
            _validElements.Add(elementPrototype);
            var weight = GetActualWeight(elementPrototype, _weightedItems.elemWeights[i].Value);
            _validElementsWeight.Add(weight);
        }

        // When every candidate is capped, the method logs the weighted list and returns null.
        if (_validElementsWeight.Count == 0)
        {
            Debug.LogError("this happened!?" + StringUtil.ListToString(_weightedItems.elemWeights));
            return null;
        }

        int index = GetRandomElementModelByWeights(_validElementsWeight);
        if (_multiDropMode != null)
        {
            // Only prototypes chosen by the weighted draw are registered; ones supplied by the
            // multi-drop mode itself are not.
            _multiDropMode.RegisterElementPrototype(this, _validElements[index]);
        }

        return _validElements[index];
    }

    /// <summary>
    /// Looks up a rate for the prototype first and for its CountedEp only if there is none. The int
    /// cast truncates, so weight 7 at rate 0.5 becomes 3.
    /// </summary>
    private int GetActualWeight(ElementPrototype ep, int weight)
    {
        if (_activeReductionRate.Count > 0)
        {
            float rate;
            if (_activeReductionRate.TryGetValue(ep, out rate))
            {
                weight = (int)(weight * rate);
            }
            else if (ep.CountedEp != null && _activeReductionRate.TryGetValue(ep.CountedEp, out rate))
            {
                weight = (int)(weight * rate);
            }
        }
        return weight;
    }

    /// <summary>
    /// Checks the round, total and on-board caps in that order. The counter dictionaries are
    /// indexed directly, so they must already hold an entry for every prototype that has a cap.
    /// </summary>
    private bool ReachGenerateLimit(ElementPrototype prototype)
    {
        int count;
        if (maxGenerateCountsPerRound.TryGetValue(prototype, out count))
        {
            if (_itemCounter.roundGeneCount[prototype] >= count)
            {
                return true;
            }
        }

        if (maxGenerateCountsTotal.TryGetValue(prototype, out count))
        {
            if (_itemCounter.totalGeneCount[prototype] >= count)
            {
                return true;
            }
        }

        if (maxCountsOnBoard.TryGetValue(prototype, out count))
        {
            if (_itemCounter.countsOnBoard[prototype] >= count)
            {
                return true;
            }
        }
        return false;
    }

    private void OnLevelTargetSatisfied(object obj)
    {
        TargetModel model = (TargetModel)obj;
        // Only element targets reduce weights; other target types and null are ignored.
        if (model == null || model.type != ItemType.Element)
        {
            return;
        }

        var enumerator = elemReductionRate.GetEnumerator();
        while (enumerator.MoveNext())
        {
            ElementPrototype proto = enumerator.Current.Key;
            if (TargetMatch(proto, model))
            {
                // The same prototype may be reduced twice, for example when two satisfied targets
                // match it; the rate is then simply set again.
                _activeReductionRate[proto] = enumerator.Current.Value;
            }
        }
    }

    /// <summary>
    /// Music note targets match on element type alone and ignore color. Every other target goes
    /// through ShallowMatches with the target's type, its color and 0.
    /// </summary>
    private bool TargetMatch(ElementPrototype ep, TargetModel tModel)
    {
        var eType = (ElementType)tModel.subType;
        var eColor = tModel.color;
        if (eType == ElementType.MusicNote)
        {
            return ep.Type == eType;
        }
        else
        {
            return ep.ShallowMatches(eType, eColor, 0);
        }
    }

    public int GetPriority()
    {
        // Other rules use 300 to 500, so this is the lowest value among them.
        return 100;
    }

    public bool IsConditionMet()
    {
        return true;
    }

    /// <summary>
    /// Roulette draw over the weights. With weights 2, 0, 3 the sum is 5; rand 3 is not below 2 and
    /// becomes 1, is not below 0, and is below 3, so index 2 is returned. A zero weight is never
    /// picked while the sum is positive.
    /// </summary>
    private int GetRandomElementModelByWeights(List<int> weights)
    {
        int sum = 0;
        for (int i = 0; i < weights.Count; i++)
        {
            sum += weights[i];
        }

        // A weight sum of 0 picks uniformly among the candidates, because no weight exceeds 0.
        if (sum == 0)
        {
            return Random.Range(0, weights.Count);
        }
        int rand = Random.Range(0, sum);
        for (int i = 0; i < weights.Count; i++)
        {
            if (rand < weights[i])
            {
                return i;
            }
            else
            {
                rand -= weights[i];
            }
        }
        // Reached only if the loop ends without a pick, which the rand < sum bound rules out for
        // non-negative weights.
        Debug.LogError("should never be there? GetRandomElementModelByWeights");
        return -1;
    }

    public void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.LevelTargetSatisfied.ToString(), OnLevelTargetSatisfied);
    }
}
