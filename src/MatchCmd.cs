/*
 * Plays one match. Start clears the matched cells as a plain match or, when a complex element is
 * to be formed, as a complex match, and then shows a score popup. Update counts elapsed time. In
 * the complex path it creates the complex's view once 0.1 s have passed, and it calls Done after
 * _timeTotal. Done destroys the views of the merged parts and puts the complex model into the
 * fixed cell. _score starts at the constructor value and grows with each EliminateCell result
 * before ShowScore reads it.
 */
using UnityEngine;
using QuabeRex.Actions;
using System.Collections.Generic;
using QuabeRex;

public class MatchCmd : BaseCommand {
	private Grid _gridView;

	private MatchInfo _info;

	private int _score;

	/// <summary>
	/// The element models merged into the complex. This is null unless ComplexMatch found at least
	/// one valid part, and Done tests it to decide whether to place the complex.
	/// </summary>
	private List<ElementModel> _complexParts;
	/// <summary>
	/// Set only by CheckGift, when the fixed cell holds a Candy element. A non-null value makes
	/// Update call ComplexBornGift instead of ComplexBorn.
	/// </summary>
	private CellModel _giftModel;

	private float _timeTotal;

	/// <summary>
	/// A negative value means no complex view is pending. FormComplex sets it to 0.1, and Update
	/// resets it to -1 after creating the view once.
	/// </summary>
	private float _timeToCreateComplexView;

	private float _timeCount;

	private CellModel _jamSourceCell;

	public MatchCmd(MatchInfo info, int score) {
		_gridView = LevelController.Current.currGridView;
		_info = info;
		_score = score;
		_timeToCreateComplexView = -1;
	}

	public override ElementColor GetColor(int idx)
	{
		return idx == 0 ? _info.color : ElementColor.None;
	}

	public override int GetElimCount() {
		return 1;
	}

	public override void Start() {
		base.Start();

		// Looked up once per command and passed to every EliminateCell call, in both the plain and
		// the complex path.
		_jamSourceCell = Engine.Instance.hasJamInCellArrays(_info.matchCells);

		_timeCount = 0;

		int matchCount = _info.matchCells.Count;
		// Exactly three cells, or no complex to form, always takes the plain path. For example,
		// four cells with a complex go to ComplexMatch.
		if (matchCount == 3 || _info.complex == null) {
			NormalMatch();
		} else {
			ComplexMatch();
		}

		ShowScore();
	}

	public override void Update(float deltaTime) {
		base.Update(deltaTime);

		_timeCount += deltaTime;

		if (_timeToCreateComplexView > 0 && _timeCount >= _timeToCreateComplexView) {
			// time to born complex
			if (_giftModel != null)
				ComplexBornGift(); 
			else
				ComplexBorn();

			_timeToCreateComplexView = -1;
		}

		// _timeTotal is 0.234 s for a plain match and 0.4 s for a complex one, so Done fires on
		// the first frame past that time.
		if (_timeCount >= _timeTotal) {
			Done();
		}
	}

	protected override void Done() {
		if (_complexParts != null) {
			int num = _complexParts.Count;
			for (int i = 0; i < num; i++) {
				Element e = _gridView.GetElement(_complexParts[i]);
				_gridView.DestroyItem(e);
			}

			// This runs after the complex view was born at 0.1 s, so the model enters the cell
			// after the merge animation. FormComplex had called WaitToReceive on the same cell.
			_info.complexFixedCell.element = _info.complex;
			_info.complexFixedCell.ForbidToReceive();
		}

		base.Done();
	}

	private void NormalMatch() {
		ElimateBorders();

		_timeTotal = 0.234f;

		int num = _info.matchCells.Count;
		for (int i = 0; i < num; i++) {
			CellModel cell = _info.matchCells[i];
			// Each cell's receive delay equals the command length, so the cell does not take new
			// elements until the match animation ends.
			_score += Engine.Instance.EliminateCell(this, cell, _jamSourceCell); //do not add parent
			Engine.Instance.SetCellRecvDelayTime(cell, _timeTotal);
		}
	}

	private void ConvertMatchCellsToComplexAndBombAll() {
		foreach (var cell in _info.matchCells) {
			// Each matched element takes the complex's type, and bombs also take its subtype,
			// before NormalMatch eliminates them.
			cell.element.type = _info.complex.type;
			if (cell.element.type == ElementType.Bomb) {
				cell.element.subType = _info.complex.subType;
			}
		}

		NormalMatch();
	}

	private void MagicMirrorBomb() {
		if (_info.complex.type == ElementType.Bomb) {
			// Line bombs, like fish, are spread over all matched cells. Color and square bombs go
			// to engine routines that take the whole match info.
			switch ((BombType)_info.complex.subType) {
			case BombType.Color:
				Engine.Instance.EliminateColorAndColorMagicMirror(_info);
				break;
			case BombType.Horizontal:
			case BombType.Vertical:
				ConvertMatchCellsToComplexAndBombAll();
				break;
			case BombType.Square:
				Engine.Instance.TriggerSquareExplodeMagicMirror(_info);
				break;
			} 
			
		} else if (_info.complex.type == ElementType.Fish) {
			ConvertMatchCellsToComplexAndBombAll();
		} else {
			Debug.LogError(_info.complex.type);
		}

		Done();
	}

	// level log param: MatchCmd.ComplexMatch() gridParam bomb_created
	private void ComplexMatch() {

		// This is counted before the mirror check, so mirror matches also raise bombCreated.
		LevelLog _log = LevelController.Current.levelLog;
		_log.MarkRoundEffective ();
		_log.bombCreated ++;

		if (_info.color == ElementColor.MagicMirror) {
			MagicMirrorBomb();
			return;
		}

		ElimateBorders();

		CheckGift();

		_timeTotal = 0.4f;
		_complexParts = new List<ElementModel>();

		int num = _info.matchCells.Count;
		for (int i = 0; i < num; i++) {
			CellModel cell = _info.matchCells[i];
			bool validPart = IsCellValidComplexPart(cell); 
			if (validPart) {
				_complexParts.Add(cell.element);
				// The last argument flags the fixed cell. That cell is also the only one skipped
				// by the receive delay below, because the complex will occupy it.
				_score += Engine.Instance.EliminateCell(this, cell, _jamSourceCell, true, true, false, false, cell == _info.complexFixedCell); //only complex parts add parent
			} else {
				_score += Engine.Instance.EliminateCell(this, cell, _jamSourceCell, false, true, false, false, cell == _info.complexFixedCell); //do not add parent
			}
			if (cell != _info.complexFixedCell) {
				Engine.Instance.SetCellRecvDelayTime(cell, _timeTotal);
			}
		}
		// With no valid part, no merge animation plays. _complexParts is set to null so Done skips
		// placement, and the engine is asked to delay-born the complex over whatever the fixed
		// cell still holds.
		if (_complexParts.Count > 0) {
			FormComplex(_complexParts);
		} else {
			_complexParts = null;
			if (_info.complexFixedCell != null && _info.complexFixedCell.HasElement()) {
				Engine.Instance.AddDelayBornElement(_info.complexFixedCell.element, _info.complex);
			}
		}
	}

	private void ElimateBorders() {
		Engine engine = Engine.Instance;
		// Borders around the matched cells are eliminated together with them.
		var borders = engine.grid.GetRectBorders(_info.matchCells);
		for (int i = 0; i < borders.Count; i++) {
			engine.EliminateBorder(borders[i]);
		}
	}

	private void FormComplex(List<ElementModel> parts) {
		GridPosition fixedPos = _info.complexFixedCell.pos;
		for (int i = 0, count = parts.Count; i < count; i ++) {
			var part = parts[i];
			// Candy parts get no shrink or move animation, but they stay in the list, so Done
			// still destroys their views.
			if (part.type == ElementType.Candy) continue;
			Element eV = _gridView.GetElement(part);

			Transform tf = eV.transform;
			float oldScale = tf.localScale.x;	// use x as default
			float posZ = tf.localPosition.z;
			eV.ShowGroup();

			var scaleDown = new MTScaleTo(0.1f, oldScale * 0.7f);
			var moveTo = new MTMoveTo(0.1f, new Vector3(fixedPos.col, fixedPos.row, posZ), false);
			var fadeOut = new MTSpineFadeOut(0.1f);

			// The part already on the fixed cell only shrinks to 70% and fades. Other parts slide
			// to it while shrinking. Both take 0.1 s, the same as the born time set below.
			if (part.row == fixedPos.row && part.col == fixedPos.col) {
				// not need to move
				eV.RunActions(scaleDown, fadeOut);
			} else {
				eV.RunActions(new MTSpawn(moveTo, scaleDown), fadeOut);
			}


		}

		_info.complexFixedCell.WaitToReceive();

		_timeToCreateComplexView = 0.1f;
	}

	private void ComplexBorn() {
		_info.complex.SetPosition(_info.complexFixedCell.row, _info.complexFixedCell.col);
		// Only the view is created here. The model enters the fixed cell in Done.
		Element eV = AssetUtility.CreateElement(_info.complex);
		_gridView.AddItem(eV);

		EffectController.Current.PlayComplexBornEffect(eV);
	}

	private void ComplexBornGift() {
		_info.complex.SetPosition(_info.complexFixedCell.row, _info.complexFixedCell.col);
		Element eV = AssetUtility.CreateElement(_info.complex);
		_gridView.AddItem(eV);

		EffectController.Current.PlayComplexBornEffect(eV);

		// Same as ComplexBorn, plus the engine's gift handling for a fixed cell that held a candy.
		Engine.Instance.GiftComplex();
	}

	private void CheckGift() {
		if (_info.complexFixedCell != null && _info.complexFixedCell.element != null && _info.complexFixedCell.element.type == ElementType.Candy) {
			_giftModel = _info.complexFixedCell;
		}
	}

	private bool IsCellValidComplexPart(CellModel cell) {

		// A cell counts as a part unless it is blocked by an obstacle that does not pass
		// elimination, or its element is already complex, a gift, or a flying mob whose hp is not
		// 1.
		if (cell.HasObstacle() && !cell.obstacle.isPassElim){
			return false;
		}
		if (cell.element.isComplex) {
			return false;
		}
		if (cell.element.isFlyMob && cell.element.hp != 1) {
			return false;
		}
		if (cell.element.isGift) {
			return false;
		}

		return true;
	}

	private void ShowScore() {
		var centerCell = _info.complexFixedCell;
		var cells = _info.matchCells;

		float row = -1;
		float col = -1;

		// With no fixed cell, the popup sits at the average cell position. For example, cells
		// (2,1), (2,2) and (2,3) give row 2 and col 2.
		if (centerCell != null) {
			row = centerCell.row;
			col = centerCell.col;
		} else {
			row = 0;
			col = 0;
			int num = cells.Count;
			for (int i = 0; i < num; i++) {
				var cell = cells[i];
				row += cell.row;
				col += cell.col;
			}
			row /= cells.Count;
			col /= cells.Count;
		}

		var gameColor = _info.color;
		
		// The combo level passed to the effect is capped at 6.
		int comboCount = Mathf.Min(6, Engine.Instance.matchCount);
		EffectController.Current.ShowElimScore(row, col, _score, gameColor, comboCount);
	}
}
