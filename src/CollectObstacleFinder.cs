/*
 * Scores a cell holding an obstacle whose type the level still needs, as COLLECT_TARGET or, with
 * dynamic priority, COLLECT_TARGET plus the remaining count capped at 99; other cells get -1.
 */
using UnityEngine;

public class CollectObstacleFinder : FishTargetFinder
{
    private LevelModel _levelModel;
	private bool _dynamicPriority;

	public CollectObstacleFinder(LevelModel lModel, bool confDynamicPriority = false)
	{
		_priority = COLLECT_TARGET;
		_levelModel = lModel;
		_dynamicPriority = confDynamicPriority;
	}

    public override int GetCellPriority(CellModel cell, CellModel fishCell)
	{
		if(cell.obstacle != null)
		{
			int num = _levelModel.CheckThenGetRemainNumOfTarget(ItemType.Obstacle, (int)cell.obstacle.type, ElementColor.None);
			if(num > 0)
			{
				return _dynamicPriority ? _priority + Mathf.Min(num, 99) : _priority;
			}
		}

		return -1;
	}
}
