/*
 * Detonates a multi-cell bomb. Start clears every cell under the bomb and plays the explosion;
 * after 1.1 s, Update sends a square ring wave out from the bomb's center, one ring per 1/12 s,
 * until it passes the farthest edge of the active range. Done follows once the wave is complete
 * and 1.2 s have passed since it began.
 */
using UnityEngine;
using UnityEngine.UI;

using QuabeRex.Actions;

public class ElimMultiColorBombCmd:BaseCommand {
	GridModel _gridModel;
	Grid _gridView;
	MultiColorBombModel _model;
	MultiColorBombView _view;

	CellModel _jamSourceCell;

	float _timeCount;
	bool _isElimStart;
	int _maxRange;
	int _elimRange;

	public ElimMultiColorBombCmd(MultiColorBombModel model)
	{
		_gridModel = LevelController.Current.level.currentGrid;
		_gridView = LevelController.Current.currGridView;
		_model = model;
		_view = _gridView.GetElement(_model) as MultiColorBombView;
		_jamSourceCell = Engine.Instance.GetJamCellInRange(model.range);
	}

	#region implemented abstract members of BaseCommand

	public override ElementColor GetColor (int idx)
	{
		return ElementColor.None;
	}

	public override int GetElimCount ()
	{
		return 1;
	}

	public override void Start ()
	{
		base.Start ();
		_timeCount = 0f;
		_isElimStart = false;

		_model.elimLocker = null;
		_model.notElim = false;

		int _endRow = _model.row + _model.rowSpan;
		int _endCol = _model.col + _model.colSpan;
		for (int i = _model.row; i < _endRow; i++) {
			for (int j = _model.col; j < _endCol; j++) {
				CellModel _cell = _gridModel.GetCellAt(i, j);
				Engine.Instance.EliminateCell(this, _cell, _jamSourceCell, false, false, false, false, false, 1, true); 
			}
		}

		//播放一个爆炸的镜头
		PlayEffect();

	}

	public override void Update (float deltaTime)
	{
		base.Update (deltaTime);
		_timeCount += deltaTime;

		if (!_isElimStart) {
			if (_timeCount >= 1.1f) {
				StartEliminate();
			} else {
				return;
			}
		}

		// Ring radius the wave should have reached by now; the frame that calls StartEliminate has
		// a reset timer, so it clears ring 0 at once. Example: center (4, 4) in rows and cols 0..8
		// gives _maxRange 4; at 0.25 s rings 1 to 3 are cleared, at 0.34 s ring 4, and the loop
		// stops at _elimRange 5.
		int _range = (int)(_timeCount * 12f) + 1;
		while (_elimRange < _range) {
			ElimCurrRange();
			if (_elimRange > _maxRange) {
				break;
			}
		}
		if (_elimRange <= _maxRange) {
			return;
		}

		if (_timeCount >= 1.2f) {
			Done();
		}
	}

	#endregion

	private void PlayEffect()
	{
		_view.OnHPChange();

		Vector3 pos;
		pos = new Vector3();
		pos.x = _model.col + (_model.colSpan-1) / 2f;
		pos.y = _model.row + (_model.rowSpan-1) / 2f;
		EffectController.Current.ShowColorWithColorExplosion(pos);
		SoundManager.Instance.ColorColorBombExplode();
	}

	private void StartEliminate()
	{
		int _row = _model.centerRow;
		int _col = _model.centerCol;
		GridRange _range = _gridModel.activeRange;
		// Largest Chebyshev distance from the center to any edge of the active range, which is the
		// last ring needed.
		int _offsetRow = Mathf.Max(_row - _range.minRow, _range.maxRow - _row);
		int _offsetCol = Mathf.Max(_col - _range.minCol, _range.maxCol - _col);
		_maxRange = Mathf.Max(_offsetRow, _offsetCol);
		_timeCount = 0f;
		_isElimStart = true;
		_elimRange = 0;
	}

	private void ElimCurrRange()
	{
		int _row = _model.centerRow;
		int _col = _model.centerCol;
		if (_elimRange == 0) {
			ElimCellAt(_row, _col);
		} else {
			int _startRow = _row - _elimRange;
			int _endRow = _row + _elimRange;
			int _startCol = _col - _elimRange;
			int _endCol = _col + _elimRange;
			for (int i = _startRow; i <= _endRow; i++) {
				for (int j = _startCol; j <= _endCol; j++) {
					// Only the perimeter of the square of radius _elimRange; its inner cells
					// belonged to earlier rings.
					if (i == _startRow || i == _endRow || j == _startCol || j == _endCol) {
						ElimCellAt(i, j);
					}
				}
			}
		}

		Engine.Instance.StartSideEliminate();
		_elimRange ++;
	}

	private void ElimCellAt(int row, int col)
	{
		CellModel _cell = _gridModel.GetActiveCellAt(row, col);
		if (_cell == null) {
			return;
		}

		ElementColor _showedColor = _cell.showedColor;
		int _score = 0;
		_score = Engine.Instance.EliminateCell(this, _cell, _jamSourceCell, false, false, true, false, false, 1, true);
		// Delay is measured back from 1.2 s after the wave began, so cells hit earlier wait longer
		// and all refill together near 1.2 s; a ring cleared at 0.25 s waits 0.95 s.
		Engine.Instance.SetCellRecvDelayTime(_cell, 1.2f - _timeCount);
		EffectController.Current.ShowElimScore(_cell.row, _cell.col, _score, _showedColor, BubbleType.NORMAL);
	}
}
