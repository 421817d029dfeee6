/*
 * Runs a fish combined with another special element. Start sets the fish count or bomb type from
 * the partner, records quest progress and begins shrinking the partner. After 0.333 s, Update
 * removes the partner view and generates fishes, then defers to ElimFishCmd.Update for arrivals
 * and completion.
 */
using UnityEngine;
using DG.Tweening;
using QuabeRex.Actions;
using System.Collections.Generic;
using QuabeRex;

public class ElimFishOtherCmd : ElimFishCmd
{
	private bool _isCombineDone;

	private ElementModel _otherElem;
	private Element _otherElemView;
	private float _timeCount;


	public ElimFishOtherCmd(ElementModel fish, ElementModel other, List<FishTargetFinder> finders) : base(fish, finders)
	{
		_otherElem = other;
		_otherElemView = _gridView.GetElement(other);
	}

	/// <summary>
	/// ElimFishCmd.Start is not called, so _fishDepartCount keeps its default 0 rather than the -99
	/// sentinel. Fishes come only from OnCombineDone, and with no targets the next base Update ends
	/// the command.
	/// </summary>
	public override void Start()
	{
		if(_otherElem.isFish)
		{
            Singleton<GameManager>.Instance.User.Quest.Add(QuestIllustrationEnum.clover_clover, 1);
			// Two fishes combined send five fishes instead of two.
			_fishNum = 5;
		}
		else if(_otherElem.isStripedBomb)
		{
            Singleton<GameManager>.Instance.User.Quest.Add(QuestIllustrationEnum.clover_strip, 1);
			_fishBombType = _otherElem.isVerticalBomb ? BombType.Vertical : BombType.Horizontal;
		}
		else if(_otherElem.isSquareBomb)
		{
            Singleton<GameManager>.Instance.User.Quest.Add(QuestIllustrationEnum.clover_square, 1);
			_fishBombType = BombType.Square;
		}

		_timeCount = 0f;

		Combine();
	}

	public override void Update(float deltaTime)
	{
		// Base updating is held back until the partner has shrunk for 0.333 s, the same length as
		// the scale action started in Combine.
		if(!_isCombineDone)
		{
			_timeCount += deltaTime;

			if (_timeCount >= 0.333f)
			{
				OnCombineDone();
			}
		}
		else
		{
			base.Update(deltaTime);
		}
	}
	
	private void Combine()
	{
		_isCombineDone = false;
        _otherElemView.RunActions(new MTScaleTo(0.333f, 0f));

        Vector3 position = new Vector3(_element.col, _element.row );
        EffectController.Current.ShowCommonCombination(position);
	}
	
	private void OnCombineDone()
	{
		_isCombineDone = true;
		_timeCount = 0f;

		_elementView.OnHPChange();
        Engine.Instance.SetCellRecvDelayTime(_element.row, _element.col, 0.234f);
        Engine.Instance.SetCellRecvDelayTime(_otherElem.row, _otherElem.col, 0.234f);

		_gridView.DestroyItem(_otherElemView);
		GenerateFishes();
	}
}
