/*
 * Runs a color bomb's effect as a timed command. It targets the elements of one color, draws a
 * laser to them in small batches, then eliminates them. The constructor builds a separate
 * color-bomb model and view used for visuals, and Start picks the color and the target list.
 * Update then walks through the phases (swap combine, color-prop delay, trailing, a 0.6 s pause,
 * elimination) using _timeCount and the phase flags. Each target is locked to the effect model
 * when trailed and unlocked just before elimination.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Utils;
using QuabeRex.Actions;
using Spine.Unity;

public class ElimColorCmd : BaseCommand
{
	private GridModel _gridModel;
	private Grid _gridView;
	private Element _colorView;
	private ElementModel _otherElem;
	// havesomething with other color
	private Element _otherView;
	// effect object
	private ElementModel _effectElem;
	private Element _effectView;
	private int _row;
	private int _col;
	private ElementColor _targetColor;
	/// <summary>
	/// Elements to hit. Start fills this list, trailing drops dead or locked entries, and
	/// OnTrailFlyEnd may overwrite an entry with a replacement model.
	/// </summary>
	private List<ElementModel> _targetElems;
	private List<GameObject> _effects;
	/// <summary>
	/// Seconds spent in the current phase. It is reset or reduced as phases advance, so each
	/// threshold in Update is measured from the start of its phase.
	/// </summary>
	private float _timeCount;
	private bool _isCombineDone;
	// using shared static list, avoid too many list allocation during game.
	private static List<ElementColor> _exceptColors = new List<ElementColor>();
	// eliminate target index
	private int _targetIndex;
	private bool _isTrailDone;
	private bool _isDelayDone;
	private bool _isElimOneByOne;
	// eliminate cool down
	private float _elimTimeCount;
	// whether has jam in sweep range
	private CellModel _jamSourceCell;
	// is color color prop
	private bool _isColorProp;
	// play colorBomb color anim
	private bool _isColorPropDelayDone;
	// colorBomb color anim delay
	private float _timeToExplodeForColorProp;
	
	public ElimColorCmd(int row, int col, ElementColor color = ElementColor.None, bool isColorProp = false)
	{
		_gridModel = LevelController.Current.level.currentGrid;
		_gridView = LevelController.Current.currGridView;
		// just for effect
		_effectElem = ElementModel.CreateBomb(BombType.Color, ElementColor.None);
		_effectElem.SetPosition(row, col);
		_effectView = AssetUtility.CreateElement(_effectElem);
		
		_isColorProp = isColorProp;
		// Color-prop effects start with each child skeleton's alpha at 0, and OnColorPropAnimDone
		// fades them in at 1.55 s.
		if (_isColorProp == true) {
			// set effect colorBomb color CG 0
			Transform childTrans;
			Transform _parentTrans = _effectView.transform;
			for (int i = 0; i < _parentTrans.childCount; ++i)
			{
				childTrans = _parentTrans.GetChild(i);
				SkeletonAnimation skeletonAnim = childTrans.gameObject.GetComponent<SkeletonAnimation>();
				skeletonAnim.skeleton.A = 0;
			}
		}
		
		_gridView.AddItem(_effectView);
		
		TransformUtil.AddChild(EffectController.Current.gridEffectsHolder, _effectView.transform);
		
		_effectView.IsLockHolder = true;
		TransformUtil.SetPositionZ(_effectView.transform, LevelController.Current.GridZInterval * 9998f);
		
		_row = row;
		_col = col;
		_targetColor = color;
		// The color falls back to the cell's shown color; if that is also None, Start picks one.
		if (_targetColor == ElementColor.None)
		{
			var cell = _gridModel.GetCellAt(row, col);
			if (cell != null)
			{
				_targetColor = cell.showedColor;
			}
		}
		
		// The origin cell is passed to EliminateCell as the jam source. If it has jam when a laser
		// lands, jam is spread to that target's cell.
		_jamSourceCell = _gridModel.GetCellAt(
			    _row,
			    _col
			    );
	}
	
	public ElimColorCmd(ElementModel colorElem) : this(colorElem.row, colorElem.col, ElementColor.None)
	{
		_colorView = _gridView.GetElement(colorElem);
		_colorView.gameObject.SetActive(false);
		
		// The effect model takes the original bomb's place in the cell, locked to itself, so the
		// cell stays occupied until EliminateSelf clears it.
		_effectElem.elimLocker = _effectElem;
		var cell = _gridModel.GetCellAt(_row, _col);
		cell.element = _effectElem;
	}
	
	/// <summary>
	/// Swapping with another piece targets that piece's colour. Start leaves _isCombineDone false on
	/// this path, so Combine runs first.
	/// </summary>
	public ElimColorCmd(ElementModel colorElem, ElementModel otherElem) : this(colorElem.row, colorElem.col, otherElem.color)
	{
		_colorView = _gridView.GetElement(colorElem);
		_colorView.gameObject.SetActive(false);
		_otherElem = otherElem;
		_otherView = _gridView.GetElement(_otherElem);
	}
	
	public override ElementColor GetColor(int idx)
	{
		// Index 0 returns the target color and every other index returns None.
		return idx == 0 ? _targetColor : ElementColor.None;
	}
	
	public override int GetElimCount()
	{
		return 1;
	}
	
	public override void Start()
	{
		base.Start();
		
		if (_targetColor == ElementColor.None)
		{
			// Colors picked here are kept in the shared static _exceptColors until OnTrailDone, so
			// another color-less command starting meanwhile picks a different major color.
			_targetColor = Engine.Instance.GetMajorColor(_exceptColors);
			if (_targetColor != ElementColor.None)
			{
				_exceptColors.Add(_targetColor);
			}
		}
		
		_targetElems = Engine.Instance.GetColorBombTargets(_targetColor, null);
		// Capacity covers one explode effect plus a laser and a hit effect per target, e.g. 5
		// targets gives 11.
		int n = 1 + 2 * _targetElems.Count;
		_effects = new List<GameObject>(n);
		_timeCount = 0f;
		// Only a swap with another element needs the combine phase.
		_isCombineDone = _otherElem == null;
		_targetIndex = 0;
		_isTrailDone = false;
		// With no targets, trailing is marked done at once, so Update goes straight to the 0.6 s
		// pause.
		if (_targetElems.Count == 0)
		{
			OnTrailDone();
		}
		_isDelayDone = false;
		_isElimOneByOne = false;
		_isColorPropDelayDone = !_isColorProp;
		PlayEffect();
	}
	
	public override void Update(float deltaTime)
	{
		base.Update(deltaTime);
		
		_timeCount += deltaTime;
		
		if (!_isCombineDone)
		{
			// The combine runs for 0.333 s; then the effect view moves to the midpoint and
			// explodes.
			if (_timeCount >= 0.333f)
			{
				OnCombineDone();
				_timeCount = 0f;
				Explode();
			}
		} else if (!_isColorPropDelayDone)
		{
			// The explosion fires once at 1.2 s (set in PlayEffect), and -1 stops it from
			// repeating; the phase ends at 1.55 s.
			if (_timeToExplodeForColorProp > 0
				&& _timeCount >= _timeToExplodeForColorProp)
			{
				// play effects before fade anim
				Explode();
				_timeToExplodeForColorProp = -1;
			}
			if (_timeCount >= 1.55f)
			{
				OnColorPropAnimDone();
				_timeCount = 0f;
			}
		} else if (!_isTrailDone)
		{
			if (_targetIndex < _targetElems.Count)
			{
				// One batch runs per 0.2 s elapsed, catching up after long frames: with _timeCount
				// at 0.45, two batches run and 0.05 remains.
				while (_timeCount > 0.2f)
				{
					TrailTargets();
					if (_targetIndex == _targetElems.Count)
					{
						// Once every listed target is trailed, the list is queried again with the
						// current list passed in. If the count has not grown, the timer resets and
						// the loop stops, and 0.2 s later the else branch below ends trailing.
						Engine.Instance.GetColorBombTargets(_targetColor, _targetElems);
						if (_targetIndex == _targetElems.Count)
						{
							_timeCount = 0f;
							break;
						}
					}
					_timeCount -= 0.2f;
				}
				// find in a loop, if can not find quickly then wait
			} else if (_timeCount >= 0.2f)
			{
				OnTrailDone();
				_timeCount = 0f;
			}
		} else if (!_isDelayDone)
		{
			if (_timeCount >= 0.6f)
			{
				_isDelayDone = true;
				_timeCount = 0f;
				StartElimnate();
			}
		} else 
		{
			if (_isElimOneByOne)
			{
				_elimTimeCount += deltaTime;
				// Uses the same catch-up as trailing: one elimination per 0.2 s, stopping once the
				// list is empty.
				while (_elimTimeCount > 0.2f)
				{
					EliminateNext();
					if (_targetElems.Count == 0)
					{
						break;
					}
					_elimTimeCount -= 0.2f;
				}
				// find in loop, if not find delay until next frame
			}
			
			// The command finishes only when the list is empty and 0.234 s have passed in the
			// final phase.
			if (_timeCount >= 0.234f && _targetElems.Count == 0)
			{
				Done();
			}
		}
	}
	
	private void PlayEffect()
	{
		// Only the first pending phase starts here; the later ones start from Update as each
		// earlier phase ends.
		if (!_isCombineDone)
		{
			Combine();
		} else if (!_isColorPropDelayDone)
		{
			_timeToExplodeForColorProp = 1.2f;
		} else
		{
			Explode();
		}
	}
	
	private void Combine()
	{
		// delta points from the other element to the bomb in (col, row), so each view animates
		// toward the other.
		Vector2 delta = new Vector2(_col - _otherElem.col, _row - _otherElem.row);
		_effectView.ShowCombineAnim(-delta);
		_otherView.ShowCombineAnim(delta);
	}
	
	private void OnCombineDone()
	{
		_otherView.gameObject.SetActive(false);
		
		// Midpoint of the two cells, e.g. cells at row 3, columns 4 and 5 give column 4.5, row 3.
		float col = (_col + _otherElem.col) / 2f;
		float row = (_row + _otherElem.row) / 2f;
		_effectView.transform.SetPositionXY(col, row);
		
		_isCombineDone = true;
	}
	
	private void OnColorPropAnimDone()
	{
		_isColorPropDelayDone = true;
		// fade CG colorBomb effect
		if (_effectView != null)
		{
			Transform childTrans;
			Transform _parentTrans = _effectView.transform;
			for (int i = 0; i < _parentTrans.childCount; ++i)
			{
				childTrans = _parentTrans.GetChild(i);
				childTrans.gameObject.RunAction(new MTSpineFadeIn(0.1f));
			}
		}
	}
	
	private void Explode()
	{
		// The explode effect is parented to the effect view and recorded in _effects, so
		// DestroyEffects removes it before elimination.
		if (_effectView == null) {
			return ;
		}
		
		_effectView.ShowExplodeColor();
		Vector3 pos = new Vector3(0f, 0f, 1f);
		_effects.Add(EffectController.Current.ShowCBombEffect(pos, 1, 0, 0, _effectView.transform));
		SoundManager.Instance.ColorBombExplode();
	}
	
	private void TrailTargets()
	{
		if (_targetElems.Count == 0)
		{
			return;
		}
		// trail 2 or 3
		int n = UnityEngine.Random.Range(0, 2) + 2;
		n = Mathf.Min(n, _targetElems.Count - _targetIndex);
		while (n > 0)
		{
			var targetModel = _targetElems[_targetIndex];
			// Dead or already-locked elements are removed in place without advancing the index,
			// and n is capped again against the shorter list.
			if (!targetModel.isDead && !targetModel.isElimLocked)
			{
				targetModel.elimLocker = _effectElem;
				StartTrailFly(targetModel);
				_targetIndex++;
				--n;
			} else
			{
				// remove locked or dead targets
				_targetElems.RemoveAt(_targetIndex);
				n = Mathf.Min(n, _targetElems.Count - _targetIndex);
			}
		}
	}
	
	private void StartTrailFly(ElementModel targetModel)
	{
		Element targetView = _gridView.GetElement(targetModel);
		if (targetView == null)
		{
			return;
		}
		var targetObj = targetView.gameObject;
		if(targetObj == null) {
			return;
		}
		
		// The laser is a child of the effect view, so it starts at the local origin and ends at
		// the target's position minus the effect's position.
		Vector3 bPos = _effectView.transform.localPosition;
		Vector3 aPos = new Vector3(0f, 0f, 0f);
		Vector3 cPos = targetObj.gameObject.transform.localPosition;
		cPos.x -= bPos.x;
		cPos.y -= bPos.y;
		var rayObj = AssetUtility.InstantiatePrefab("Effects/Particle/explode_color/explode_color_2");
		var laserRay = LaserRay.CreateRender(_effectView.transform, aPos, cPos, 0.2f, rayObj, targetObj);
		
		laserRay.transform.SetPositionZ(4f);
		_effects.Add(laserRay);
		
		// The index is passed before TrailTargets increments it. Removals only happen at or after
		// the current index, so the stored index still names this target when the laser lands.
		targetObj.RunActions(
			new MTDelayTime(0.2f),
			new MTCallFuncO(OnTrailFlyEnd, _targetIndex)
		);
	}
	
	private void OnTrailFlyEnd(object targetIndex)
    {
		int id = (int)targetIndex;
        ElementModel targetModel = _targetElems[id];
        
        // replace target element if swipe special
        if (_otherElem != null
            && _otherElem.isComplex
            && targetModel.isJelly
           )
        {
            // When the bomb was swapped with a complex element, an isJelly target is replaced. A
            // line bomb gives a randomly chosen horizontal or vertical bomb, other bombs keep
            // their type, and a fish gives a fish, all in the target color and each recording
            // quest progress.
            ElementModel newElemModel = null;
            if (_otherElem.isBomb)
            {
                BombType subType = (BombType)_otherElem.subType;
                if (subType == BombType.Horizontal || subType == BombType.Vertical)
                {
                    subType = UnityEngine.Random.Range(0f, 1f) < 0.5f ? BombType.Horizontal : BombType.Vertical;
                    Singleton<GameManager>.Instance.User.Quest.Add(QuestIllustrationEnum.strip);
                }else{
                    Singleton<GameManager>.Instance.User.Quest.Add(QuestIllustrationEnum.square);
                }
                newElemModel = ElementModel.CreateBomb(subType, _targetColor);
            }else if (_otherElem.isFish)
            {
                newElemModel = ElementModel.CreateFish(_targetColor);
                Singleton<GameManager>.Instance.User.Quest.Add(QuestIllustrationEnum.clover);
            }
            
            if (newElemModel != null)
            {
                Engine.Instance.ReplaceElement(targetModel, newElemModel);
				
				// Writing the new model back lets the elimination phase act on the replacement.
				targetModel = newElemModel;
				// update target elems info also
				_targetElems[id] = newElemModel;
            }
        }
		
		//Element view will be destroied when model is changed
		
		Element targetView = _gridView.GetElement(targetModel);
        CellModel gridCell = _gridModel.GetCellAt(targetModel.row, targetModel.col);
        // The target shakes unless its cell has an obstacle that blocks elimination or it is a
        // bomb.
        if (gridCell.obstacle == null || gridCell.obstacle.isPassElim)
        {
			if (!targetModel.isBomb)
			{
				targetView.ShowShakeAnim();
			}
        }
		
		// z is taken relative to the target's world z because the effect is parented to the
		// target's transform.
		Vector3 beExplodePos = new Vector3(0, 0, -6f - targetView.transform.position.z);
		_effects.Add(EffectController.Current.ShowCBombEffect(beExplodePos, 3, 0, 0, targetView.transform));
		
		if (_jamSourceCell != null && _jamSourceCell.hasJam)
		{
			Engine.Instance.SprawlJam(
				_gridModel.GetCellAt(
					targetModel.row,
					targetModel.col
				)
			);
		}
    }
	
	private void OnTrailDone()
	{
		// Releases the color from the shared list so later commands can pick it again.
		_exceptColors.Remove(_targetColor);
		_isTrailDone = true;
	}
	
	private void DestroyEffects()
	{
		for (int i = 0, n = _effects.Count; i < n; ++i)
		{
			var effect = _effects[i];
			if (effect != null)
			{
				// Lasers go back to the object pool immediately; other effects are removed after
				// one second.
				if (effect.GetComponent<LaserRay>() != null)
				{
					ObjectPool.PoolDestroy(effect, 0f, string.Empty);
				} else
				{
					EffectController.Current.DestroyEffect(effect, 1f);
				}
			}
		}
		_effects.Clear();
	}
	
	private void StartElimnate()
	{
		DestroyEffects();
		
		// The final explosion plays at the effect's grid position with z flattened to 0, and it is
		// not stored in _effects.
		Vector3 pos = _effectView.transform.localPosition;
		pos.z = 0f;
		EffectController.Current.ShowCBombEffect(pos, 4, 0, 1);
		SoundManager.Instance.ColorBombExplodeOther();
		
		EliminateSelf();
		
		if (_targetElems.Count == 0)
		{
			return;
		}
		
		// unlock
		for (int i = 0, n = _targetElems.Count; i < n; ++i)
		{
			ElementModel m = _targetElems[i];
			m.elimLocker = null;
		}
		
		// Without a complex partner, every target is eliminated in this call with side shakes and
		// the list is cleared. With a bomb or fish partner, targets go one at a time via
		// EliminateNext, here and then from Update.
		if (_otherElem == null || !_otherElem.isComplex)
		{
			for (int i = 0, n = _targetElems.Count; i < n; ++i)
			{
				ElementModel m = _targetElems[i];
				CellModel cell = _gridModel.GetCellAt(m.row, m.col);
				Engine.Instance.TryAddSideShake(cell.pos, null, 0.1f, 0.2f);
				int score = Engine.Instance.EliminateCell(
					this,
					cell,
					_jamSourceCell,
					false,
					false,
					true,
					true,
					false,
					1,
					false
				);
				// Each cleared cell waits 0.234 s before receiving new elements.
				Engine.Instance.SetCellRecvDelayTime(cell, 0.234f);
				EffectController.Current.ShowElimScore(cell.row, cell.col, score, _targetColor, 1);
			}
			Engine.Instance.StartSideEliminate();
			Engine.Instance.StartSideShake();
			
			_targetElems.Clear();
		} else
		{
			_isElimOneByOne = true;
			_elimTimeCount = 0f;
			EliminateNext();
		}
	}
	
	private void EliminateNext()
	{
		while (_targetElems.Count > 0)
		{
			// Takes entries from the end of the list and discards dead or locked ones along the
			// way, so each call eliminates at most one element.
			int i = _targetElems.Count - 1;
			ElementModel m = _targetElems[i];
			_targetElems.RemoveAt(i);
			if (!m.isDead && !m.isElimLocked)
			{
				CellModel cell = _gridModel.GetCellAt(m.row, m.col);
				// current wil not shake
				int score = Engine.Instance.EliminateCell(
					this,
					cell,
					_jamSourceCell,
					false,
					false,
					true,
					true,
					false,
					1,
					false
				);
				Engine.Instance.SetCellRecvDelayTime(cell, 0.234f);
				Engine.Instance.StartSideEliminate();
				EffectController.Current.ShowElimScore(cell.row, cell.col, score, _targetColor, 1);
				break;
			}
		}
	}
	
	private void EliminateSelf()
	{
		if (_effectElem.color != ElementColor.MagicMirror && Engine.Instance.isBombGiveGold)
		{
			EffectController.Current.GoldFlyToPigByAnimCurve(_effectView.transform.position);
		}
		
		_gridView.DestroyItem(_effectView);
		// Commands built from a row and column alone have no original bomb view, so only the
		// effect view is removed.
		if (_colorView == null)
		{
			return;
		}
		var cell = _gridModel.GetCellAt(_effectElem.row, _effectElem.col);
		// In the single-bomb case, the self-locked effect model in the cell is unlocked, given 0
		// hp and taken out. In the swap case, the partner's view is destroyed and its cell is
		// delayed instead.
		if (_otherElem == null)
		{
			_effectElem.elimLocker = null;
			_effectElem.hp = 0;
			cell.element = null;
		} else
		{
			Engine.Instance.StartSideEliminate();
			var otherCell = _gridModel.GetCellAt(_otherElem.row, _otherElem.col);
			Engine.Instance.SetCellRecvDelayTime(otherCell, 0.234f);
			_gridView.DestroyItem(_otherView);
		}
		Engine.Instance.SetCellRecvDelayTime(cell, 0.234f);
		_gridView.DestroyItem(_colorView);
	}
}
