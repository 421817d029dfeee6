/*
 * Clears the board in expanding square rings around a color bomb, either after two color bombs are
 * swapped together or from a match that includes one. In the MatchInfo case, both element fields
 * hold the same element. Start plays the combine or match effect, and Update waits 1.1 s or 0.3 s
 * before StartEliminate measures how many rings reach the active range's far edge. Rings are then
 * eliminated at 12 per second until all are done and 1.2 s have passed, and Done removes the
 * views.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;

public class ElimColorColorCmd : BaseCommand
{
	private GridModel _gridModel;
	private Grid _gridView;
	private ElementModel _colorElem1;
	private ElementModel _colorElem2;
	private Element _colorView1;
	private Element _colorView2;
	private float _timeCount;
	private bool _isElimStart;
	private int _maxRange;
	/// <summary>
	/// Next ring to eliminate, where ring 0 is the center cell.
	/// </summary>
	private int _elimRange;
	private MatchInfo _info;
	// whether has jam in sweep range
	private CellModel _jamSourceCell;
	
	public ElimColorColorCmd(ElementModel colorElem1, ElementModel colorElem2)
	{
		_gridModel = LevelController.Current.level.currentGrid;
		_gridView = LevelController.Current.currGridView;
		_colorElem1 = colorElem1;
		_colorElem2 = colorElem2;
		_colorView1 = _gridView.GetElement(_colorElem1);
		_colorView2 = _gridView.GetElement(_colorElem2);
		
		_jamSourceCell = _gridModel.GetCellAt(
			    _colorElem1.row,
			    _colorElem1.col
			    );
	}
	
	public ElimColorColorCmd(MatchInfo info)
	{
		_gridModel = LevelController.Current.level.currentGrid;
		_gridView = LevelController.Current.currGridView;
		_colorElem1 = info.complexFixedCell.element;
		_colorElem2 = _colorElem1;
		_colorView1 = _gridView.GetElement(_colorElem1);
		_colorView2 = _gridView.GetElement(_colorElem2);
		_info = info;
		
		// The jam source comes from the matched cells rather than from the bomb's cell.
		var jamCell = Engine.Instance.hasJamInCellArrays(info.matchCells);
		_jamSourceCell = jamCell;
	}
	
	public override ElementColor GetColor(int idx)
	{
		return ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		return 1;
	}
	
	public override void Start()
	{
		base.Start();
		
		_timeCount = 0f;
		_isElimStart = false;
		PlayEffect();
	}
	
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		
		_timeCount += deltaTime;
		
		if (!_isElimStart)
		{
			if (_timeCount >= (_info != null ? 0.3f : 1.1f))
			{
				StartEliminate();
			} else
			{
				// combining wait time
				return;
			}
		}
		
		// Rings due by now, e.g. at 0.25 s the wanted range is 4, so rings 0 to 3 are eliminated,
		// several in one frame if needed.
		int wantedRange = (int)(_timeCount * 12f) + 1;
		while (_elimRange < wantedRange)
		{
			ElimCurrRange();
			if (_elimRange > _maxRange)
			{
				// elim done
				break;
			}
		}
		if (_elimRange <= _maxRange)
		{
			// not elim done
			return;
		}
		
		if (_timeCount >= 1.2f)
		{
			Done();
		}
	}
	
	protected override void Done()
	{
		_gridView.DestroyItem(_colorView1);
		_gridView.DestroyItem(_colorView2);
		base.Done();
	}
	
	private void PlayEffect()
	{
		// colorbomb magicmirror with another point to eliminate the magic mirror
		if(_info != null)
		{
			Vector3 pos = new Vector3(0, 0, 0);
			pos.x = _colorElem1.col;
			pos.y = _colorElem1.row;
			EffectController.Current.ShowColorWithColorExplosionMagicMirror(pos);
			SoundManager.Instance.ColorColorBombExplode();
		} else {
			const float duration = 0.5f;
			
			// combine effect
			Vector3 pos = new Vector3(0f, 0f, 0f);
			pos.x = (_colorElem1.col + _colorElem2.col) / 2f;
			pos.y = (_colorElem1.row + _colorElem2.row) / 2f;
			EffectController.Current.ShowColorWithColorCombination(pos);
			
			// explosion
			EffectController.Current.ShowColorWithColorExplosion(pos);
			pos.z = -0.9f;
			// The first view moves to the midpoint at z -0.9 and grows, while the second keeps its
			// own z and shrinks. Each fades out once its move ends.
			_colorView1.RunActions(
				new MTSpawn(
					new MTMoveTo(duration, pos, false),
					new MTScaleTo(duration, 1.1f)
				),
				new MTSpineFadeOut(duration * 0.5f)
			);
			
			//fixed colorbomb+colorbomb effect offset
			pos.z = _colorView2.transform.localPosition.z;
			
			_colorView2.RunActions(
				new MTSpawn(
					new MTMoveTo(duration, pos, false),
					new MTScaleTo(duration, 0.9f)
				),
				new MTSpineFadeOut(duration * 0.5f)
			);
			
			SoundManager.Instance.ColorColorBombExplode();
		}
	}
	
	private void StartEliminate()
	{
		int row1 = _colorElem1.row;
		int col1 = _colorElem1.col;
		GridRange range = _gridModel.activeRange;
		// Rings needed to reach the farthest edge, e.g. row 2 in active rows 0 to 8 gives max(2,
		// 6) = 6, and the larger of the row and column reach wins.
		int dlow = Mathf.Max(row1 - range.minRow, range.maxRow - row1);
		int dhigh = Mathf.Max(col1 - range.minCol, range.maxCol - col1);
		_maxRange = Mathf.Max(dlow, dhigh);
		
		_timeCount = 0f;
		_isElimStart = true;
		_elimRange = 0;
	}
	
	private void ElimCurrRange()
	{
		int row = _colorElem1.row;
		int col = _colorElem1.col;
		if (_elimRange == 0)
		{
			ElimCellAt(row, col);
		} else
		{
			int minRow = row - _elimRange;
			int maxRow = row + _elimRange;
			int minCol = col - _elimRange;
			int maxCol = col + _elimRange;
			for (int r = minRow; r <= maxRow; ++r)
			{
				for (int c = minCol; c <= maxCol; ++c)
				{
					// Only cells on the border of the (2r+1)-wide square are eliminated, since the
					// inner cells fell in earlier rings.
					if (r == minRow || r == maxRow || c == minCol || c == maxCol)
					{
						ElimCellAt(r, c);
					}
				}
			}
		}
		
		Engine.Instance.StartSideEliminate();
		_elimRange++;
	}
	
	private void ElimCellAt(int row, int col)
	{
		CellModel cell = _gridModel.GetActiveCellAt(row, col);
		if (cell == null)
		{
			// outside of active area
			return;
		}
		
		ElementColor elemColor = cell.showedColor;
		int score = 0;
		// Cells that belong to the match get a different set of EliminateCell flags from the rest
		// of the sweep.
		if(_info != null && _info.matchCells.Contains(cell))
		{	// one colorbomb magicmirror with another point
			score = Engine.Instance.EliminateCell(
				this,
				cell,
				_jamSourceCell,
				false,
				true,
				false,
				false,
				false,
				1,
				true
			);
		} else {
			// double colorbomb
			score = Engine.Instance.EliminateCell(
				this,
				cell,
				_jamSourceCell,
				false,
				false,
				true,
				false,
				false,
				1,
				true
			);
		}
		
		// The delay counts down to the 1.2 s finish, e.g. a cell hit at 0.5 s waits 0.7 s, so
		// refills start together.
		Engine.Instance.SetCellRecvDelayTime(cell, 1.2f - _timeCount);
		EffectController.Current.ShowElimScore(cell.row, cell.col, score, elemColor, 1);
	}
}
