/*
 * Explodes a square bomb twice around its cell, with radius _power. The first Update sets off the
 * first blast; the second waits until StartSecondBomb has been called and 0.3 s have passed. After
 * a further 0.234 s the command ends. If the engine instead supplies an element to be born in the
 * cell, it creates that element's view, waits another 0.3 s, and Done places it in the cell.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using QuabeRex.Actions;
using QuabeRex.Utils;

public class ElimSquareCmd : BaseCommand {
	protected GridModel _gridModel;
	protected Grid _gridView;
	protected ElementModel _element;
	protected int _power;
	protected Element _view;

	protected float _timeCount;
	private bool _isSecondBombStart;
	private bool _bombDone;
	private int _bombCount;
	private bool _elimDone;
	private ElementModel _delayBornElem = null;

	/// <summary>
	/// Keeps the element locked and in its cell at hp 1 until the second blast decides what
	/// replaces it.
	/// </summary>
	public ElimSquareCmd(ElementModel element, int power = 1)
	{
		_gridModel = LevelController.Current.level.currentGrid;
		_gridView = LevelController.Current.currGridView;
		_element = element;
		_power = power;
		_view = _gridView.GetElement(_element);
		_element.elimLocker = _element;
		CellModel _cell = _gridModel.GetCellAt(element.row, element.col);
		element.hp = 1;
		_cell.element = element;
	}

	#region implemented abstract members of BaseCommand

	public override ElementColor GetColor (int idx)
	{
		if (idx == 0) {
			return _element.color;
		} else {
			return ElementColor.None;
		}
	}

	/// <summary>
	/// One before any blast, then one more per blast: 1, 2, 3.
	/// </summary>
	public override int GetElimCount ()
	{
		return _bombCount + 1;
	}

	#endregion

	/// <summary>
	/// Returns false before the first blast, so a second blast cannot be queued early; Update keeps
	/// waiting until this has succeeded.
	/// </summary>
	public bool StartSecondBomb()
	{
		if (_bombCount == 0) {
			return false;
		}

		_isSecondBombStart = true;
		_view.ShowSecondrySquare();

		return true;
	}

	public int bombCount {
		get {
			return _bombCount;
		}
	}

	public bool isSecondBombStart {
		get {
			return _isSecondBombStart;
		}
	}

	public override void Start ()
	{
		base.Start ();

		_timeCount = 0f;
		_isSecondBombStart = false;
		_bombDone = false;
		_bombCount = 0;
		_elimDone = false;
	}

	public override void Update (float deltaTime)
	{
		base.Update (deltaTime);
		_timeCount += deltaTime;

		if (!_bombDone) {
			if (_bombCount == 0) {
				Bomb();
			} else if (_isSecondBombStart && _timeCount >= 0.3f) {
				Bomb();
			}
			return;
		}

		if (!_elimDone) {
			if (_timeCount >= 0.234f) {
				_elimDone = true;
				if (_delayBornElem != null) {
					NewElementBorn();
					_timeCount = 0f;
				} else {
					Done();
				}
			}
			return;
		}

		if (_timeCount >= 0.3f) {
			Done();
		}
	}

	/// <summary>
	/// Also finishes the delay-born element, putting it in the cell and forbidding the cell to
	/// receive, after the bomb's view is destroyed.
	/// </summary>
	protected override void Done()
	{
		_gridView.DestroyItem(_view);
		if (_delayBornElem != null) {
			CellModel _cell = _gridModel.GetCellAt(_element.row, _element.col);
			_cell.element = _delayBornElem;
			_cell.ForbidToReceive();
		}

		base.Done();
	}

	private void Bomb()
	{
		int _score = 0;
		Engine _engine = Engine.Instance;
		// Borders inside the block from row - _power to row + _power, and the same for columns;
		// _power 1 gives the 3 by 3 block around the bomb.
		List<BorderModel> _borders = _engine.grid.GetRectBorders(_element.row - _power, _element.row + _power, _element.col - _power, _element.col + _power, true);
		for(int i = 0; i < _borders.Count; i++)
		{
			_engine.EliminateBorder(_borders[i]);
		}
		List<CellModel> _cells = Engine.Instance.GetAdjacentCells(_element.row, _element.col, _power, 0, null, true);
		for (int i = 0, _length = _cells.Count; i < _length; i++) {
			CellModel _cell = _cells[i];
			_score += Engine.Instance.EliminateCell(this, _cell, _gridModel.GetCellAt(_element.row, _element.col), false, false, true, false, false, 1, true);
			Engine.Instance.SetCellRecvDelayTime(_cell, 0.5f);
		}

		EffectController.Current.ShowElimScore(_element.row, _element.col, _score, _element.color, BubbleType.SINGLE_SQUARE);
		Engine.Instance.StartSideEliminate();
		_bombCount ++;
		PlayEffect();
		// After the first blast the view shows the secondary square. After the second, the cell is
		// either emptied and refills after 0.5 s, or held with WaitToReceive for the delay-born
		// element.
		if (_bombCount == 1) {
			_view.ShowSecondrySquare();
		} else {
			_bombDone = true;
			CellModel _cell = _gridModel.GetCellAt(_element.row, _element.col);
			_delayBornElem = Engine.Instance.GetDelayBornElement(_element);
			if (_delayBornElem == null) {
				_element.elimLocker = null;
				_element.hp = 0;
				_cell.element = null;
				Engine.Instance.SetCellRecvDelayTime(_cell, 0.5f);
			} else {
				_cell.WaitToReceive();
			}
		}

		// Resets the timer so the 0.3 s and 0.234 s waits in Update count from this blast.
		_timeCount = 0f;

		Engine.Instance.PlayShakeSquareEffect(_element.position);
	}

	private void PlayEffect()
	{
		if (_bombCount == 2) {
			_view.RunActions(
				new MTDelayTime(0.05f),
				new MTSpineFadeOut(0.01f)
			);
		}
		if (_power == 1) {
			EffectController.Current.ShowSBombEffect(_element.color, _element.row, _element.col);
			SoundManager.Instance.SquareBombExplode();
		} else {
			Vector3 pos = new Vector3(_element.col, _element.row, 0f);
			EffectController.Current.ShowSquareWithSquare(pos, _element.color);
			SoundManager.Instance.SquareSquareBombExplode();
		}
	}

	private void NewElementBorn()
	{
		_delayBornElem.SetPosition(_element.row, _element.col);
		Element _view = AssetUtility.CreateElement(_delayBornElem);
		_gridView.AddItem(_view);
		EffectController.Current.PlayComplexBornEffect(_view);
	}
}
