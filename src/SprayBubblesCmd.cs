/*
 * Fires a bubble obstacle from a nozzle to each target cell. Start creates a bubble view per cell
 * at one tenth scale, half a row above the nozzle, and flies it to the cell while it grows. When
 * each flight ends, OnFlyDone assigns the bubble model to its cell, moves the view into the grid
 * and counts it. Update finishes 0.4 s after every bubble has landed.
 */
using UnityEngine;
using QuabeRex.Utils;
using QuabeRex.Actions;

public class SprayBubblesCmd : BaseCommand
{
	private ElementModel _nozzle;
	private CellModel[] _targetCells;
	
	/// <summary>
	/// Count of bubbles that have landed; compared with the number of targets in Update.
	/// </summary>
	private int _doneCount;
	private float _timeCount;

	public SprayBubblesCmd(ElementModel nozzle, CellModel[] targetCells)
	{
		_nozzle = nozzle;
		_targetCells = targetCells;
	}
	
	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		return 0;
	}
	
	public override void Start()
	{
		base.Start();

		_doneCount = 0;
		_timeCount = 0;

		Vector3 sourcePosition = new Vector3(_nozzle.col, _nozzle.row + 0.5f, 0);	
		Vector3 iniScale = new Vector3(0.1f, 0.1f, 1);

		for(int i = 0, max = _targetCells.Length; i < max; ++i)
		{
			CellModel cellModel = _targetCells[i];
			ObstacleModel obstacleModel = ObstacleModel.CreateBubble();
			obstacleModel.SetPosition(cellModel.row, cellModel.col);
			Obstacle obstacle = AssetUtility.CreateObstacle(obstacleModel, false);

			Transform objTransform = obstacle.transform;
			objTransform.localScale = iniScale;
			objTransform.localPosition = sourcePosition;

			// The bubble stays under the effects holder while it flies; OnFlyDone re-adds it to
			// the grid view.
			TransformUtil.AddChild(EffectController.Current.gridEffectsHolder, objTransform, false);

			Vector3 targetPosition = new Vector3(cellModel.col, cellModel.row, 0);
			// Flight time is 0.2 s per unit of distance. For example, 5 units gives 1.0 s, and the
			// scale-up is capped at 0.3 s.
			float flyTime = Vector3.Distance(targetPosition, sourcePosition) * 0.2f;
			float scaleTime = Mathf.Min(0.3f, flyTime);

			obstacle.RunActions(new MTSpawn(new MTEaseExponentialOut(new MTMoveTo(flyTime, targetPosition, false)), new MTScaleTo(scaleTime, 1)),
				new MTCallFuncO(OnFlyDone, obstacle));

			EffectController.Current.ShowEffectAndDestroy("Effects/Particle/bubble/bubble_flying_far", 0, 0, 0, flyTime, 1, obstacle.transform);
		}
	}

	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		// With an empty target array the count already matches, so Done follows after 0.4 s.
		if(_doneCount == _targetCells.Length)
		{
			_timeCount += deltaTime;
		 
			if(_timeCount >= 0.4f)
			{
				Done();
			}
		}
	}

	protected override void Done()
	{
		base.Done();
	}

	/// <summary>
	/// The obstacle view is passed as the action argument; its model supplies the row and column of
	/// its cell.
	/// </summary>
	private void OnFlyDone(object obj)
	{
		GridModel grid = LevelController.Current.level.currentGrid;
		Grid gridView = LevelController.Current.currGridView;

		Obstacle obstacle = (Obstacle)obj;
		ObstacleModel obstacleModel = obstacle.obstacle;

		CellModel cell = grid.GetCellAt(obstacleModel.row, obstacleModel.col);
		cell.obstacle = obstacleModel;

		gridView.AddItem(obstacle);
		obstacle.ShowAnim("bubble_encase");

		++ _doneCount;
	}
}
