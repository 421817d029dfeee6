/*
 * Scores a cell for fish targeting by the element it holds. When the level still needs more of
 * that element, the cell gets COLLECT_TARGET, optionally raised by the remaining count; otherwise
 * it gets -1.
 */
using UnityEngine;
using System.Collections.Generic;

public class CollectElementFinder : FishTargetFinder
{
    public static readonly HashSet<ElementType> collectableElements = new HashSet<ElementType> {
        ElementType.Jelly,
        ElementType.Bomb,
        ElementType.CottonCandy,
        ElementType.CupCake,
        ElementType.FireWork,
        ElementType.Fish,
        ElementType.FlyMob,
        ElementType.Candy,
        ElementType.Waffle,
        ElementType.Rabbit,
        ElementType.Pumpkin,
        ElementType.Maize,
    };

    private LevelModel _levelModel;
    private bool _dynamicPriority;

    public CollectElementFinder(LevelModel lModel, bool confDynamicPriority = false)
	{
		_levelModel = lModel;
		_priority = COLLECT_TARGET;
		_dynamicPriority = confDynamicPriority;
	}

    public override int GetCellPriority(CellModel cell, CellModel fishCell)
	{
        if (cell.HasElement(ElementType.None))
        {
            ElementModel element = cell.element;

            if (element != null)
            {
                // The element's own color is passed with its type, whereas the addition and
                // obstacle finders pass ElementColor.None.
                int num = _levelModel.CheckThenGetRemainNumOfTarget(ItemType.Element, (int)element.type, element.color);
                if (num > 0)
                {
                    // For example, 12 left gives 912; the cap of 99 keeps the score at most 999.
                    return _dynamicPriority ? _priority + Mathf.Min(num, 99) : _priority;
                }
            }
        }

		return -1;
	}
}
