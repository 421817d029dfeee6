/*
 * Plays a board figure's Spine animations through a small state machine, and fades it and some
 * other board elements as they cross the grid border. Callers drive it through OnRoadCleaned,
 * OnRoundEnded, Walk, ShowStillAnim and SetState, and SetState picks one animation for each state.
 * When the one-shot Idle or HappyRoadCleaned animation completes, OnAnimCompleteDelegate goes back
 * to Still, and Still becomes Worried when few moves remain. Each frame, Update rebuilds an inner
 * and an outer rectangle around the border and sets each tracked skeleton's alpha: 1 inside the
 * inner one, 0 outside the outer one, and a linear fade between them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using Spine;
using QuabeRex.Actions;

public class ElementFairy : Element
{
	/// <summary>
	/// Real time of the last accepted road-cleaned trigger, so repeats closer than 0.2 s are
	/// dropped.
	/// </summary>
	private float lastShowAniTimeRoadCleaned = 0f;

	//动画名最后一个字母代表方向。Left,Right,Down,Up
	public enum State
	{
		None = 0,
		Still,
		Idle,
		Worried,
		HappyRoadCleaned,
		Walk,
		ExitintCheckPointTail,
		EnteringCheckPointHead,
		DisapearDestination,
	}
	public const string ANI_NAME_STILL = "still";
	public const string ANI_NAME_IDLE = "idle";
	public const string ANI_NAME_HAPPY = "happy";
	public const string ANI_NAME_WORRIED = "worried";
	public const string ANI_NAME_WALK_L = "walk_R";
	public const string ANI_NAME_WALK_U = "walk_U";
	public const string ANI_NAME_WALK_R = "walk_R";
	public const string ANI_NAME_WALK_D = "walk_D";
	public const string ANI_NAME_PORTAL = "portal";
	public const string ANI_NAME_ENTER = "enter";
	public const string ANI_NAME_CHEERS = "cheer";

	public const int WORRIED_COUNT = 5;

	public const int ROUND_COUNT_PLAY_IDLE = 4;
	public const float PERCENTIGE_PLAY_IDEL = 0.4f;
	/// <summary>
	/// Counts rounds down; once it reaches zero, each round has a 40% chance to play idle, and the
	/// count is reset only when that roll succeeds.
	/// </summary>
	int remainingRoundCountPlayIdle = ROUND_COUNT_PLAY_IDLE;

	RoadNodeModel.NextRoadNodeDirection moveDir;

	List<Element> eleNeadChangeAlphaOutofBorder;
	GridBorder gridBorder;

	Rect innerRange; //alpha == 1
	Rect outerRange; //alpha == 0;

	State state = State.None;

	public void OnRoadCleaned()
	{
		// Example: calls at 10.00 s and 10.15 s play one happy animation, because a dropped call
		// leaves the timestamp unchanged; a call at 10.25 s plays again.
		if(Time.realtimeSinceStartup - lastShowAniTimeRoadCleaned < 0.2f)
		{
			return;
		}
		lastShowAniTimeRoadCleaned = Time.realtimeSinceStartup;

		SetState(State.HappyRoadCleaned);
	}

	public void OnRoundEnded()
	{
		remainingRoundCountPlayIdle--;
		// After zero the counter keeps going negative, so every later round rolls again until one
		// succeeds.
		if(remainingRoundCountPlayIdle <= 0)
		{
			if(MTRandom.NextDouble() < PERCENTIGE_PLAY_IDEL)
			{
				ResetRemainingRoundCount();
				SetState(State.Idle);
			}
		}
	}

	private void Update()
	{
		RefreshAlphaRange();
		RefreshElementsAlpha();
	}

	private bool IsWorried()
	{
		// With WORRIED_COUNT 5, any count of 5 or fewer moves left shows the worried animation.
		return LevelController.Current.level.moves <= WORRIED_COUNT;
	}


	public void ResetRemainingRoundCount()
	{
		remainingRoundCountPlayIdle = ROUND_COUNT_PLAY_IDLE;
	}

	private void RefreshAlphaRange()
	{
		if(gridBorder == null)
		{
			// The lookup is retried every frame until a GridBorder exists; until then both ranges
			// keep their old values.
			gridBorder = GameObject.FindObjectOfType<GridBorder>();
		}

		if(gridBorder == null)
		{
			return;
		}
		Rect gridRange = gridBorder.borderRange;
		float boardScale = LevelController.Current.boardScale;

		// The inner rectangle is the border shrunk by half a cell on each side, and the outer one
		// is grown by 0.1 cell. Example: border (0,0,8,8) with boardScale 1 gives inner
		// (0.5,0.5,7,7) and outer (-0.1,-0.1,8.2,8.2).
		innerRange = new Rect(gridRange.xMin + boardScale *  (1.0f / 2.0f), 
			gridRange.yMin + boardScale * (1.0f / 2.0f), 
			gridRange.width - boardScale, 
			gridRange.height - boardScale);

		outerRange = new Rect(gridRange.xMin - boardScale * 0.1f, 
			gridRange.yMin  - boardScale * 0.1f, 
			gridRange.width + boardScale * 0.2f,
			gridRange.height + boardScale * 0.2f);
	}

	private void RefreshElementsAlpha()
	{
		// The list is built once, from the grid items present at that moment, so elements added
		// later are never faded.
		if(eleNeadChangeAlphaOutofBorder == null)
		{
			eleNeadChangeAlphaOutofBorder = new List<Element>();
			var items = LevelController.Current.currGridView.items;
			foreach(var keyValue in items)
			{
				if(keyValue.Value != null && keyValue.Value.gameObject != null 
					&& keyValue.Value is Element)
				{
					Element ele = keyValue.Value as Element;
					if(ele.element.type == ElementType.FairyDestination
						|| ele.element.type == ElementType.Lollipop)
					{
						eleNeadChangeAlphaOutofBorder.Add(ele);
					}
						
				}
			}
		}

		UpdateElementAlpha(this);

		foreach(var ele in eleNeadChangeAlphaOutofBorder)
		{
			UpdateElementAlpha(ele);
		}
	}

	private void UpdateElementAlpha(Element ele)
	{
		if(ele == null)
		{
			return;
		}

		float x = ele.transform.position.x;
		float y = ele.transform.position.y;
		Vector2 transPos = new Vector2(x, y);
		if(innerRange.Contains(transPos))
		{
			ele.anim.skeleton.A = 1f;
		}
		else
		{
			if(!outerRange.Contains(transPos))
			{
				ele.anim.skeleton.A = 0;
			}
			else
			{
				// The offset is how far the element sits past the inner edge on whichever axis is
				// further out. Example, using the ranges above: x = 7.9 gives 3.9 - 3.5 = 0.4, and
				// the fade width is 8.1 - 7.5 = 0.6, so alpha is about 0.33.
				float xOffset = Mathf.Abs(x - innerRange.center.x) - innerRange.width * 0.5f;
				float yOffset = Mathf.Abs(y - innerRange.center.y) - innerRange.height * 0.5f;
				float offset = Mathf.Max(xOffset, yOffset);
				ele.anim.skeleton.A = 1f - offset / (outerRange.xMax - innerRange.xMax);
			}
		}
	}

	public override void ShowStillAnim(bool isFirst = false)
	{
		SetState(State.Still);
	}

	public void ShowStillAnimIner()
	{
		ShowAnim(ANI_NAME_STILL, true);
	}
	//Play Idle
	public void ShowIdleAnim()
	{
		ShowAnim(ANI_NAME_IDLE);
	}
	//Play Happy
	public void ShowHappyAnim()
	{
		SoundManager.Instance.GirlFly();
		ShowAnim(ANI_NAME_HAPPY);
	}
	//Play Worried
	public void ShowWorriedAnim()
	{
		ShowAnim(ANI_NAME_WORRIED, true);
	}

	public void ShowWalkAnim()
	{
		// Left mirrors the right-walk animation with a negative x scale, and Right restores a
		// positive scale. Up and Down leave the scale as it was.
		UnityEngine.Vector3 scale = transform.localScale;

		switch(moveDir)
		{
			case RoadNodeModel.NextRoadNodeDirection.Left:
				scale.x = -Mathf.Abs(scale.x);
				transform.localScale = scale;
				ShowAnim(ANI_NAME_WALK_R, true);
			break;
			case RoadNodeModel.NextRoadNodeDirection.Up:
				ShowAnim(ANI_NAME_WALK_U, true);
			break;
			case RoadNodeModel.NextRoadNodeDirection.Right:
				scale.x = Mathf.Abs(scale.x);
				transform.localScale = scale;
				ShowAnim(ANI_NAME_WALK_R, true);
			break;
			case RoadNodeModel.NextRoadNodeDirection.Down:
				ShowAnim(ANI_NAME_WALK_D, true);
			break;
		}
	}

	//Play Portal
	public void ShowPortalAnim()
	{
		ShowAnim(ANI_NAME_PORTAL);
	}

	//play enter
	public void ShowEnterAnim()
	{
		ShowAnim(ANI_NAME_ENTER);
	}

	//Show Victory Anim
	public void ShowCheersAnim()
	{
		ShowAnim(ANI_NAME_CHEERS);
	}

	public override void OnAnimCompleteDelegate(TrackEntry entry)
	{
		// Only the one-shot states fall back to Still; looping and other states stay until
		// changed.
		switch(state)
		{
			case State.Idle:
				SetState(State.Still);
				break;
			case State.HappyRoadCleaned:
				SetState(State.Still);
				break;
		}
	}

	public void ResetAni()
	{
		
	}

	public void Walk(RoadNodeModel.NextRoadNodeDirection moveDir)
	{
		this.moveDir = moveDir;
		SetState(State.Walk);
	}

	public void ShowAnim(string animName,
		bool loop = false,
		float startTime = 0f)
	{
		if(anim == null)
		{
			return;
		}
		// If the animation name is not found, a warning is logged and the current animation keeps
		// playing.
		var animationData = _anim.Skeleton.Data.FindAnimation(animName);
		if(animationData == null)
		{
			Debug.LogWarning("Cant Find AnimName:" + animName);
			return;
		}

		_anim.loop = loop;
		// The skeleton is reset to its setup pose so bones keyed only by the old animation don't
		// keep that pose, then advanced by startTime and applied right away.
		_anim.skeleton.SetToSetupPose();
		_anim.AnimationName = animName;

		_anim.Update(startTime);
		_anim.LateUpdate();
		_anim.LateUpdate();
	}

	public void SetState(State state)
	{
		// The state is stored before dispatch, so a Still that turns into Worried through
		// TestWorried ends up recorded as Worried; None has no animation.
		this.state = state;
		switch(state)
		{
			case State.Still:
				TestWorried();
				break;
			case State.Idle:
				ShowIdleAnim();
				break;
			case State.HappyRoadCleaned:
				ShowHappyAnim();
				break;
			case State.Worried:
				ShowWorriedAnim();
				break;
			case State.Walk:
				ShowWalkAnim();
				break;
			case State.EnteringCheckPointHead:
				ShowEnterAnim();
				break;
			case State.DisapearDestination:
				ShowCheersAnim();
				break;
			case State.ExitintCheckPointTail:
				ShowPortalAnim();
				break;
		}
	}

	private void TestWorried()
	{
		if(IsWorried())
		{
			SetState(State.Worried);
		}
		else
		{
			ShowStillAnimIner();
		}
	}

	public bool TestStates(params State[] states)
	{
		// Returns true if the current state is any of the given states; an empty list gives false.
		foreach(State s in states)
		{
			if(s == state)
			{
				return true;
			}
		}
		return false;
	}
}
