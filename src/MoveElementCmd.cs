/*
 * Moves one element from cell to cell along the grid's flow until it reaches its target cell,
 * updating the model's cell and the view's position each frame. Update integrates velocity, capped
 * at 12, and walks the frame's distance through as many waypoints as it covers. UpdateNextPos
 * picks each next waypoint; it takes half steps into teleporters, shafts and crossable cells and
 * then jumps to the cell after them. With a generator cell, the view stays hidden and cell
 * occupancy is not changed until the path reaches that cell. Done puts the element into the target
 * cell, or, if the element died, closes the target to receiving.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class MoveElementCmd : BaseCommand
{
	// Model
	private GridModel _gridModel;
	private ElementModel _elemModel;

	// View
	private Element _elemView;

	private Vector2 _direction;
	/// <summary>
	/// Integer copies of _direction, kept in step by ChangeDirection.
	/// </summary>
	private int _dirRow, _dirCol;
	private CellModel _targetCell;
	// The element will born when run out of this cell
	// used when haven't space to born an element
	private CellModel _genCell;

	/// <summary>
	/// The next waypoint in view coordinates, where x is the column and y is the row. Update moves
	/// the view toward it.
	/// </summary>
	private Vector2 _nextPos;
	/// <summary>
	/// True while the element heads to the half-cell point before a crossing. UpdateNextPos clears
	/// it after the jump.
	/// </summary>
	private bool _isCrossing;

	private bool _isGenCellArrived;

	/// <summary>
	/// Set by Init. Start skips Init while a generator cell is pending, so Init must then be called
	/// from outside.
	/// </summary>
	public bool inited;

	/// <summary>
	/// 20 normally and 8 while the element is hidden behind a generator cell. It goes back to 20
	/// once that cell is reached.
	/// </summary>
	private float _acceleration;

	public MoveElementCmd(ElementModel elem, Vector2 direction, CellModel targetCell, CellModel generatorCell = null)
	{
		this._gridModel = LevelController.Current.level.currentGrid;
		this._elemModel = elem;
		this._elemView = LevelController.Current.currGridView.GetElement(_elemModel);
		this._elemView.isGridMasked = true;
		this._direction = direction;
		this._dirRow = (int)_direction.y;
		this._dirCol = (int)_direction.x;
		this._targetCell = targetCell;
		this._genCell = generatorCell;

		this._acceleration = 20f;

		if (this._genCell != null) {
			this._isGenCellArrived = false;
			_elemView.gameObject.SetActive(false);
			this._acceleration = 8f;
		} else {
			this._isGenCellArrived = true;
		}
	}

	public bool isGenCellArrived
	{
		get { return _isGenCellArrived; }
	}

	public int currRow
	{
		get { return _elemModel.row; }
	}

	public int currCol
	{
		get { return _elemModel.col; }
	}

	public Vector3 currViewPos
	{
		get { return _elemView.transform.localPosition; }
	}

	public ElementModel elementModel
	{
		get { return _elemModel; }
	}

	public CellModel genCell
	{
		get { return _genCell; }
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
		if (_genCell != null) {
			// Don't start this command when it's generating.
		} else {
			Init();
		}
	}

	public void Init() {
		inited = true;
		_elemModel.isMoving = true;
		_elemModel.moveInfo.destCell = _targetCell;

		MoveInfo moveInfo = _elemModel.moveInfo;
		// The falling animation restarts when the element still has initial velocity or its last
		// move ended facing a different way.
		if (moveInfo.HasInitialVelocity() || _elemView.GetDirectionalName(moveInfo.moveEndDirection) != _elemView.GetDirectionalName(_direction)) {
			// Set to Falling Anim.
			if (_elemView.CanShowFallingOrDroppedAnim()) {
				_elemView.ShowFallingAnim(_direction);
			}
		}

		// Distance that the previous move covered past its end is applied to the view at once.
		// Update stores it when the command finished mid-frame.
		if (moveInfo.lengthLeft > 0) {
			OffsetLastMove(_elemModel.moveInfo.lengthLeft);
		}

		_isCrossing = false;
		bool result = UpdateNextPos();
		if (!result) {
			Debug.LogError(Time.frameCount + "thishapeeend!:" + _elemModel + " target:" + _targetCell.pos);
		}
	}

	private void OffsetLastMove(float moveLen) {
		Vector2 pos = _elemView.transform.localPosition;
		pos += new Vector2(_dirCol * moveLen, _dirRow * moveLen);
		_elemView.transform.SetPositionXY(pos.x, pos.y, true);
	}

	public void ResetMovingElement(ElementModel newElement) {
		_elemModel = newElement;
		_elemView = LevelController.Current.currGridView.GetElement(_elemModel);
	}

	public override void Update(float deltaTime) {
		base.Update(deltaTime);

		// Check if the element is born waiting gen cell
		if (_elemModel.alternateElement != null) {
			this.ResetMovingElement(_elemModel.alternateElement);
		}

		if (_elemModel.isDead) {
			Done();
			return;
		}

		// Speed rises by acceleration times deltaTime, up to 12, and the distance uses the mean of
		// old and new speed. For example, starting from 0 with acceleration 20 over 0.05 s, the
		// speed becomes 1 and the move is 0.025.
		float newV = Mathf.Min(12f, _elemModel.moveInfo.velocity + _acceleration * deltaTime);
		float moveLen = ((newV + _elemModel.moveInfo.velocity) * 0.5f) * deltaTime;
		_elemModel.moveInfo.velocity = newV;

		Vector2 currPos = _elemView.transform.localPosition;
		
		float delta;
		// Each pass advances by the remaining length. On reaching a waypoint, delta is the
		// overshoot and carries on toward the next waypoint. Short of the waypoint, delta is
		// negative and the loop ends.
		while (moveLen > 0) {

			if (_isDone) {
				// When UpdateNextPos has ended the command mid-frame, the unused length is kept
				// for the next move's OffsetLastMove.
				_elemModel.moveInfo.lengthLeft = moveLen;
				break;
			}

			// Calculate distance.
			delta = -1;
			// When both axes are nonzero, delta is taken from the row axis.
			if (_dirCol != 0) {
				currPos.x += _dirCol * moveLen;
				delta = (currPos.x - _nextPos.x) * _dirCol;
			}
			if (_dirRow != 0) {
				currPos.y += _dirRow * moveLen;
				delta = (currPos.y - _nextPos.y) * _dirRow;
			}

			// Walked across the next pos.
			if (delta >= 0) {
				if (_isCrossing) {
					// Handle cross
					var crossCell = _gridModel.GetCellAt(_elemModel.row, _elemModel.col).next;
					// The jump lands 0.499 back from the cell after the crossing, along its
					// in-direction or else its direction, so rounding in ChangePosition places the
					// element in that cell. For example, column 5 with direction x 1 gives 4.501,
					// which rounds to 5.
					int crossDirY = (int)crossCell.direction.y;
					int crossDirX = (int)crossCell.direction.x;
					if (crossCell.inDirection != Vector2.zero) {
						crossDirY = (int)crossCell.inDirection.y;
						crossDirX = (int)crossCell.inDirection.x;
					}
					currPos.x = crossCell.col - crossDirX * 0.499f;
					currPos.y = crossCell.row - crossDirY * 0.499f;
					
				} else {
					currPos = _nextPos;
				}

				// Change position.
				if (!ChangePosition(currPos)) {
					// Last check.
					break;
				}
				UpdateNextPos();
			} else {
				// Update position though didn't arrived.
				if (!ChangePosition(currPos)) {
					// Last check.
					break;
				}
			}

			moveLen = delta;
		}
	}

	protected override void Done() {
		if (!_isGenCellArrived) {
			_isGenCellArrived = true;
		}

		// A dead element leaves the target closed to receiving, with its receive delay reset to 0.
		if (_elemModel.isDead) {
			_targetCell.ForbidToReceive();
			Engine.Instance.SetCellRecvDelayTime(_targetCell, 0f);
		} else {
			_elemModel.isMoving = false;
			_targetCell.AddElement(_elemModel);
			_elemModel.UpdateMinPosWeight(_targetCell);
			// A gift marked for elimination is replaced by a candy of its subtype, and the candy's
			// view plays the bomb animation. _elemModel then points to the candy, so the steps
			// below apply to it.
			if (_elemModel.isGift && _elemModel.willElimGift) {
				//Add code to handle that when pass through gift
				Engine.Instance.ReplaceElement (_elemModel, LevelController.Current.level.GenerateCandyElement (_elemModel.subType), true);

				// Originally triggered.
				CellModel giftCell = LevelController.Current.level.currentGrid.GetCellAt (_elemModel.row, _elemModel.col);
				Element tempElem = LevelController.Current.currGridView.GetElement (giftCell.element);
				tempElem.ShowBombAnim ();

				_elemModel = giftCell.element;
			}
			// Save motion, after move done set to source.
			_elemModel.moveInfo.moveEndDirection = _direction;
			_elemView.isGridMasked = !_elemModel.IsGridUnMasked && (GridCamera.current.isMoving || !GridCamera.current.viewport.IsIn(_elemModel.row, _elemModel.col));
			Engine.Instance.MoveDoneElements.Add(_elemModel, _direction);
		}

		base.Done();
	}

	public override string ToString()
	{
		return "MoveElementCmd";
	}

	/// <summary>
	/// Update next position to move.
	/// </summary>
	private bool UpdateNextPos() {
		// After a crossing jump the element is already in the next cell. That cell's in-direction,
		// or else its direction, becomes the heading, and the waypoint is the cell's center.
		if (_isCrossing) {
			_isCrossing = false;
			CellModel crossCell = _gridModel.GetCellAt(_elemModel.row, _elemModel.col);
			Vector2 outDirection = crossCell.direction;
			if (crossCell.inDirection != Vector2.zero) {
				// Use in direction if exists, otherwise use direction,
				outDirection = crossCell.inDirection;
			}
			ChangeDirection(outDirection);
			_nextPos.x = _elemModel.col;
			_nextPos.y = _elemModel.row;
			if (crossCell.isOutTeleporter) {
				SoundManager.Instance.ThroughOutTeleporter();
			}
			return true;
		} else if (_elemModel.row == _targetCell.row && _elemModel.col == _targetCell.col && _genCell == null) {
			Done();
			return false;
		}

		// Diagonal moves skip the flow lookup and keep going one cell per step in the same
		// direction.
		if (_dirRow != 0 && _dirCol != 0) {
			_nextPos.x = _elemModel.col + _dirCol;
			_nextPos.y = _elemModel.row + _dirRow;
			return true;
		}

		// While a generator cell is pending, the element keeps its given direction and ignores
		// cell flow. Reaching that cell shows the view, clears _genCell and restores the normal
		// acceleration.
		if (_genCell != null) {

			// It's a element's path, not target cell.
			_nextPos.x = _elemModel.col + _dirCol;
			_nextPos.y = _elemModel.row + _dirRow;

			if ((int)_nextPos.y == _genCell.row && (int)_nextPos.x == _genCell.col) {
				// Arrived gen cell.
				if (Engine.Instance.TrySwitchBackMovingElement(this, _elemModel, _genCell)) {

				}
				
				_elemView.gameObject.SetActive(true);

				_genCell = null;
				_acceleration = 20f;
			}

			return true;
		}

		if (!_isGenCellArrived) {
			_isGenCellArrived = true;
		}

		// From here on, the element follows each cell's own direction.
		CellModel cell = _gridModel.GetCellAt(_elemModel.row, _elemModel.col);
		ChangeDirection(cell.direction);
		CellModel nextCell = _gridModel.GetCellAt(cell.row + _dirRow, cell.col + _dirCol);
		// A crossing ahead sets a waypoint on the shared edge, half a cell away, and Update then
		// jumps past the crossing.
		if (cell.isInTeleporter || nextCell != null && (nextCell.isShaft || nextCell.couldBeCross)) {
			_isCrossing = true;
			_nextPos.x = _elemModel.col + _dirCol * 0.5f;
			_nextPos.y = _elemModel.row + _dirRow * 0.5f;
		} else {
			_nextPos.x = _elemModel.col + _dirCol;
			_nextPos.y = _elemModel.row + _dirRow;
		}
		return true;
	}

	private void ChangeDirection(Vector2 newDirection) {
		if (_direction == newDirection) {
			return;
		}
		_direction = newDirection;
		_dirRow = (int)_direction.y;
		_dirCol = (int)_direction.x;
		if (_elemView.CanShowFallingOrDroppedAnim()) {
			_elemView.ShowFallingAnim(_direction);
		}
	}

	private bool ChangePosition(Vector2 newPos) {
		// Rounds half away from zero to find the cell, so 2.5 becomes cell 3 and -0.5 becomes cell
		// -1.
		int toRow = (int) (newPos.y + (newPos.y >= 0 ? 0.5f : -0.5f));
		int toCol = (int) (newPos.x + (newPos.x >= 0 ? 0.5f : -0.5f));

		if (toRow != _elemModel.row || toCol != _elemModel.col) {
			//check not generating flag
			if (_genCell == null) {
				CellModel toCell = _gridModel.GetCellAt(toRow, toCol);

				// A live, non-passable element ahead blocks the move. The model and view stay put
				// this frame, and Update's loop stops.
				if (toCell != null && toCell.HasElement() && !toCell.element.isDead && !toCell.element.isAllowElementPass) {
					// Copy motion from next to current elem.
					_elemModel.moveInfo.CheckThenSyncVelocity(toCell.element.moveInfo);
					return false;
				}
				// Remove from current cel,
				CellModel currCell = _gridModel.GetCellAt(_elemModel.row, _elemModel.col);
				// The old cell is cleared only if it still holds this element. The sound flag is
				// collected from each cell entered or left.
				if (currCell != null && currCell.element == _elemModel) {
					currCell.ReplaceElement(null);
					// Passing sound.
					_elemModel.soundFlag |= currCell.hasSoundFlag;
					currCell.hasSoundFlag = false;
				}
				// Add to not null cell.
				CellModel nextCell = _gridModel.GetCellAt(toRow, toCol);
				if (nextCell != null) {
					// A dead element in the next cell is overwritten. A passable one keeps the
					// cell, and the mover passes over it.
					if (!nextCell.HasElement() || !nextCell.element.isAllowElementPass)
					{
						nextCell.ReplaceElement(_elemModel);
						// Passing sound.
						_elemModel.soundFlag |= nextCell.hasSoundFlag;
						nextCell.hasSoundFlag = false;
					}
				}
			}

			_elemModel.SetPosition(toRow, toCol);
		}
		_elemView.transform.SetPositionXY(newPos.x, newPos.y, true);

		return true;
	}
}
