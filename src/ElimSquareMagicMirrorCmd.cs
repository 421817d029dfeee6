/*
 * Clears everything within radius 3 of the match's fixed cell in a single Update and finishes in
 * the same frame, showing a square-square effect in the mirror color.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using QuabeRex.Actions;

public class ElimSquareMagicMirrorCmd : BaseCommand {
	CellModel _jamSourceCell;

	MatchInfo _matchInfo;

	public ElimSquareMagicMirrorCmd(MatchInfo info)
	{
		_matchInfo = info;
		// Source cell passed to every elimination, taken from the matched cells.
		_jamSourceCell = Engine.Instance.hasJamInCellArrays(_matchInfo.matchCells);
	}

	#region implemented abstract members of BaseCommand

	public override ElementColor GetColor (int idx)
	{
		if (idx == 0) {
			return _matchInfo.color;
		} else {
			return ElementColor.None;
		}
	}

	public override int GetElimCount ()
	{
		return 1;
	}

	public override void Update (float deltaTime)
	{
		base.Update (deltaTime);
		Boom();
		Done();
	}

	#endregion

	private void Boom()
	{
		PlayEffect();

		int _score = 0;
		List<CellModel> _cells = Engine.Instance.GetAdjacentCells(_matchInfo.complexFixedCell.row, _matchInfo.complexFixedCell.col, 3);
		for (int i = 0, _length = _cells.Count; i < _length; i++) {
			CellModel _cell = _cells[i];
			// Cells from the match itself are eliminated with a different flag set from cells
			// merely caught in the blast; all of them refill after 0.5 s.
			if (_matchInfo.matchCells.Contains(_cell)) {
				_score += Engine.Instance.EliminateCell(this, _cell, _jamSourceCell, false, true, false, false, false, 1, true);
			} else {
				_score += Engine.Instance.EliminateCell(this, _cell, _jamSourceCell, false, false, true, false, false, 1, true);
			}
			Engine.Instance.SetCellRecvDelayTime(_cell, 0.5f);
		}

		EffectController.Current.ShowElimScore(_matchInfo.complexFixedCell.row, _matchInfo.complexFixedCell.col, _score, ElementColor.MagicMirror, BubbleType.SINGLE_SQUARE);
		Engine.Instance.StartSideEliminate();
	}

	private void PlayEffect()
	{
		Vector3 pos = new Vector3(_matchInfo.complexFixedCell.col, _matchInfo.complexFixedCell.row, 0f);
		EffectController.Current.ShowSquareWithSquare(pos, ElementColor.MagicMirror);
		SoundManager.Instance.SquareSquareBombExplode();
	}
}
