/*
 * Scores a cell for fish targeting when it holds an addition, has no obstacle, and the level still
 * needs that addition type; any other cell gets -1.
 */
using UnityEngine;

public class CollectAdditionFinder : FishTargetFinder
{
    private LevelModel _levelModel;
	private bool _dynamicPriority;

	public CollectAdditionFinder(LevelModel lModel, bool confDynamicPriority = false)
	{
		_priority = COLLECT_TARGET;
		_levelModel = lModel;
		_dynamicPriority = confDynamicPriority;
	}

    public override int GetCellPriority(CellModel cell, CellModel fishCell)
	{
		AdditionModel add = cell.addition;
		if(!cell.HasObstacle() && add != null)
		{
			int num = _levelModel.CheckThenGetRemainNumOfTarget(ItemType.Addition, (int)add.type, ElementColor.None);
			if(num > 0)
			{
				// With dynamic priority, 5 remaining gives 905, while 150 remaining is capped at
				// 999.
				return _dynamicPriority ? _priority + Mathf.Min(num, 99) : _priority;
			}
		}

		return -1;
	}
}
