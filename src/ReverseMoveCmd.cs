/*
 * Animates one element, and any obstacle on the destination cell, sliding between two cells, and
 * updates the cell models to match. Start moves the contents with ReplaceCell, empties the source
 * cell and marks the destination as waiting. It then calls Update(0) so the view is placed before
 * any time passes. Each Update advances a progress value by 4 × deltaTime, so the move takes 0.25
 * s of accumulated time. Done then clears the moving flag and sets the destination's receive and
 * mask state.
 */
using UnityEngine;
using QuabeRex.Utils;

public class ReverseMoveCmd : BaseCommand
{
	private Grid _grid;

	private CellModel _fromCellModel;
	private CellModel _toCellModel;

	/// <summary>
	/// Progress from 0 to 1. Values below 0.5 are the half spent leaving the source cell; 0.5 to 1
	/// is the half spent entering the destination.
	/// </summary>
	private float moveLengthCount;

	private ElementModel lastmoveElement;

	public ReverseMoveCmd(CellModel fromCellModel, CellModel toCellModel)
	{
		_grid = LevelController.Current.currGridView;
		_fromCellModel = fromCellModel;
		_toCellModel = toCellModel;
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

		// The source cell is emptied only after this call, which moves its contents into the
		// destination model.
		Engine.Instance.ReplaceCell(_toCellModel, _fromCellModel, true, true);

		_fromCellModel.obstacle = null;
		_fromCellModel.RemoveElement();

		_toCellModel.WaitToReceive();

		// Kept so that Update can warn if the destination's element changes while the animation
		// runs.
		lastmoveElement = _toCellModel.element;

		// With deltaTime 0 the progress stays 0, so the view starts exactly at the source cell's
		// coordinates.
		Update(0);
	}

	public override void Update(float deltaTime)
	{
		ElementModel moveElement = _toCellModel.element;
		
		if(lastmoveElement != moveElement){
			Debug.LogWarning("ReverseMoveCmd::Update: lastmoveElement != moveElement");
		}

		// A missing or dead element ends the command at once, without playing the drop animation.
		if (moveElement == null || moveElement.isDead)
		{
			Done();
		}
		else
		{
			moveElement.isMoving = true;

			Element element = _grid.GetElement(moveElement);
			Obstacle obstacle = _grid.GetObstacle(_toCellModel.obstacle);

			if (element != null)
			{
				element.isGridMasked = true;

				if (obstacle != null)
				{
					obstacle.isGridMasked = true;
				}
				moveLengthCount += 4 * deltaTime;

				if(moveLengthCount < 0.5f){
					// A source cell with isOutTeleporter takes its own direction; otherwise the
					// destination's direction is used. Both are negated.
					Vector2 elementDirection = _fromCellModel.isOutTeleporter ? -_fromCellModel.direction : -_toCellModel.direction;
					element.ShowFallingAnim(elementDirection);
					element.transform.SetPositionXY(_fromCellModel.col + elementDirection.x * moveLengthCount, _fromCellModel.row + elementDirection.y * moveLengthCount, true);

					if(obstacle != null){						
						obstacle.isGridMasked = true;
						obstacle.ShowFallingAnim(elementDirection);
						obstacle.transform.SetPositionXY(_fromCellModel.col + elementDirection.x * moveLengthCount, _fromCellModel.row + elementDirection.y * moveLengthCount, true);
					}
				}else{
					Vector2 elementDirection = _toCellModel.direction;

					// rd shrinks from 0.5 to 0 over the second half. For example, progress 0.75
					// places the view 0.25 of a cell back along the destination's direction.
					float rd = Mathf.Max(0, 1 - moveLengthCount);

					element.transform.SetPositionXY(_toCellModel.col + elementDirection.x * rd, _toCellModel.row + elementDirection.y * rd, true);

					if(obstacle != null){
						obstacle.transform.SetPositionXY(_toCellModel.col + elementDirection.x * rd, _toCellModel.row + elementDirection.y * rd, true);
					}

					if(moveLengthCount >= 1f){
						element.ShowDroppedAnim(-elementDirection);

						if(obstacle != null){
							obstacle.ShowDroppedAnim(-elementDirection);
						}
						Done();
					}else{
						element.ShowFallingAnim(-elementDirection);

						if(obstacle != null){
							obstacle.ShowFallingAnim(-elementDirection);
						}
					}



				}
			}
			else
			{
				Done();
			}
		}
	}

	/// <summary>
	/// Runs on every exit path, including the early ones where no view exists.
	/// </summary>
	protected override void Done()
	{
		ElementModel moveElement = _toCellModel.element;
		
		if (moveElement != null)
		{
			moveElement.isMoving = false;
		}

		// An empty destination can accept elements again; an occupied one is closed to further
		// arrivals.
		if(_toCellModel.element == null){
			_toCellModel.AllowToReceive();
		}else{
			_toCellModel.ForbidToReceive();
		}
		
		Element element = _grid.GetElement(moveElement);
		Obstacle obstacle = _grid.GetObstacle(_toCellModel.obstacle);
		
		if (element != null)
		{
			// Stays masked only when the element does not opt out, and either the camera is moving
			// or the cell is outside the viewport.
			element.isGridMasked = !moveElement.IsGridUnMasked && (GridCamera.current.isMoving || !GridCamera.current.viewport.IsIn(moveElement.row, moveElement.col));
		}
		
		if (obstacle != null)
		{
			obstacle.isGridMasked = GridCamera.current.isMoving || !GridCamera.current.viewport.IsIn(_toCellModel.row, _toCellModel.col);
		}

		base.Done();
	}

}
