/*
 * Sends a shake outward from a grid position as square rings, one ring every 0.06 s. Each step
 * widens the ring by one. The four sides are handled by separate flags, and a side stops for good
 * once its fixed row or column leaves the active range. A static flag reports whether any instance
 * is running, from Start until every side has stopped. At that point Done is called.
 */
using UnityEngine;

public class SquareElementShakeCmd : BaseCommand
{

	private static readonly float shake_stepInterval = 0.06f;
	private static readonly float shake_basicMagnitude = 0.06f;
	
	static private bool _isCommandActive = false;

	static public bool isCommandActive { get { return _isCommandActive; } }
	
	private GridModel _grid;
	private GridPosition _startPos;
	private int _step;

	/// <summary>
	/// One flag per ring side: left column, right column, max row and min row. True means the side
	/// is still spreading.
	/// </summary>
	private bool[] finishedFlags;

	private float _timeCount;
	
	public SquareElementShakeCmd(GridPosition pos)
	{
		_startPos = pos;
		_grid = LevelController.Current.level.currentGrid;
		
		finishedFlags = new bool[] {true, true, true, true};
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
		
		_step = 0;
		// Starting at the interval makes the first Update run ring 1 at once.
		_timeCount = shake_stepInterval;

		_isCommandActive = true;
	}
	
	private void ShakeByNextStep()
	{
		++_step;
		
		int minRow = _startPos.row - _step;
		int minCol = _startPos.col - _step;
		int maxRow = _startPos.row + _step;
		int maxCol = _startPos.col + _step;
		
		if(finishedFlags[0])
		{
			// The four segments cover the ring with no corner visited twice. From (5,5) at step 1,
			// that gives rows 4–5 at col 4, rows 5–6 at col 6, cols 4–5 at row 6 and cols 5–6 at
			// row 4: 8 cells.
			finishedFlags[0] = AddTargetCellsOnRow(minRow, maxRow - 1, minCol);
		}
		
		if(finishedFlags[1])
		{
			finishedFlags[1] = AddTargetCellsOnRow(minRow + 1, maxRow, maxCol);
		}
		
		if(finishedFlags[2])
		{
			finishedFlags[2] = AddTargetCellsOnCol(minCol, maxCol - 1, maxRow);
		}
		  
		if(finishedFlags[3])
		{
			finishedFlags[3] = AddTargetCellsOnCol(minCol + 1, maxCol, minRow);
		}
		
		bool shouldContinue = finishedFlags[0] || finishedFlags[1] || finishedFlags[2] || finishedFlags[3];

		if(shouldContinue)
		{
			Engine.Instance.StartSideShake();
		}
		else
		{
			_isCommandActive = false;
			Done();
		}
	}
	
	private bool AddTargetCellsOnRow(int startRow, int endRow, int col)
	{
		// Only the fixed column is checked against the active range.
		if(col < _grid.activeRange.minCol || col > _grid.activeRange.maxCol)
		{
			return false;
		}
		
		for(int row = startRow; row <= endRow; ++row)
		{
			DoShake(row, col);
		}
		
		return true;
	}
	
	private bool AddTargetCellsOnCol(int startCol, int endCol, int row)
	{
		if(row < _grid.activeRange.minRow || row > _grid.activeRange.maxRow)
		{
			return false;
		}
		
		for(int col = startCol; col <= endCol; ++col)
		{
			DoShake(row, col);
		}
		
		return true;
	}

	private void DoShake(int row, int col)
	{
		Vector2 direction = new Vector2(col - _startPos.col, row - _startPos.row).normalized;
		// Strength falls by 0.06 per ring: 0.48 at step 1 and 0 at step 9.
		float norMagnitude = (9 - _step) * shake_basicMagnitude;

		// Four phases: push away from the origin, swing back at 1.8×, forward at 1.3×, then settle
		// with no strength.
		ElementShakeInfo firstInfo = new ElementShakeInfo(direction, 0.2f, norMagnitude);
		ElementShakeInfo secondInfo = new ElementShakeInfo(-direction, 0.2f, norMagnitude * 1.8f);
		ElementShakeInfo thirdInfo = new ElementShakeInfo(direction, 0.2f, norMagnitude * 1.3f);
		ElementShakeInfo fourthInfo = new ElementShakeInfo(-direction, 0.3f, 0);

		Engine.Instance.TryShakeElementOnCell(_grid.GetActiveCellAt(row, col), firstInfo, secondInfo, thirdInfo, fourthInfo);
	}
	
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		_timeCount += deltaTime;
		
		if(_timeCount >= shake_stepInterval)
		{
			ShakeByNextStep();
			_timeCount = 0;
		}
	}
}
