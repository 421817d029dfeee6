/*
 * Spreads honey from a jar cell outward along its row (Horizontal) or its column (Vertical), one
 * ring of cells per 0.125 s. Start marks the unused axis as finished and plays the effect. Update
 * works out how many steps are due from the elapsed time and runs them through ElimCurrStep. Each
 * step calls SplashHoneyAtCell on the cell on each side. Done fires once both directions have left
 * the active range and at least 0.4 s have passed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SplashHoneyCmd : BaseCommand
{
	protected LevelModel _level;
	protected GridModel _gridModel;
	protected int _row;
	protected int _col;
	protected float _timeCount;
	
	private int _elimStep;
	private bool _elimDone;
	private bool _minusColDone;
	private bool _plusColDone;
	private bool _minusRowDone;
	private bool _plusRowDone;
	
	/// <summary>
	/// Cells already splashed, so a cell reached twice gets honey only once.
	/// </summary>
	private HashSet<CellModel> targets = new HashSet<CellModel>();

	protected HoneyJarType _type;
	
	public SplashHoneyCmd(int row, int col, HoneyJarType type)
	{
		_level = LevelController.Current.level;
		_gridModel = _level.currentGrid;
		
		_row = row;
		_col = col;
		_type = type;
	}
	public SplashHoneyCmd(ElementModel elementModel) : this(elementModel.row, elementModel.col,(HoneyJarType)elementModel.subType){
		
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

		_timeCount = 0;
		_elimStep = 0;
		_elimDone = false;
	
		// The axis the jar does not spread along starts as finished, so only two of the four flags
		// can hold the command open.
		_minusColDone = _plusColDone  = _type == HoneyJarType.Vertical;
		_minusRowDone = _plusRowDone = _type == HoneyJarType.Horizontal;

		PlayEffect();
	}
	
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);

		_timeCount += deltaTime;

		if(!_elimDone)
		{
			// Step n becomes due once _timeCount × 8 ≥ n. The first Update therefore always runs
			// step 0, the jar's own cell.
			int count = (int)(_timeCount * 8) + 1;
			
			while (_elimStep < count)
			{
				ElimCurrStep();
				
				if(_elimDone)
				{
					break;
				}
			}			
		}
		
		if(!_elimDone)
		{
			return;
		}
		if(_timeCount >= 0.4f)
		{
			Done();
		}
	}

	protected virtual void PlayEffect()
	{
		if(_type == HoneyJarType.Horizontal)
		{
			EffectController.Current.ShowSplashHoneyEffect(_row, _col, 0);			
		}
		else
		{
			EffectController.Current.ShowSplashHoneyEffect(_row, _col, 90);
		}
		SoundManager.Instance.SplashHoney();
	}
	
	private void ElimCurrStep()
	{
		if(_type == HoneyJarType.Horizontal)
		{
			// With the jar at col 3 and an active range of 0 to 6, step 0 hits col 3, step 1 hits
			// cols 2 and 4, and step 4 goes out of range on both sides at _timeCount 0.5.
			int col = _col - _elimStep;
			_minusColDone = _minusColDone || col < _gridModel.activeRange.minCol;
			
			if(!_minusColDone)
			{
				_minusColDone = !SplashHoneyAtCell(_row, col, 0, 1);				
			}
			
			// At step 0 both sides share the jar cell, so the plus side is skipped.
			if(_elimStep > 0)
			{
				col = _col + _elimStep;
				_plusColDone = _plusColDone || col > _gridModel.activeRange.maxCol;
				
				if(!_plusColDone)
				{
					_plusColDone = !SplashHoneyAtCell(_row, col, 0, -1);
				}
			}			
		}
		
		if(_type == HoneyJarType.Vertical)
		{
			int row = _row - _elimStep;
			_minusRowDone = _minusRowDone || row < _gridModel.activeRange.minRow;
			
			if(!_minusRowDone)
			{
				_minusRowDone = !SplashHoneyAtCell(row, _col, 1, 0);
			}
			
			if(_elimStep > 0)
			{
				row = _row + _elimStep;
				_plusRowDone = _plusRowDone || row > _gridModel.activeRange.maxRow;
				
				if(!_plusRowDone)
				{
					_plusRowDone = !SplashHoneyAtCell(row, _col, -1, 0);
				}
			}			
		}
		
		Engine.Instance.StartSideEliminate();
		Engine.Instance.StartSideShake();
		
		if(_minusRowDone && _plusRowDone && _minusColDone && _plusColDone)
		{
			_elimDone = true;
		}
		else
		{
			// The step count advances only while some direction is still open.
			_elimStep ++;
		}
		
	}
	
	private bool SplashHoneyAtCell(int row, int col, int rowDir, int colDir)
	{
		CellModel cell = _gridModel.GetCellAt(row, col);
		
		if(cell != null && !targets.Contains(cell))
		{
			targets.Add(cell);
			Engine.Instance.SplashHoney(cell);			
		}

		// Always returns true, so a direction stops only when it passes the active range.
		return true;
	}
}
