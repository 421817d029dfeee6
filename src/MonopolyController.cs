/*
 * Runs the board-game screen. It turns the player's clicks into dice rolls, piece movement and
 * reward pickups, and keeps a DisplayState so that input is ignored while animations play. Game
 * data is read from and changed through GameManager.Instance.User.monopolyModel, and every
 * animation is delegated to _view. A roll follows this path: OnClickDice, then ExectDiceAnim, then
 * the _view.MoveFairy callbacks, then OnMoveEnd, which branches on the landed chess type. Most
 * branches end in view callbacks that set the state to Still, Level, Prison or WaitGainAward.
 * OnClickGetAward returns WaitGainAward to Still.
 */
using DG.Tweening;
using QuabeRex;
using QuabeRex.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MonopolyController : MonoBehaviour {
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Instance is null before the component wakes and
	/// after it is destroyed.
	/// </summary>
	private static MonopolyController _instance = null;

	/// <summary>
	/// Only Still, Level and Prison accept input (see CanOperate); the other values mark animations
	/// in progress.
	/// </summary>
	public enum DisplayState
	{
		Still,
		PlayDice,
		Moving,
		Level,
		Prison,
		PlayEffect,
		WaitGainAward
	}

	private DisplayState _currentDisplayState;

	[SerializeField]
	private MonopolyView _view;
	/// <summary>
	/// Material count captured just before a roll, so GainMaterial can work out the gain and the
	/// half-cake and full-cake thresholds from the values before the roll.
	/// </summary>
	private int _lastMaterialNum;
	/// <summary>
	/// Material needed for the current cake, captured before the roll together with
	/// _lastMaterialNum.
	/// </summary>
	private int _lastCakeNeedMaterialNum;
	private List<SystemAwardItem> _currentAwardList;

	/// <summary>
	/// Seconds spent idle in Still with dice left; after diceFingerCD seconds the finger hint is
	/// shown and the count restarts from zero.
	/// </summary>
	private float _diceFingerCDTimer = 0;
	private const float diceFingerCD = 30;

	public int testDiceNum = 3;

	public static AdConfig adConfig { get { return AdManager.Instance.GetAdConfig(AdSlot.rewardVideoGetDice); } }

	/// <summary>
	/// The dice animation lasts this long in total; the stop sound plays 0.5 s before it ends.
	/// </summary>
	private float _diceAnimTime = 1.8f;
	private float _diceHideTime = 0.5f;
	private float _showNewTipsTime = 3f;
	private float _newTipShowAnimTime = 0.5f;
	private float _newTipHideAnimTime = 0.5f;
	public static MonopolyController Instance
	{
		get
		{
			return _instance;
		}
	}
	public DisplayState currentDisplayState
	{
		get { return _currentDisplayState; }
		// Every transition hides the dice tip, and only Still shows it again. The fairy's
		// animation and visibility follow the new state.
		set {
			_view.SetDiceTipVisiable(false);
			_currentDisplayState = value;
			switch (_currentDisplayState)
			{
				case DisplayState.Level:
					_view.SetFairyAnimState(MonopolyMonsterState.worried.ToString(), true);
					break;
				case DisplayState.Prison:
					_view.SetFairyVisiable(false);
					break;
				case DisplayState.Still:
					_view.SetFairyAnimState(MonopolyMonsterState.still.ToString(), true);
					_view.SetDiceTipVisiable(true);
					break;
			}
		}
	}

	/// <summary>
	/// Level, Prison and Still are the resting states; OnClickAddEnergy and OnClose do nothing in
	/// any other state.
	/// </summary>
	bool CanOperate {
		get {
			return currentDisplayState == DisplayState.Level ||
				currentDisplayState == DisplayState.Prison || 
				currentDisplayState == DisplayState.Still;
		}
	}

	void Awake()
	{
		_instance = this;

	}

	void OnDestroy()
	{
		_instance = null;
	}

	void Update()
	{
		// The hint timer only runs while idle and the model still has dice, so a player with no
		// dice never gets the dice hint.
		if (currentDisplayState == DisplayState.Still && GameManager.Instance.User.monopolyModel.GetHP() != 0)
		{
			_diceFingerCDTimer += Time.deltaTime;
			if (_diceFingerCDTimer >= diceFingerCD)
			{
				_view.SetFingerVisiable(true);
				_diceFingerCDTimer = 0;
			}
		}
	}

	void ResetFingerCDTimer()
	{
		_view.SetFingerVisiable(false);
		_diceFingerCDTimer = 0;
	}

	/// <summary>
	/// Besides showing the view, this sets the model's isInMonopolyUI flag. Opening rebuilds the
	/// board; closing records the quit event.
	/// </summary>
	public void SetUIActive(bool isActive, bool isFromEntry)
	{
		if( null != _view)
		{
			_view.gameObject.SetActive(isActive);
		}
		GameManager.Instance.User.monopolyModel.isInMonopolyUI = isActive;
		if (isActive)
		{
			OnUIOpen(isFromEntry);
		}
		else
		{
			TrackEnteryOrQuitUI(false);
		}

	}

	/// <summary>
	/// Rebuilds the board from the model's state. Level shows the energy bar, Prison loops the
	/// prison animation, and any other state falls back to Still.
	/// </summary>
	private void OnUIOpen(bool isFromEntry)
	{
		_view.InitChesses();
		ResetFingerCDTimer();

		_view.SetGetAwardBtnVisiable(false);
		_view.SetFairyVisiable(true);

		
		var model = GameManager.Instance.User.monopolyModel;
		switch(model.CurrentState)
		{
			case MonopolyDataModel.MonopolyState.Level:
				currentDisplayState = DisplayState.Level;
				_view.SetEnergyBarVisiable(true);
				break;
			case MonopolyDataModel.MonopolyState.Prison:
				currentDisplayState = DisplayState.Prison;
				_view.SetPrisonChessAnim("baomihua_xunhuan", true);
				_view.SetEnergyBarVisiable(false);
				break;
			default:
				currentDisplayState = DisplayState.Still;
				_view.SetEnergyBarVisiable(false);
				break;
		}
		_view.LightChess(model.Pos, 0.8f);
		_view.SetFairyPos(model.Pos);
		UpdateDisplay();

		UpdateMaterialNum(model.MaterialNum, model.CurrentCakeNeedMaterialNum, false);

		if(model.IsNew)
		{
			StartCoroutine(PlayNewEffect());
		}
		else
		{
			// The cake icon goes to stage 2 once the material reaches half of what is needed. For
			// example, 5 of 10 gives 5*2=10>=10, so stage 2; 4 of 10 gives 8<10, so stage 1.
			if(model.MaterialNum * 2 >= model.CurrentCakeNeedMaterialNum)
			{
				_view.SetCakeIconState(2, model.GetCurrentCakeIconIndex(false), false);
			}
			else
			{
				_view.SetCakeIconState(1, model.GetCurrentCakeIconIndex(false), false);
			}

			// The level-complete effect is skipped for a new player, because that path plays the
			// intro instead.
			if(model.NeedPlayLevelCompleteEffect)
			{
				PlayCompleteEffect();
			}
		}

		if (isFromEntry)
		{
			TrackEnteryOrQuitUI(true);
		}

		_view.SetFingerVisiable(false);
	}

	public void UpdateDisplay()
	{
		_view.UpdateChesses();
	}



	public void UpdateMaterialNum(int material, int cakeNeedMaterial, bool needPlayAnim)
	{
		_view.UpdateMaterialNum(material, cakeNeedMaterial, needPlayAnim);
	}

	public void PlayNewTutorial()
	{
	}

	/// <summary>
	/// Entering a level costs 1 energy and is recorded as UseEnergy; with no energy the energy
	/// purchase box opens instead.
	/// </summary>
	public void OnClickGotoLevel()
	{
		if(currentDisplayState != DisplayState.Level)
		{
			return;
		}
		ResetFingerCDTimer();
		var user = GameManager.Instance.User;
		if (user.EnergyStatus.Energy > 0)
		{
			user.EnergyStatus.ReduceEnergy(1);
			user.GetRecord(ActionType.UseEnergy, 0).IncCountVariation(1, true);
			GameManager.Instance.EvtelorHelper.StartLevel(GameManager.Instance.User.monopolyModel.CurrentRandomLevel);
			GameManager.Instance.GotoLevelScene(GameManager.Instance.User.monopolyModel.CurrentRandomLevel, LevelLaunchSource.Monopoly);
		}
		else
		{
			PopupPanelManager.Current.ShowEnergyBox(new EnergyBoxInfo(null), PopupPanelWayType.Normal);
		}
	}

	/// <summary>
	/// The checks run in order: Level goes to the level, no dice opens the dice energy box, Prison
	/// rolls to escape, and only Still starts a normal roll.
	/// </summary>
	public void OnClickDice()
	{

		DebugEx.Log("YYP", "current displayState : " + currentDisplayState.ToString(), Color.green);
		if (currentDisplayState == DisplayState.Level)
		{
			OnClickGotoLevel();
			return;
		}
		if(GameManager.Instance.User.monopolyModel.GetHP() == 0)
		{
			OnClickAddEnergy();
			return;
		}

		if(currentDisplayState == DisplayState.Prison)
		{
			OnClickSkipDice();
			return;
		}
		if (currentDisplayState != DisplayState.Still)
		{
			return;
		}

		ResetFingerCDTimer();


		StartCoroutine(ExectDiceAnim());

	}

	/// <summary>
	/// Valid only while a gift or cake award is waiting. After the collect effect and the dice
	/// coming back in, the state returns to Still.
	/// </summary>
	public void OnClickGetAward()
	{
		if(currentDisplayState != DisplayState.WaitGainAward)
		{
			return;
		}
		currentDisplayState = DisplayState.PlayEffect;
		ResetFingerCDTimer();

		_view.SetGetAwardBtnVisiable(false);
		_view.PlayGainRewardEffect(_currentAwardList, () =>
		{
			_view.SetAwardStateDisplay(false);
			_view.PlayDiceComeinAnim(()=>
			{
				if(GameManager.Instance.User.monopolyModel.GetHP() == 0)
				{
					_view.UpdateGrayDiceDisplay();
				}
				currentDisplayState = DisplayState.Still;
			});
		});
	}

	public void OnClickAddEnergy()
	{
		if (CanOperate)
		{
			PopupPanelManager.Current.ShowMonopolyEnergyBox();
		}
	}

	/// <summary>
	/// In WaitGainAward the UI is hidden directly; the method then returns, because WaitGainAward
	/// is not an operable state.
	/// </summary>
	public void OnClose()
	{
		if(currentDisplayState == DisplayState.WaitGainAward)
		{
			SetUIActive(false, false);
		}
		if (!CanOperate)
		{
			return;
		}
		MapController.current.SetMonopolyUIActive(false, false);
		TrackEnteryOrQuitUI(false);
	}

	/// <summary>
	/// Sends the enter or quit tracking event. IsUnobtainedLevel is false only when the model is in
	/// Level or Prison. The position type comes from the chess type under the piece, and the loop
	/// is reported counting from 1.
	/// </summary>
	void TrackEnteryOrQuitUI(bool isOpen)
	{
		TrackMonopolyPosType trackMonopolyPosType = TrackMonopolyPosType.Normal;
		bool IsUnobtainedLevel = true;
		switch(GameManager.Instance.User.monopolyModel.CurrentState)
		{
			case MonopolyDataModel.MonopolyState.Level:
			case MonopolyDataModel.MonopolyState.Prison:
				IsUnobtainedLevel = false;
				break;
			default:
				IsUnobtainedLevel = true;
				break;
		}
		MonopolyDataModel.ChessType chessType = MonoPolyFigConfig.Instance.items[GameManager.Instance.User.monopolyModel.Pos].type;
		if (chessType == MonopolyDataModel.ChessType.level)
		{
			trackMonopolyPosType = TrackMonopolyPosType.Level;
		}
		else if(chessType == MonopolyDataModel.ChessType.popcornBox)
		{
			trackMonopolyPosType = TrackMonopolyPosType.Prison;
		}
		else
		{
			trackMonopolyPosType = TrackMonopolyPosType.Normal;
		}
		MonopolyDataModel dataModel = GameManager.Instance.User.monopolyModel;
		if(isOpen)
		{
			// Opening resets the per-visit dice count and start time; the quit event later reports
			// both.
			Tracker.Instance.TrackEnterzZllionaire(dataModel.ActivityID, dataModel.CurrentLoop + 1, trackMonopolyPosType, IsUnobtainedLevel, dataModel.GetHP(), GameManager.Instance.User.EnergyStatus.Energy);
			dataModel.thisTimeUseDiceNum = 0;
			dataModel.thisTimeEnterUIStartTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
			SoundManager.Instance.WindowOpen();
		}
		else
		{
			// Visit length in seconds, measured from the timestamp stored when the UI opened.
			long usedTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds) - dataModel.thisTimeEnterUIStartTime;
			Tracker.Instance.TrackQuitZillionaire(dataModel.ActivityID, dataModel.CurrentLoop + 1, trackMonopolyPosType, IsUnobtainedLevel, dataModel.GetHP(), dataModel.thisTimeUseDiceNum, GameManager.Instance.User.EnergyStatus.Energy,
				usedTime, dataModel.CurrentRandomDiceGroupID);
			SoundManager.Instance.WindowClose();
		}
	}

	/// <summary>
	/// Rolls through the model and animates the result. A step of 0 ends the coroutine with the
	/// state left at Still.
	/// </summary>
	IEnumerator ExectDiceAnim()
	{
		int lastCurrentPos = GameManager.Instance.User.monopolyModel.Pos;
		_lastMaterialNum = GameManager.Instance.User.monopolyModel.MaterialNum;
		_lastCakeNeedMaterialNum = GameManager.Instance.User.monopolyModel.CurrentCakeNeedMaterialNum;

		int randStep = GameManager.Instance.User.monopolyModel.GetRandomStep();
		_view.UpdateDiceNum();
		if (randStep == 0)
		{
			yield break;
		}
		// The board has 16 squares, so the target wraps: from 14 with a roll of 3 gives 17, which
		// becomes 1.
		int moveToPos = randStep + lastCurrentPos;
		if (moveToPos >= 16)
		{
			moveToPos -= 16;
		}

		int currentPos = GameManager.Instance.User.monopolyModel.Pos;
		bool needFlyToPrison = false;
		// The model's Pos is read after GetRandomStep. If it differs from the square the roll
		// reaches, the piece lands there and then flies on to the prison.
		if (moveToPos != currentPos)
		{
			needFlyToPrison = true;
		}

		SoundManager.Instance.MonopolyDiceUp();
		_view.PlayDiceAnim(randStep);
		currentDisplayState = DisplayState.PlayDice;
		float diceSoundTime = 0.5f;
		// Waits 1.3 s, plays the stop sound, then waits the remaining 0.5 s so the sound lines up
		// with the end of the dice animation.
		yield return new WaitForSeconds(_diceAnimTime - diceSoundTime);
		SoundManager.Instance.MonopolyDiceStop();

		yield return new WaitForSeconds(diceSoundTime);

		if(GameManager.Instance.User.monopolyModel.GetHP() == 0)
		{
			_view.UpdateGrayDiceDisplay();
		}

		// Passing the start square is animated in two legs, with a refresh at square 0 between
		// them. For example, 14 to 1 moves 14 to 0, then 0 to 1. Landing exactly on 0 uses the
		// single direct move.
		if (moveToPos < lastCurrentPos && moveToPos != 0)
		{
			currentDisplayState = DisplayState.Moving;
			_view.MoveFairy(lastCurrentPos, 0, () =>
			{
				UpdateDisplay();
				_view.MoveFairy(0, moveToPos, () =>
				{
					if (needFlyToPrison)
					{
						_view.MoveToPrison(() =>
						{
							OnMoveEnd();
						});
					}
					else
					{
						OnMoveEnd();
					}
				});
			});
		}
		else
		{
			currentDisplayState = DisplayState.Moving;
			_view.MoveFairy(lastCurrentPos, moveToPos, () =>
			{
				if (needFlyToPrison)
				{
					_view.MoveToPrison(() =>
					{
						OnMoveEnd();
					});
				}
				else
				{
					OnMoveEnd();
				}
				UpdateDisplay();
			});
		}
	}

	/// <summary>
	/// Rolling in prison spends a prison die from the model. A result of 0 means no die was
	/// available, so the energy box opens; the tracker records whether the roll was a 6.
	/// </summary>
	public void OnClickSkipDice()
	{
		if (currentDisplayState != DisplayState.Prison)
		{
			return;
		}
		ResetFingerCDTimer();
		int diceNum = GameManager.Instance.User.monopolyModel.GetPrisonDiceNum();
		_view.UpdateDiceNum();
		Tracker.Instance.TrackJailDice(GameManager.Instance.User.monopolyModel.ActivityID, diceNum == 6, GameManager.Instance.User.monopolyModel.PrisonTime);
		if (diceNum == 0)
		{
			PopupPanelManager.Current.ShowMonopolyEnergyBox();
			return;
		}
		_view.SetDiceDisplay(true);
		_view.SetPrisonTipDisplay(true);
		currentDisplayState = DisplayState.PlayDice;
		StartCoroutine(ExecSkipDiceAnim(diceNum));
	}

	/// <summary>
	/// Only a 6 frees the piece: the release animation plays, and after 1.5 s the board returns to
	/// Still. Any other roll goes back to Prison.
	/// </summary>
	IEnumerator ExecSkipDiceAnim(int randStep)
	{
		_view.PlayDiceAnim(randStep);

		SoundManager.Instance.MonopolyDiceUp();
		float diceStopSoundTime = 0.5f;
		yield return new WaitForSeconds(_diceAnimTime - diceStopSoundTime);
		SoundManager.Instance.MonopolyDiceStop();
		yield return new WaitForSeconds(diceStopSoundTime);

		if(GameManager.Instance.User.monopolyModel.GetHP() == 0)
		{
			_view.UpdateGrayDiceDisplay();
		}

		if (randStep == 6)
		{
			_view.PlayOutPrisonTipAnim(null);
			_view.SetPrisonChessAnim("baomihua_jiejiu", false);
			yield return new WaitForSeconds(1.5f);
			currentDisplayState = DisplayState.Still;
			yield return new WaitForFixedUpdate();
			_view.SetFairyVisiable(true);
			_view.SetPrisonChessAnim("baomihua_huxi", true);
			_view.SetFairyAnimState(MonopolyMonsterState.still.ToString(), true);
			UpdateDisplay();
			_view.SetPrisonTipDisplay(false);
			_view.UpdateGrayDiceDisplay();
		}else
		{
			currentDisplayState = DisplayState.Prison;
		}
	}

	/// <summary>
	/// Acts on the square the model reports after a move. An out-of-range position is logged and
	/// the method returns without changing the state.
	/// </summary>
	void OnMoveEnd()
	{
		int currentPos = GameManager.Instance.User.monopolyModel.Pos;
		if (currentPos < 0 || currentPos >= MonoPolyFigConfig.Instance.items.Count)
		{
			DebugEx.Log("YYP", "currentPos is error!  MonoPolyFigConfig.Instance.items.count : " + MonoPolyFigConfig.Instance.items.Count + ", currentPos : " + currentPos, Color.red);
			return;
		}
		MonoPolyFigConfigItem figConfigItem = MonoPolyFigConfig.Instance.items[currentPos];
		switch (figConfigItem.type)
		{
			case MonopolyDataModel.ChessType.go:
				currentDisplayState = DisplayState.Still;
				_view.SetFairyAnimState(MonopolyMonsterState.still.ToString(), true);
				break;
			case MonopolyDataModel.ChessType.material1:
				StartCoroutine(PlayHappyAnim());
				GainMaterial();
				break;
			case MonopolyDataModel.ChessType.material2:
				StartCoroutine(PlayHappyAnim());
				GainMaterial();
				break;
			// Both popcorn squares send the piece to prison; the state becomes Prison when the
			// prison animation finishes.
			case MonopolyDataModel.ChessType.popcornBox:
				currentDisplayState = DisplayState.PlayEffect;
				PutInPrison();
				break;
			case MonopolyDataModel.ChessType.level:
				currentDisplayState = DisplayState.PlayEffect;
				StartCoroutine(PlayFightingAnim());
				_view.PlayHideDiceAnim(_diceHideTime);
				_view.PlayShowEnergyBarAnim();
				_view.PlayShowLevelIconAnim(() =>
				{
					currentDisplayState = DisplayState.Level;
				});
				break;
			case MonopolyDataModel.ChessType.gift:
				currentDisplayState = DisplayState.PlayEffect;
				StartCoroutine(PlayHappyAnim());
				_view.PlayHideDiceAnim(_diceHideTime);
				_currentAwardList = GameManager.Instance.User.monopolyModel.currentChessAwards;
				_view.PlayShowGiftStateAnim(()=>
				{
					currentDisplayState = DisplayState.WaitGainAward;
				}, _currentAwardList);
				break;
			case MonopolyDataModel.ChessType.popcornBomb:
				currentDisplayState = DisplayState.PlayEffect;
				PutInPrison();
				break;
			case MonopolyDataModel.ChessType.dice:
				currentDisplayState = DisplayState.PlayEffect;
				StartCoroutine(PlayHappyAnim());
				// After the dice animation, a pending free die is granted once and its flag is
				// cleared, so it cannot be granted twice.
				_view.PlayShowDiceStateAnim(GameManager.Instance.User.monopolyModel.Pos, () =>
				{
					currentDisplayState = DisplayState.Still;
					if(GameManager.Instance.User.monopolyModel.HasFreeDice)
					{
						GameManager.Instance.User.monopolyModel.AddHP(TrackMonopolyDiceGainSource.Chess, false);
						GameManager.Instance.User.monopolyModel.HasFreeDice = false;
						_view.UpdateDiceNum();
					}
				});
				break;
		}
	}

	IEnumerator PlayHappyAnim()
	{
		_view.SetFairyAnimState(MonopolyMonsterState.happy.ToString(), false);
		yield return new WaitForSeconds(1f);
		_view.SetFairyAnimState(MonopolyMonsterState.still.ToString(), true);
	}

	IEnumerator PlayFightingAnim()
	{
		_view.SetFairyAnimState("baomihua_fighting", false);
		yield return new WaitForSeconds(1f);
		_view.SetFairyAnimState(MonopolyMonsterState.worried.ToString(), true);
	}

	public void PutInPrison()
	{
		_view.PlayShowPrisonStateAnim(()=>
		{
			currentDisplayState = DisplayState.Prison;
		});
	}

	/// <summary>
	/// The gain grows with each loop, as result + CurrentLoop * monopolyIncrease. For example,
	/// result 10 at loop 2 with an increase of 5 gives 20.
	/// </summary>
	public void GainMaterial()
	{
		currentDisplayState = DisplayState.PlayEffect;
		MonoPolyFigConfigItem config = MonoPolyFigConfig.Instance.items[GameManager.Instance.User.monopolyModel.Pos];
		int chessMaterial = config.result + GameManager.Instance.User.monopolyModel.CurrentLoop * MonopolyCommonConfig.monopolyIncrease;
		bool needGainAward = false;
		// The cake is finished when the pre-roll count plus the gain reaches the need. For
		// example, 30 + 20 >= 50 gives the award.
		if(_lastCakeNeedMaterialNum <= _lastMaterialNum + chessMaterial)
		{
			needGainAward = true;
		}

		_view.PlayCollectMaterialEffect(GameManager.Instance.User.monopolyModel.Pos, ()=>
		{
			UpdateMaterialNum(_lastMaterialNum + chessMaterial, _lastCakeNeedMaterialNum, true);
			// The icon moves to stage 2 only when this gain crosses the halfway mark without
			// finishing the cake. For example, with a need of 50, 20 to 30 crosses it (40<50, then
			// 60>=50).
			if(!needGainAward && _lastMaterialNum * 2 < _lastCakeNeedMaterialNum && (_lastMaterialNum + chessMaterial) * 2 >= _lastCakeNeedMaterialNum)
			{
				_view.SetCakeIconState(2, GameManager.Instance.User.monopolyModel.GetCurrentCakeIconIndex(false), true);
			}
			if (needGainAward)
			{
				_view.PlayHideDiceAnim(_diceHideTime);
				_currentAwardList = GameManager.Instance.User.monopolyModel.currentCakeAwards;
				_view.ShowCakeAward(()=>
				{					
					// Once the cake is shown, the counter is reloaded from the model, which
					// already holds the next cake's values.
					UpdateMaterialNum(GameManager.Instance.User.monopolyModel.MaterialNum, GameManager.Instance.User.monopolyModel.CurrentCakeNeedMaterialNum, true);	
					currentDisplayState = DisplayState.WaitGainAward;
				}, _currentAwardList, GameManager.Instance.User.monopolyModel.GetCurrentCakeIconIndex(true), GameManager.Instance.User.monopolyModel.GetCurrentCakeIconIndex(false));
			}
			else
			{
				currentDisplayState = DisplayState.Still;
			}
		}, chessMaterial);
	}

	/// <summary>
	/// Only waits one second and does nothing else.
	/// </summary>
	public IEnumerator GainAward()
	{
		yield return new WaitForSeconds(1);
	}

	/// <summary>
	/// Plays the first-visit intro. It saves the current display state, holds PlayEffect during the
	/// intro, and restores the saved state after the scroll light. IsNew is cleared midway, as the
	/// tip hides.
	/// </summary>
	public IEnumerator PlayNewEffect()
	{
		_view.ScaleNewTip();
		_view.SetCakeIconVisiable(false);
		DisplayState state = currentDisplayState;
		currentDisplayState = DisplayState.PlayEffect;
		_view.SetNewView();
		yield return new WaitForSeconds(1);
		_view.PlayNewTipEffect(true, _newTipShowAnimTime);
		_view.PlayNPCWelcomeAnim();
		yield return new WaitForSeconds(_showNewTipsTime);
		_view.PlayNewTipEffect(false, _newTipHideAnimTime);
		GameManager.Instance.User.monopolyModel.IsNew = false;
		yield return new WaitForSeconds(_newTipHideAnimTime);
		_view.SetCakeIconVisiable(true);
		_view.SetCakeIconState(1, GameManager.Instance.User.monopolyModel.GetCurrentCakeIconIndex(false), true);
		_view.PlayFairyFlyToGo(()=>
		{
			_view.SetDiceDisplay(true);
			_view.PlayDiceComeinAnim(()=>
			{
			});
			_view.PlayScrollLight(()=>
			{
				_view.PlayGoArrowAnim();
				currentDisplayState = state;
				_view.SetFingerVisiable(true);
			}, false);
		});
	}

	/// <summary>
	/// Saves the display state, asks the model to clear its completion flag, and restores the state
	/// once the tip animation ends.
	/// </summary>
	public void PlayCompleteEffect()
	{
		DisplayState state = currentDisplayState;
		currentDisplayState = DisplayState.PlayEffect;
		GameManager.Instance.User.monopolyModel.CompleteLevelEffect();
		_view.PlayCompleteLevelTipAnim(()=>
		{
			currentDisplayState = state;
		});
	}

}
