/*
 * Animates a chain of cells shifting one step. Chain entry 0 is the target and the rest are
 * bubbles. Start picks a direction for each view; where a teleporter, shaft or crossable cell lies
 * in the way, it uses the cell's flow direction instead and records the crossing. Update moves
 * crossing views past the crossing once _moveHalfTime has passed, and it ends the command after
 * 0.467 s. Done writes the final positions into models, cells and views: each bubble takes the
 * position of the one before it, the first bubble takes the target's, and the target takes the
 * last bubble's.
 */
using System.Collections.Generic;
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class MoveBubbleCmd : BaseCommand
{
	private GridModel _gridModel;
	private Grid _gridView;
	private Element _targetElem;
	private List<Element> _bubbleElems;
	private Obstacle _targetObstacle;
	private List<Obstacle> _bubbleObstacles;

	/// <summary>
	/// The time at which crossing views are moved past their crossing cell, well before the 0.467 s
	/// end.
	/// </summary>
	private float _moveHalfTime = 0.06f;

	private float _animTime;

	// Targets that will cross.
	private CellModel _targetCrossCell;
	/// <summary>
	/// Filled only by CheckBubbleCross and keyed by bubble view. The two maps hold the cell before
	/// the crossing cell and that bubble's obstacle view. Update uses them once and sets both to
	/// null.
	/// </summary>
	private Dictionary<Element, CellModel> _bubbleCrossCells;
	private Dictionary<Element, Obstacle> _bubbleCrossObstacles;

	/// <summary>
	/// The chain needs at least two cells, because Start reads the first bubble. Index 0 becomes
	/// the target and every later cell becomes a bubble. The obstacle list stays parallel to the
	/// element list.
	/// </summary>
	public MoveBubbleCmd(List<CellModel> bubbleTargetChain) {
		_gridModel = LevelController.Current.level.currentGrid;
		_gridView = LevelController.Current.currGridView;

		_targetElem = _gridView.GetElement(bubbleTargetChain[0].element);
		_targetObstacle = _gridView.GetObstacle(bubbleTargetChain[0].obstacle);
		_bubbleElems = new List<Element>(bubbleTargetChain.Count - 1);
		_bubbleObstacles = new List<Obstacle>(bubbleTargetChain.Count - 1);
		for (int i = 1; i < bubbleTargetChain.Count; i++) {
			_bubbleElems.Add(_gridView.GetElement(bubbleTargetChain[i].element));
			_bubbleObstacles.Add(_gridView.GetObstacle(bubbleTargetChain[i].obstacle));
		}
	}

	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}

	public override int GetElimCount() {
		return 0;
	}

	public override void Start() {
		base.Start();

		// Prepare to show move.
		int lastIndex = _bubbleElems.Count - 1;
		Vector2 direction = Vector2.zero;
		Vector2 crossDirection = Vector2.zero;
		// Calculate target direction.
		GridPosition targetPos = new GridPosition(_targetElem.row, _targetElem.col);
		// With more than one bubble, the target's view is first put on the second-to-last bubble,
		// so it moves one step into the last bubble. For example, bubbles at (0,1), (0,2) and
		// (0,3) place it at (0,2) and give a direction of x 1, y 0.
		if (_bubbleElems.Count > 1) {
			targetPos.row = _bubbleElems[lastIndex - 1].row;
			targetPos.col = _bubbleElems[lastIndex - 1].col;
			_targetElem.transform.SetPositionXY(targetPos.col, targetPos.row, true);
			if (_targetObstacle) {
				_targetObstacle.transform.SetPositionXY(targetPos.col, targetPos.row, true);
			}

			direction.x = _bubbleElems[lastIndex].col - targetPos.col;
			direction.y = _bubbleElems[lastIndex].row - targetPos.row;
		} else {
			direction.x = _bubbleElems[0].col - _targetElem.col;
			direction.y = _bubbleElems[0].row - _targetElem.row;
		}
		// A crossing at the target's start replaces the direction with that cell's flow direction,
		// and CheckTargetCross stores cell.next for Update.
		crossDirection = CheckTargetCross(targetPos.row, targetPos.col);
		if (crossDirection != Vector2.zero) {
			direction = crossDirection;
		}

		_targetElem.ShowMoveAnim(false, direction, 0f);
		if (_targetObstacle != null) {
			_targetObstacle.ShowMoveAnim(false, direction, 0f);
		}
		// Bubbles
		for (; lastIndex >= 0; lastIndex--) {
			// Calculate bubble direction.
			
			var bubbleElem = _bubbleElems[lastIndex];
			// Bubbles are handled from last to first. Each moves toward the previous bubble, and
			// the first moves toward the target. The exception is a bubble whose cell leads out of
			// a crossing, which uses the reversed flow direction.
			crossDirection = CheckBubbleCross(bubbleElem, _bubbleObstacles[lastIndex]);
			if (crossDirection != Vector2.zero) {
				direction = crossDirection;
			} else if (lastIndex > 0) {
				direction.x = _bubbleElems[lastIndex - 1].col - bubbleElem.col;
				direction.y = _bubbleElems[lastIndex - 1].row - bubbleElem.row;
			} else {
				direction.x = _targetElem.col - bubbleElem.col;
				direction.y = _targetElem.row - bubbleElem.row;
			}

			// First element show move out.
			bubbleElem.isGridMasked = true;
			bubbleElem.ShowBubbleMove(direction);
			LevelController.Current.UpView(bubbleElem.transform, 1);
			Obstacle obstacle = _bubbleObstacles[lastIndex];
			if (obstacle != null) {
				obstacle.isGridMasked = true;
				obstacle.ShowBubbleMove(direction);
				LevelController.Current.UpView(obstacle.transform, 1);
			}
		}

		_animTime = 0;
		// The target is marked as moving for the whole animation, and Done clears the flag.
		_targetElem.element.isMoving = true;
	}

	public override void Update(float deltaTime) {
		base.Update(deltaTime);

		_animTime += deltaTime;
		// The command ends at 0.467 s whatever the chain length.
		if (_animTime >= 0.467f) {
			Done();
		} else if (_targetCrossCell != null || _bubbleCrossCells != null) {
			// Have bubble or target will cross.
			if (_animTime >= _moveHalfTime) {
				// Half animation time, show the new direction.
				CellModel cell;
				Vector2 direction = Vector2.zero;
				int directionY = 0, directionX = 0;

				if (_targetCrossCell != null) {
					// Crossing views are placed one step back from the recorded cell along its
					// direction. The animation is restarted with the elapsed time, so it carries
					// them into that cell.
					cell = _targetCrossCell;
					direction = cell.direction;
					directionY = (int)direction.y;
					directionX = (int)direction.x;
					// Restore new position and direction.
					_targetElem.transform.SetPositionXY(cell.col - directionX, cell.row - directionY, true);
					_targetElem.ShowMoveAnim(false, direction, _animTime);
					if (_targetObstacle != null) {
						_targetObstacle.transform.SetPositionXY(cell.col - directionX, cell.row - directionY, true);
						_targetObstacle.ShowMoveAnim(false, direction, _animTime);
					}
					_targetCrossCell = null;
				}
				if (_bubbleCrossCells != null) {
					foreach (var keyVal in _bubbleCrossCells) {
						var bubbleElem = keyVal.Key;
						cell = _bubbleCrossCells[bubbleElem];
						// Bubbles move against the flow, so their direction is the negated cell
						// direction.
						direction = - cell.direction;
						directionY = (int)direction.y;
						directionX = (int)direction.x;
						bubbleElem.transform.SetPositionXY(cell.col - directionX, cell.row - directionY, true);
						bubbleElem.ShowBubbleMove(direction, _animTime);
						Obstacle obstacle = _bubbleCrossObstacles[bubbleElem];
						if (obstacle != null) {
							obstacle.transform.SetPositionXY(cell.col - directionX, cell.row - directionY, true);
							obstacle.ShowBubbleMove(direction, _animTime);
						}
					}
					// Setting both maps to null makes the jump happen only once per command.
					_bubbleCrossCells = null;
					_bubbleCrossObstacles = null;
				}
			}
		}
	}

	protected override void Done() {
		var grid = LevelController.Current.level.currentGrid;
		int lastIndex = _bubbleElems.Count - 1;
		// Saved before the loop because the last bubble's model position is overwritten on the
		// loop's first pass.
		GridPosition lastBubblePos = new GridPosition(_bubbleElems[lastIndex].row, _bubbleElems[lastIndex].col);
		for (; lastIndex >= 0; lastIndex--) {
			var bubbleElem = _bubbleElems[lastIndex];
			var bubbleObstacle = _bubbleObstacles[lastIndex];
			if (lastIndex > 0) {
				bubbleElem.model.SetPosition(_bubbleElems[lastIndex - 1].row, _bubbleElems[lastIndex - 1].col);
				// A view stays masked only when the element is not flagged as unmasked and the
				// camera is either moving or not showing the new cell.
				bool isGridMasked = (!((ElementModel)bubbleElem.model).IsGridUnMasked && (GridCamera.current.isMoving || !GridCamera.current.viewport.IsIn(bubbleElem.model.row, bubbleElem.model.col)));
				bubbleElem.isGridMasked = isGridMasked;
				if (bubbleObstacle != null) {
					bubbleObstacle.model.SetPosition(_bubbleElems[lastIndex - 1].row, _bubbleElems[lastIndex - 1].col);
					bubbleObstacle.isGridMasked = isGridMasked;
				}
				// Swap Bubble's MinPosWeights with next one,  just copy 
				bubbleElem.element.SwapMinPosWeights(_bubbleElems[lastIndex - 1].element);
			} else {
				bubbleElem.model.SetPosition(_targetElem.row, _targetElem.col);;
				bool isGridMasked = (!((ElementModel)bubbleElem.model).IsGridUnMasked && (GridCamera.current.isMoving || !GridCamera.current.viewport.IsIn(bubbleElem.model.row, bubbleElem.model.col)));
				bubbleElem.isGridMasked = isGridMasked;
				if (bubbleObstacle != null) {
					bubbleObstacle.model.SetPosition(_targetElem.row, _targetElem.col);
					bubbleObstacle.isGridMasked = isGridMasked;
				}
				// Swap Bubble's MinPosWeights with target, just copy 
				bubbleElem.element.SwapMinPosWeights(_targetElem.element);
			}
			bubbleElem.transform.SetPositionXY(bubbleElem.col, bubbleElem.row, true);
			CellModel cell = grid.GetCellAt(bubbleElem.row, bubbleElem.col);
			// The cell takes the moved element and its obstacle together, so an obstacle travels
			// with its bubble. A null obstacle view clears the cell's obstacle.
			cell.ReplaceElement(bubbleElem.element);
			cell.obstacle = bubbleObstacle != null ? bubbleObstacle.obstacle : null;
			LevelController.Current.currGridView.ResetItemZOrder(bubbleElem);
			bubbleElem.ShowStillAnim(false);
			if (bubbleObstacle != null) {
				bubbleObstacle.transform.SetPositionXY(bubbleElem.col, bubbleElem.row, true);
				bubbleObstacle.ShowStillAnim();
			}
		}


		// The target lands on the last bubble's original cell, saved before the bubbles moved.
		_targetElem.model.SetPosition(lastBubblePos.row, lastBubblePos.col);
		_targetElem.transform.SetPositionXY(_targetElem.col, _targetElem.row, true);
		CellModel cellTarget = grid.GetCellAt(_targetElem.row, _targetElem.col);
		cellTarget.ReplaceElement(_targetElem.element);
		_targetElem.element.isMoving = false;
		cellTarget.obstacle = _targetObstacle != null ? _targetObstacle.obstacle : null;
		_targetElem.ShowStillAnim(false);
		if (_targetObstacle != null) {
			_targetObstacle.model.SetPosition(lastBubblePos.row, lastBubblePos.col);
			_targetObstacle.transform.SetPositionXY(_targetElem.col, _targetElem.row, true);
			_targetObstacle.ShowStillAnim();
		}

		base.Done();
	}

	public override string ToString()
	{
		return "MoveBubbleCmd";
	}

	/// <summary>
	/// Looks one step ahead along the cell's flow. An in-teleporter here, or a shaft or crossable
	/// cell ahead, counts as a crossing and returns the flow direction; otherwise it returns zero.
	/// It resets _targetCrossCell first, so a call that finds no crossing clears an earlier one.
	/// </summary>
	private Vector2 CheckTargetCross(int row, int col)
	{
		Vector2 crossDirection = Vector2.zero;
		_targetCrossCell = null;
		// Check cross.
		CellModel cell = _gridModel.GetCellAt(row, col);
		Vector2 direction = cell.direction;
		int directionY = (int)direction.y;
		int directionX = (int)direction.x;
		CellModel nextCell = _gridModel.GetCellAt(row + directionY, col + directionX);
		if (cell.isInTeleporter || nextCell != null && (nextCell.isShaft || nextCell.couldBeCross)) {
			crossDirection = cell.direction;
			_targetCrossCell = cell.next;
		}
		return crossDirection;
	}

	/// <summary>
	/// The bubble counterpart of CheckTargetCross. It looks one step against the flow and tests for
	/// an out-teleporter. A hit returns the reversed direction and records cell.prev.
	/// Dictionary.Add throws on a duplicate key, so each bubble view may be checked only once per
	/// command.
	/// </summary>
	private Vector2 CheckBubbleCross(Element bubbleElem, Obstacle obstale)
	{
		Vector2 crossDirection = Vector2.zero;
		// Check cross.
		CellModel cell = _gridModel.GetCellAt(bubbleElem.row, bubbleElem.col);
		Vector2 direction = cell.direction;
		int directionY = (int)direction.y;
		int directionX = (int)direction.x;
		CellModel nextCell = _gridModel.GetCellAt(bubbleElem.row - directionY, bubbleElem.col - directionX);
		if (cell.isOutTeleporter || nextCell != null && (nextCell.isShaft || nextCell.couldBeCross)) {
			crossDirection = -cell.direction;
			if (_bubbleCrossCells == null) {
				_bubbleCrossCells = new Dictionary<Element, CellModel>();
				_bubbleCrossObstacles = new Dictionary<Element, Obstacle>();
			}
			_bubbleCrossCells.Add(bubbleElem, cell.prev);
			_bubbleCrossObstacles.Add(bubbleElem, obstale);
		}
		return crossDirection;
	}
}
