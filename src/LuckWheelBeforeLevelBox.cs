/*
 * Runs a prize wheel popup shown before a level. When it opens, it resets the Go button, the lamps
 * and the highlight frames, and loads each slot's icon from OpenWheelConfig. Pressing Go while in
 * the Init state picks a slot by config weight, turns it into a target angle and spins the wheel
 * with DOTween. Meanwhile Update lights lamp groups from the wheel's live rotation and pulses the
 * button. After the spin, the chosen slot is highlighted, its start-bomb awards are expanded into
 * a prop-count map and the popup closes with OK; the map reaches the level controller once the
 * hide effect finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuabeRex.Actions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LuckWheelBeforeLevelBox : PopupPanel
{
	/// <summary>
	/// Init is the default value, so a fresh panel starts there; the shown code only ever moves it
	/// to Rolling.
	/// </summary>
	public enum LuckWheelState
	{
		Init,
		Rolling,
		Stoping,
		ShowReward,
		GainReawrd
	}

	[SerializeField]
	private AnimationCurve _energyShowCurve;

	private OpenWheelConfigItem _currentAwardItem;

	public Text _titleText;

	public Transform _wheelTran;

	public Button _playBtn;

	public GameObject _playBtnObj;

	public Image[] _awardIcon;

	public GameObject[] _selectBk;

	public GameObject[] _lightFlash;

	private Image[] _lightFlashImages;

	public AnimationCurve _lightFlashEffectCurve;

	public GameObject _playLightBk;

	public GameObject _playGrayBk;

	public GameObject _btnEffect;

	public Image _playBtBk;

	public GameObject _goBtnTextObj;

	public Text _goBtnLightText;

	public Text _goBtnGrayText;

	public AnimationCurve _downSpeedCurve;

	public AnimationCurve _playBtnCurveX;

	public AnimationCurve _playBtnCurveY;

	private bool _showPlayBtnEffect;

	/// <summary>
	/// Length of one button pulse cycle in seconds; Update wraps the timer back to zero after this.
	/// </summary>
	private float _playEffectTime = 2f;

	private float _playEffectLastTime;

	private float _playFlashLightLastTime;

	/// <summary>
	/// Divides the 360-degree range in GetLightIndexByAngle, so with 2 each lamp group spans 30
	/// degrees and the six-group pattern repeats twice per turn.
	/// </summary>
	private float _lightSpeed = 2f;

	private bool _isShowFlashLight;

	private int _selectIndex;

	private float _delayShowRewardTime = 0.5f;

	private float rollingTime = 3f;

	/// <summary>
	/// Slice widths in degrees, indexed like the config items; they sum to 360, with the two
	/// 20-degree slices at indexes 0 and 5.
	/// </summary>
	private int[] _itemAngles = new int[10] { 20, 40, 40, 40, 40, 20, 40, 40, 40, 40 };

	/// <summary>
	/// Filled only after a spin ends, so a popup closed before spinning leaves it null and hands
	/// nothing to the level.
	/// </summary>
	private Dictionary<StartPropType, int> _bombAwards;

	private LuckWheelState _currentWheelState;

	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		UpdateView();
		SetFlashLightVisible(false);
		HideSelectBk();
		InitAwards();
		_lightFlashImages = new Image[_lightFlash.Length];
		for (int i = 0; i < _lightFlash.Length; i++)
		{
			_lightFlashImages[i] = _lightFlash[i].GetComponent<Image>();
		}
		// Draw step 0 marks the popup opening; before any spin _selectIndex is 0, so slot 1 is
		// reported.
		if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Circus)
		{
			Tracker.Instance.TrackRabbitDraw(0, _selectIndex + 1);
		}
		else if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Halloween)
		{
			Tracker.Instance.TrackHallowmasDraw(0, _selectIndex + 1);
		}
	}

	protected override void OnHideEffectDone()
	{
		base.OnHideEffectDone();
		// Runs after the hide effect, so any start props won on the wheel are applied only once
		// the popup has gone.
		if (_bombAwards != null && _bombAwards.Count != 0)
		{
			LevelController.Current.ReplaceStartProps(_bombAwards, true);
		}
	}

	private IEnumerator PlayTitleShowAnim()
	{
		float _flyTime = 0.8f;
		float _startScale = 0f;
		float _startScale2 = 0.44f;
		float _endScale = 0.64f;
		// The title drops from y=660 to 0 over 0.8-0.44=0.36 s. At the same time, X scales 1.03,
		// 0.97, 1 and Y scales 0.9, 1.1, 1 over 0.44, 0.2 and 0.16 s, ending together at 0.8 s.
		_titleText.transform.localPosition = new Vector3(0f, 660f, 0f);
		_titleText.transform.DOLocalMoveY(0f, _flyTime - _startScale2).SetEase(_energyShowCurve);
		yield return new WaitForSeconds(_startScale);
		_titleText.transform.DOScaleX(1.03f, _startScale2 - _startScale).SetEase(Ease.Linear).OnComplete(delegate
		{
			_titleText.transform.DOScaleX(0.97f, _endScale - _startScale2).SetEase(Ease.Linear)
				.OnComplete(delegate
				{
					_titleText.transform.DOScaleX(1f, _flyTime - _endScale).SetEase(Ease.Linear);
				});
		});
		_titleText.transform.DOScaleY(0.9f, _startScale2 - _startScale).SetEase(Ease.Linear).OnComplete(delegate
		{
			_titleText.transform.DOScaleY(1.1f, _endScale - _startScale2).SetEase(Ease.Linear)
				.OnComplete(delegate
				{
					_titleText.transform.DOScaleY(1f, _flyTime - _endScale).SetEase(Ease.Linear);
				});
		});
	}

	private void SetState(LuckWheelState state)
	{
		// Setting the same state again does nothing; otherwise the state is only stored, for
		// OnPlay to read.
		if (state != _currentWheelState)
		{
			_currentWheelState = state;
			switch (state)
			{
			case LuckWheelState.Rolling:
				break;
			case LuckWheelState.ShowReward:
				break;
			}
		}
	}

	private void Update()
	{
		if (_showPlayBtnEffect)
		{
			_playEffectLastTime += Time.deltaTime;
			if (_playEffectLastTime > _playEffectTime)
			{
				_playEffectLastTime = 0f;
			}
			// t runs from 0 to 1 each cycle and samples the two curves to give a
			// squash-and-stretch scale.
			float t = _playEffectLastTime / _playEffectTime;
			_playBtnObj.transform.localScale = new Vector3(_playBtnCurveX.Evaluate(t), _playBtnCurveY.Evaluate(t), 1f);
		}
		if (_isShowFlashLight)
		{
			_playFlashLightLastTime += Time.deltaTime;
			float z = _wheelTran.transform.localEulerAngles.z;
			// localEulerAngles.z is in 0..360, so the input is 20..380. For example, z=200 gives
			// 220, which reduces to 40 and lights group 4.
			int lightIndexByAngle = GetLightIndexByAngle(z + 20f);
			ShowFlashLightByIndex(lightIndexByAngle);
		}
	}

	private int GetLightIndexByAngle(float angle)
	{
		// Each threshold is a 30-degree band, and the index falls from 5 to 0 as the angle grows.
		// Angles of 180 or more are reduced by 180 and tested again.
		if (angle < 60f / _lightSpeed)
		{
			return 5;
		}
		if (angle < 120f / _lightSpeed)
		{
			return 4;
		}
		if (angle < 180f / _lightSpeed)
		{
			return 3;
		}
		if (angle < 240f / _lightSpeed)
		{
			return 2;
		}
		if (angle < 300f / _lightSpeed)
		{
			return 1;
		}
		if (angle < 360f / _lightSpeed)
		{
			return 0;
		}
		if (angle < 0f)
		{
			return GetLightIndexByAngle(angle + 360f);
		}
		return GetLightIndexByAngle(angle - 360f / _lightSpeed);
	}

	private void InitAwards()
	{
		// If the icon or frame counts don't match the config, it returns and leaves the icons as
		// authored in the scene.
		if (_awardIcon.Length != OpenWheelConfig.Instance.items.Count || _selectBk.Length != OpenWheelConfig.Instance.items.Count)
		{
			return;
		}
		for (int i = 0; i < _awardIcon.Length; i++)
		{
			if (OpenWheelConfig.Instance.items[i].awards.Count != 0)
			{
				SystemAwardItem systemAwardItem = OpenWheelConfig.Instance.items[i].awards[0];
				// Only the first award of a slot sets its icon; slots with no awards keep their
				// existing sprite but are still resized.
				_awardIcon[i].sprite = AssetUtility.GetSystemAwardSprite(systemAwardItem);
			}
			_awardIcon[i].SetNativeSize();
			_selectBk[i].SetActive(false);
		}
	}

	public override bool CanEscape()
	{
		if (!base.CanEscape())
		{
			return false;
		}
		return true;
	}

	public void OnClose()
	{
		PopupPanelManager.Current.HideLuckWheelBeforeLevelBox(this, PopupPanelCloseType.Close);
	}

	public void OnPlay()
	{
		// Only Init starts a spin; once Rolling is set, further presses do nothing.
		switch (_currentWheelState)
		{
		case LuckWheelState.Init:
			OnClickGo();
			break;
		case LuckWheelState.Rolling:
			break;
		}
	}

	private void OnClickGo()
	{
		GrayPlayBtn();
		float wheelAngle = GetWheelAngle(out _currentAwardItem, out _selectIndex);
		DebugEx.Log("YYP", "Angle : " + wheelAngle + ", randomIndex : " + _currentAwardItem.key, Color.green);
		// The target is an absolute rotation of three full clockwise turns plus the slice angle.
		// FastBeyond360 makes DOTween actually spin past 360 instead of taking the shortest path,
		// and _downSpeedCurve shapes the slowdown.
		_wheelTran.DOLocalRotate(new Vector3(0f, 0f, -1080f - wheelAngle), rollingTime, RotateMode.FastBeyond360).SetEase(_downSpeedCurve).OnComplete(delegate
		{
			_selectBk[_selectIndex].SetActive(true);
			StartCoroutine(DelayShowReward(_selectIndex));
			SetFlashLightVisible(false);
		});
		ShowFlashLight();
		SetState(LuckWheelState.Rolling);
		SetPlayBtnEffect(false);
		GameManager.Instance.User.luckWheelModelData.TrackPlayWheel();
		if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Circus)
		{
			Tracker.Instance.TrackRabbitDraw(1, _selectIndex + 1);
		}
		else if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Halloween)
		{
			Tracker.Instance.TrackHallowmasDraw(1, _selectIndex + 1);
		}
	}

	private IEnumerator DelayShowReward(int index)
	{
		yield return new WaitForSeconds(_delayShowRewardTime);
		_bombAwards = new Dictionary<StartPropType, int>();
		// Only StartBomb awards are expanded; each refers by subType to a StartBombConfig entry
		// whose awards give a prop type and count. Dictionary.Add throws if two entries name the
		// same prop type.
		for (int i = 0; i < _currentAwardItem.awards.Count; i++)
		{
			if (_currentAwardItem.awards[i].type == SysteItemType.StartBomb)
			{
				StartBombConfigItem startBombConfigItem = StartBombConfig.Instance.items[_currentAwardItem.awards[i].subType];
				for (int j = 0; j < startBombConfigItem.awards.Count; j++)
				{
					_bombAwards.Add((StartPropType)startBombConfigItem.awards[j].subType, startBombConfigItem.awards[j].num);
				}
			}
		}
		if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Circus)
		{
			Tracker.Instance.TrackRabbitDraw(2, _selectIndex + 1);
		}
		else if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Halloween)
		{
			Tracker.Instance.TrackHallowmasDraw(2, _selectIndex + 1);
		}
		// Closing with OK leads to OnHideEffectDone, which passes _bombAwards on.
		PopupPanelManager.Current.HideLuckWheelBeforeLevelBox(this, PopupPanelCloseType.OK);
	}

	private void UpdateView()
	{
		_goBtnLightText.text = LangConfig.Current.GetLangByKey("add5Roulette.go.button");
		_goBtnGrayText.text = LangConfig.Current.GetLangByKey("add5Roulette.go.button");
		LightPlayBtn();
		_goBtnTextObj.SetActive(true);
		SetPlayBtnEffect(true);
	}

	private void disableButtons()
	{
		DisablePlayBtn();
	}

	private void enableButtons()
	{
		EnablePlayBtn();
	}

	private void EnablePlayBtn()
	{
		// The bool cast is Unity's destroyed-or-missing object check.
		if ((bool)_playBtn)
		{
			// Switching the first persistent listener between RuntimeOnly and Off turns the
			// inspector-wired click handler on or off, along with the component itself.
			_playBtn.onClick.SetPersistentListenerState(0, UnityEventCallState.RuntimeOnly);
			_playBtn.enabled = true;
			_playBtn.interactable = true;
		}
	}

	private void DisablePlayBtn()
	{
		_playBtn.onClick.SetPersistentListenerState(0, UnityEventCallState.Off);
		_playBtn.enabled = false;
		_playBtn.interactable = false;
	}

	private void GrayPlayBtn()
	{
		DisablePlayBtn();
		// Copies the sprite from the gray background object instead of holding a separate sprite
		// reference.
		_playBtBk.sprite = _playGrayBk.GetComponent<Image>().sprite;
		_playBtBk.raycastTarget = false;
		_goBtnGrayText.gameObject.SetActive(true);
		_goBtnLightText.gameObject.SetActive(false);
		_btnEffect.SetActive(false);
	}

	private void LightPlayBtn()
	{
		EnablePlayBtn();
		_playBtBk.raycastTarget = true;
		_playBtBk.sprite = _playLightBk.GetComponent<Image>().sprite;
		_goBtnGrayText.gameObject.SetActive(false);
		_goBtnLightText.gameObject.SetActive(true);
		_btnEffect.SetActive(true);
	}

	private void ShowFlashLight()
	{
		_isShowFlashLight = true;
	}

	private void ShowFlashLightByIndex(int index)
	{
		int groupSize = 6;
		int num = _lightFlash.Length;
		// Lamps are grouped by index modulo 6, so with 12 lamps an index of 2 lights lamps 2 and 8
		// and turns off every other lamp.
		_playFlashLightLastTime = 0f;
		for (int i = 0; i < num; i++)
		{
			if (i % groupSize == index)
			{
				_lightFlash[i].SetActive(true);
			}
			else
			{
				_lightFlash[i].SetActive(false);
			}
		}
	}

	private void SetFlashLightVisible(bool isVisible)
	{
		for (int i = 0; i < _lightFlash.Length; i++)
		{
			_lightFlash[i].SetActive(isVisible);
		}
		// Lamp updates in Update stop here even when isVisible is true; only ShowFlashLight
		// restarts them.
		_isShowFlashLight = false;
	}

	private void HideSelectBk()
	{
		for (int i = 0; i < _selectBk.Length; i++)
		{
			_selectBk[i].SetActive(false);
		}
	}

	private void SetPlayBtnEffect(bool isShow)
	{
		_showPlayBtnEffect = isShow;
		// Resets the scale and timer so that stopping the pulse leaves the button at normal size,
		// and restarting it begins a fresh cycle.
		_playBtnObj.transform.localScale = Vector3.one;
		_playEffectLastTime = 0f;
	}

	private float GetWheelAngle(out OpenWheelConfigItem awardItem, out int randowmIndex)
	{
		int count = OpenWheelConfig.Instance.items.Count;
		int num = 0;
		randowmIndex = 0;
		awardItem = null;
		int weight = 0;
		for (int i = 0; i < count; i++)
		{
			int weights = OpenWheelConfig.Instance.items[i].Weights;
			num += weights;
		}
		// Weighted pick: with weights 10, 30 and 60 and a roll of 35, subtracting leaves 25 and
		// then -5, so index 1 is chosen. If the roll is never used up, the last item stays
		// selected.
		int num2 = MTRandom.GetRandomInt(1, num);
		for (int j = 0; j < count; j++)
		{
			randowmIndex = j;
			awardItem = OpenWheelConfig.Instance.items[j];
			weight = OpenWheelConfig.Instance.items[j].Weights;
			num2 -= weight;
			if (num2 <= 0)
			{
				break;
			}
		}
		return GetWheelAngleBy(randowmIndex);
	}

	private float GetWheelAngleBy(int index)
	{
		// An index with no slice width logs an error and aims at angle 0.
		if (index >= _itemAngles.Length)
		{
			Debug.LogError("The Index is Error, index : " + index);
			return 0f;
		}
		float num = 0f;
		for (int i = 0; i < index; i++)
		{
			num += (float)_itemAngles[i];
		}
		// The jitter half-width scales with slice width: ±5 degrees for a 40-degree slice and ±2.5
		// for a 20-degree one. Index 0 therefore aims at 0+10-3.5=6.5, landing between 4 and 9.
		float num2 = 5f * (float)_itemAngles[index] / 40f;
		// Aim at the slice centre, shifted back 7 degrees per 40 degrees of slice width, then jitter
		// by up to 5 per 40 degrees either way. For index 2 the slice starts at 20+40=60, so the
		// result is 60+20-7=73, giving 68 to 78.
		float num3 = num + (float)_itemAngles[index] * 0.5f - 7f * (float)_itemAngles[index] / 40f;
		return num3 + MTRandom.GetRandomFloat(0f - num2, num2);
	}
}
