/*
 * Turns a generator ID and a grid position into a new ElementModel. Normally the ItemGenerator at
 * that list index supplies a prototype, which is counted before it is turned into a model. After
 * OnJellyTimeBegin, every request goes to a CommonItemGenerator built from the shared colors, and
 * the generators and counter are skipped. Setup must run each round, and OnDestroy releases the
 * listeners. Index 0 of the generator list holds null, so every loop starts at 1.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemGeneratorManager
{
    private List<ItemGenerator> itemGenerators;
    private WeightedItems weightedItems;
    private ItemGenerateCounter itemCounter;

    private CommonItemGenerator commonGenerator;

    /// <summary>
    /// Filled once, in the constructor, from the IDs the generators report rather than from their
    /// list positions.
    /// </summary>
    private HashSet<int> generatorIDwithKeepCondition;
    public MultiDropMode multiDropMode;
    public ItemGeneratorManager(List<ItemGenerator> generators, WeightedItems wItems, ItemGenerateCounter counter, MultiDropMode mDropMode)
    {
        this.itemGenerators = generators;
        this.itemCounter = counter;
        this.multiDropMode = mDropMode;

        this.weightedItems = wItems;
        this.commonGenerator = null;

        generatorIDwithKeepCondition = new HashSet<int>();
        for (int x = 1; x < itemGenerators.Count; x++)
        {
            if (itemGenerators[x].HasKeepGenerateCondition())
            {
                generatorIDwithKeepCondition.Add(itemGenerators[x].ID);
            }
        }
    }

    public CommonItemGenerator CommonGenerator
    {
        get
        {
            return commonGenerator;
        }
    }

    /// <summary>
    /// generatorId is a list index. Ids beyond the list log an error and return null.
    /// </summary>
    public ElementModel GenerateElementModel(int generatorId, GridPosition pos)
    {
        if (commonGenerator != null)
        {
            ElementModel element = commonGenerator.GenerateElementModel();
            element.SetPosition(pos.row, pos.col);
            return element;
        }
        else
        {
            if (generatorId < itemGenerators.Count)
            {
                ElementPrototype ep = itemGenerators[generatorId].GenerateElementPrototype();
                if (ep != null)
                {
                    // The prototype is counted before the mirror check. A non-jelly MagicMirror
                    // prototype therefore raises the counts even though no element is returned.
                    itemCounter.CountEP(ep);
                    if (ep.Color == ElementColor.MagicMirror && ep.Type != ElementType.Jelly)
                    {
                        return null; // magic mirror is not in commongenerator
                    }
                    
                    ElementModel element = new ElementModel(ep.Type, ep.SubType, ep.Color, ep.Hp, 1, 1, false, 0);
                    element.SetPosition(pos.row, pos.col);
                    return element;
                }
            }
            else
            {
                Debug.LogError("Cant find Generator with ID:" + generatorId);
            }
        }
        return null;
    }
    /// <summary>
    /// Nothing in this class clears commonGenerator, so once jelly time begins this manager stays
    /// in that mode.
    /// </summary>
    public void OnJellyTimeBegin()
    {
        commonGenerator = new CommonItemGenerator(weightedItems.SharedColors);
    }

    public Dictionary<ElementColor, int> GetAvailableElementColors()
    {
        return weightedItems.GetColorWeights();
    }

    public void Setup(bool basedOnSwap, bool startDone)
    {
        // The counter is reset and recounted before the conditions are set up for the new round.
        this.itemCounter.Setup(basedOnSwap);
        for (int x = 1; x < itemGenerators.Count; x++)
        {
            itemGenerators[x].Setup(basedOnSwap, startDone);
        }
    }

    public void OnDestroy()
    {
        itemCounter.OnDestroy();
        if (multiDropMode != null)
        {
            multiDropMode.OnDestroy();
        }

        for (int x = 1; x < itemGenerators.Count; x++)
        {
            itemGenerators[x].OnDestroy();
        }
    }

    public bool IsGeneratorIdHasKeepCondition(int id)
    {
        return generatorIDwithKeepCondition.Contains(id);
    }
}
