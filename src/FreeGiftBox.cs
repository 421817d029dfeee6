/*
 * Free gift popup that plays a timed sequence: a gift box flies in, a text panel slides in, the
 * box opens and an award pops out, and then the ad and close buttons appear. SetState starts each
 * stage's animations and sets _waitTime, and Update counts it down to move from FlyGift to
 * ShowDesc, PlayOpenBox and CanClose; a background click skips the ShowDesc wait. The award is one
 * diamond item taken from the user's free gift data. The ad button either plays a rewarded video
 * or claims directly, and OnClose grants the award, updates ad slot data and runs the follow-up
 * for the gift type.
 */
using UnityEngine;
using System;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Spine.Unity;
using QuabeRex.Actions;
using QuabeRex.Utils;

#region FreeGiftBoxParam

/// <summary>
/// Parameters given to the popup manager; the first constructor leaves startPos at (0, 0), and the
/// second leaves the callback null.
/// </summary>
public class FreeGiftBoxParam
{
    public FreeGiftGainType giftType;
    public Action CallbackDelegate;
    public Vector2 startPos;
    public FreeGiftBoxParam(FreeGiftGainType type, Action callback = null)
    {
        giftType = type;
        CallbackDelegate = callback;
    }

    public FreeGiftBoxParam(FreeGiftGainType type, Vector2 pos)
    {
        giftType = type;
        CallbackDelegate = null;
        startPos = pos;
    }
}
#endregion

/// <summary>
/// Serializable so each icon and count pair can be assigned in the Inspector.
/// </summary>
[Serializable]
public class FreeGiftAwardItem
{
    public Image awardIcon;
    public Text awardNum;
}

public class FreeGiftBox : PopupPanel
{
	/// <summary>
	/// Stages advance in declared order; PlayOpenBox and CanClose take the implicit values 3 and 4.
	/// </summary>
	public enum GiftBoxState : int
	{
		Init = 0,
		FlyGift = 1, //礼盒飞出
		ShowDesc = 2, //美女说话
		PlayOpenBox,//打开礼盒
		CanClose,//可以关闭
	}


	#region 便利的变量

	GiftBoxState _currentState;
	#endregion

	#region 显示参数

	#region UI

	[SerializeField]
	GameObject adView;//UI父节点
	[SerializeField]
	Text descText;//文本
	[SerializeField]
	Image descBkImage;//文本
	[SerializeField]
	Transform descPlant;//文本按钮
	[SerializeField]
	GameObject award;//奖励父节点
	[SerializeField]
	Text adsText;//看广告文本
	[SerializeField]
	GameObject adsBtnIcon;//看广告文本
	[SerializeField]
	Button adsBtn;//看广告按钮
	[SerializeField]
	Button closeBtn;//关闭按钮
	[SerializeField]
	EventTriggerListener _bkEventTrigger;//背景按钮

	[SerializeField]
	GameObject _giftBox;//礼盒
	[SerializeField]
	SkeletonAnimation _giftBoxAnim;//礼盒动画

	[SerializeField]
	GameObject _giftFlashEffect;//礼盒闪光特效

	[SerializeField]
	GameObject _flyFreeGiftDesc;//文本动画

	[SerializeField]
	FreeGiftAwardItem _oneAward;
	[SerializeField]
	FreeGiftAwardItem _oneAdsAward;//普通关卡的广告奖励
	[SerializeField]
	FreeGiftAwardItem _doubleAward01;
	[SerializeField]
	FreeGiftAwardItem _doubleAward02;

	[SerializeField]
	GameObject _oneAwardObj;//单个奖励的obj
	[SerializeField]
	GameObject _oneAdsAwardObj;//单个奖励的obj
	[SerializeField]
	GameObject _oneAdsAwardPop;//显示弹出奖励的对象（带?）
	[SerializeField]
	GameObject _doubleAwardObj;//两个奖励的obj

	#endregion

	#region 参数

	/// <summary>
	/// isBlock stops WatchAds and OnClose from running while an ad request is in progress, and
	/// isClose stops WatchAds once the box has closed.
	/// </summary>
	bool isBlock = false;
	bool isClose = false;

	//看广告的次数, 0为第1次看广告，1为第2次看广告
	int _videoPlayTimes = 0;

	FreeGiftGainType _giftType;//类型

	Vector2 _giftBoxStartBox;//礼盒的起飞点

	/// <summary>
	/// The same item drives the display, the ad tracking and the award granted in OnClose.
	/// </summary>
	SystemAwardItem _awardItem;//广告奖励物品

	/// <summary>
	/// Run on close only when the gift type is LevelSucceedGift.
	/// </summary>
	Action _callbackDelegate;//回调委托

	#endregion

	#endregion

	#region 动画参数

	//成功弹出
	float giftBoxFlyTime1 = 0.5f;//动画2速度
	/// <summary>
	/// Default timings in seconds; SetState adds some of them together to size each stage's wait.
	/// </summary>
	float giftBoxFlyTime2 = 0.5f;//动画2速度
	float descTextDelayShowTime = 0.5f;//动画2延迟时间
	float descStayTime = 3f;//美女说话停留时间
	float descLeaveTime = 1f;//动画dui离开的时间

	//礼盒开始待机后
	float giftBoxOpenAnimBehaveTime = 0.2f;//美女开始消失
	float giftAwardFlyTime = 0.5f;//奖励从底部飞出动画时间
	float adsAwardPopTime = 0.3f;//可看广告的奖励动画
	float btnShowDelayTime = 0.5f;//显示按钮动画

	//礼盒弹出
	float giftBoxOpenAnimTime = 1.7f;//礼盒动画时间
	float giftAwardPopUpDelayTime = 0.1f;//礼盒弹出动画时间


	//礼盒闪光特效
	float flashEffectFadeInTime = 1;



	/// <summary>
	/// Seconds left in the current stage; Update lowers it every frame, but only FlyGift, ShowDesc
	/// and PlayOpenBox act on it.
	/// </summary>
	float _waitTime;
	#endregion

	#region 接口
	protected override void Awake()
	{
		base.Awake();
		AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
		AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
		AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
		AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
		AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;
	}
	protected override void OnDestroy()
	{
		AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
		AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
		AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
		AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
		AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
		base.OnDestroy();
	}
	void Update()
	{
		// A stage moves on only once _waitTime drops below zero, so it lasts its set time plus up
		// to one frame.
		_waitTime -= Time.deltaTime;
		switch(_currentState)
		{
			case GiftBoxState.FlyGift:
				if(_waitTime < 0)
					SetState(GiftBoxState.ShowDesc);
				break;
			case GiftBoxState.ShowDesc:
				if(_waitTime < 0)
					SetState(GiftBoxState.PlayOpenBox);
				break;
			case GiftBoxState.PlayOpenBox:
				if(_waitTime < 0)
					SetState(GiftBoxState.CanClose);
				break;
			case GiftBoxState.CanClose:
				break;
		}
	}
	void SetState(GiftBoxState state)
	{
		// Setting the current state again is ignored, so each stage's animations start once per
		// change.
		if(state == _currentState)
			return;
		_currentState = state;

		switch(state)
		{
			case GiftBoxState.FlyGift:
				//礼盒
				_giftBoxAnim.Update(0);
				_giftBoxAnim.AnimationState.SetAnimation(0, "jingtailiwuhe", true);
				GiftBoxFlyIn();

				//文本
				StartCoroutine(PlayPlantComeAnim());

				// FlyGift waits 0.5 + 0.5 + 0.5 + 1 = 2.5 s by default. This matches
				// PlayPlantComeAnim, which waits out both flights, starts the slide, waits 0.5 s
				// and then fades the text in over 1 s.
				_waitTime = giftBoxFlyTime1 + giftBoxFlyTime2 + descTextDelayShowTime + descLeaveTime;
				break;
			// ShowDesc holds the text on screen for descStayTime (3 s by default) unless a
			// background click skips ahead.
			case GiftBoxState.ShowDesc:
				{
					//美女等待时间
					_waitTime = descStayTime;
				}
				break;
			// Waits 0.5 + 1.7 + 0.5 = 2.7 s by default before the buttons are revealed.
			case GiftBoxState.PlayOpenBox:
				//礼盒
				StartCoroutine(PlayGiftBoxOpenAnim());

				//文本
				PlayPlantLevelAnim();

				_waitTime = giftAwardFlyTime + giftBoxOpenAnimTime + btnShowDelayTime;
				break;
			// Reaching this stage reveals the buttons that were hidden when the box was shown.
			case GiftBoxState.CanClose:
				adsBtn.gameObject.SetActive(true);
				closeBtn.gameObject.SetActive(true);
				break;

		}

	}
	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		// Reset to Init first, so the SetState(FlyGift) below is not swallowed by the same-state
		// guard when the box is shown again.
		_currentState = GiftBoxState.Init;

		adView.SetActive(true);
		var curLang = LangConfig.Current;
		descText.text = curLang.GetLangByKey("freeGift.award.desc");
		// The as cast yields null for any other payload, and the next line then throws.
		FreeGiftBoxParam param = _popupPanelAnimInfo.data as FreeGiftBoxParam;

		_giftType = param.giftType;

		_callbackDelegate = param.CallbackDelegate;
		_giftBoxStartBox = param.startPos;

		// The award is a single diamond item whose amount comes from the user's free gift data,
		// cast to int.
		_awardItem = new SystemAwardItem(SysteItemType.Diamond, 1, (int)GameManager.Instance.User.freeGiftDataStatus.Diamond); ;

		// Reset for each showing, so one video can be watched each time the box opens.
		_videoPlayTimes = 0;

		// Places the box at the start position from the params, keeping its z; with the
		// callback-only constructor that point is (0, 0).
		_giftBox.transform.position = new Vector3(_giftBoxStartBox.x, _giftBoxStartBox.y, _giftBox.transform.position.z);


		award.SetActive(false);

		adsBtn.gameObject.SetActive(false);
		closeBtn.gameObject.SetActive(false);

		_giftFlashEffect.SetActive(false);
		// Assigned rather than added, so showing the box again does not stack handlers.
		_bkEventTrigger.onClick = OnClickBk;

		SetState(GiftBoxState.FlyGift);


		UpdateView();
	}




	/// <summary>
	/// First flight: from the start point to local (0, 700) while scaling from 0.6 to 0.85,
	/// chaining into the second flight from the end callback. AnimCurveInfo takes deltas, so target
	/// minus start is passed for both move and scale, together with the start values.
	/// </summary>
	void GiftBoxFlyIn()
	{
		Vector3 pos = new Vector3(0, 700, 0);

		Vector2 vec = pos - _giftBox.transform.localPosition;

		Vector3 scaleTo = new Vector3(0.85f, 0.85f, 1);
		 
		//第一段飞效果
		Vector3 orginScale = new Vector3(0.6f, 0.6f, 1);

		_giftBox.transform.localScale = orginScale;

		Vector2 disScale = scaleTo - orginScale;

		AnimCurveInfo info = new AnimCurveInfo(_giftBox, vec.x, vec.y, disScale.x, disScale.y, giftBoxFlyTime1);
		info.startPos = _giftBox.transform.localPosition;
		info.startScale = _giftBox.transform.localScale;
		info.endCallBack = delegate
		{
			GiftBoxFlyIn2(_giftBox);
		};
		string animCurve = "FreeGiftBoxFlyToUICurve";
		AnimCurveManager.Current.CurveFlyTo(info, animCurve);

	}
	/// <summary>
	/// Second flight, from wherever the first ended to local (-30, -300) at full scale. A one-shot
	/// animation plays during the flight, and when it ends the callback pins the final position and
	/// switches to a looping animation.
	/// </summary>
	void GiftBoxFlyIn2(GameObject obj)
	{
		if(null == obj)
			return;

		//第二段飞效果
		Vector3 targetPos = new Vector3(-30, -300, 0);

		Vector2 vec = targetPos - obj.transform.localPosition;

		Vector3 scaleTo = Vector3.one;
		Vector2 disScale = scaleTo - obj.transform.localScale;

		AnimCurveInfo info = new AnimCurveInfo(obj, vec.x, vec.y, disScale.x, disScale.y, giftBoxFlyTime2);
		info.startPos = obj.transform.localPosition;
		info.startScale = obj.transform.localScale;
		info.endCallBack = delegate
		{
			// The object can be destroyed before the curve finishes, so the callback checks it
			// again.
			if(null == obj)
				return;
			obj.transform.localPosition = targetPos;
			_giftBoxAnim.state.SetAnimation(0, "liwuhe_huxi", true);
		};
		_giftBoxAnim.state.SetAnimation(0, "liwuhe", false);

		string animCurve = "FreeGiftBoxOpenCurve";
		AnimCurveManager.Current.CurveFlyTo(info, animCurve);
	}

	/// <summary>
	/// Grows the award group from zero scale to full size, since the scale delta is 1, while moving
	/// it to local (0, 230).
	/// </summary>
	void AwardFly()
	{
		Vector3 pos = new Vector3(0, 230, 0);

		award.transform.localScale = Vector2.zero;
		award.SetActive(true);
		Vector2 vec = pos - award.transform.localPosition;
		AnimCurveInfo info = new AnimCurveInfo(award, vec.x, vec.y, 1, 1, giftAwardFlyTime);
		info.startPos = award.transform.localPosition;
		info.startScale = award.transform.localScale;
		string animCurve = "FreeGiftAwardFlyCurve";
		AnimCurveManager.Current.CurveFlyTo(info, animCurve);

	}





	IEnumerator StartAnimDisplay()
	{
		GiftBoxFlyIn();
		yield return new WaitForSeconds(descStayTime);

		StartCoroutine(PlayGiftBoxOpenAnim());
		PlayPlantLevelAnim();
		yield return new WaitForSeconds(giftAwardFlyTime + giftBoxOpenAnimTime);

		adsBtn.gameObject.SetActive(true);
		closeBtn.gameObject.SetActive(true);

	}

	/// <summary>
	/// Plays the opening animation, and after 1.7 s the pop-out animation and the flash fade-in.
	/// After another 0.1 s it flies the award in, and 0.5 s later it grows the question-mark award
	/// from zero scale over 0.3 s.
	/// </summary>
	IEnumerator PlayGiftBoxOpenAnim()
	{
		_giftBoxAnim.state.SetAnimation(0, "liwuhedakai", false);
		yield return new WaitForSeconds(giftBoxOpenAnimTime);

		_giftBoxAnim.state.SetAnimation(0, "liwutanchu", false);

		// The flash is held at zero scale for one fixed step while its fade starts, then its
		// original scale is put back.
		Vector3 orgialScale = _giftFlashEffect.transform.localScale;
		_giftFlashEffect.SetActive(true);
		_giftFlashEffect.transform.localScale = Vector3.zero;
		_giftFlashEffect.RunAction(new MTFadeIn(flashEffectFadeInTime));
		yield return new WaitForFixedUpdate();
		_giftFlashEffect.transform.localScale = orgialScale;

		yield return new WaitForSeconds(giftAwardPopUpDelayTime);
		AwardFly();
		//从0变大
		_oneAdsAwardPop.transform.localScale = Vector3.zero;
		yield return new WaitForSeconds(giftAwardFlyTime);
		string animCurve = "FreGiftAdsAwardPopCurve";
		AnimCurveInfo info = new AnimCurveInfo(_oneAdsAwardPop, 0, 0, 1, 1, adsAwardPopTime);
		info.startScale = _oneAdsAwardPop.transform.localScale;
		info.startPos = _oneAdsAwardPop.transform.localPosition;
		AnimCurveManager.Current.CurveFlyTo(info, animCurve);

	}

	IEnumerator PlayPlantComeAnim()
	{

		//文本父节点
		Vector3 startPos = new Vector3(descPlant.localPosition.x + 960, descPlant.localPosition.y, descPlant.localPosition.z);
		// The panel starts 960 units right of its resting place and slides back to it; the text
		// and its background start transparent and at zero scale.
		Vector2 disVec = descPlant.localPosition - startPos;
		AnimCurveInfo info = new AnimCurveInfo(descPlant.gameObject, disVec.x, disVec.y, 0, 0, descLeaveTime);
		info.startPos = startPos;
		info.startScale = descPlant.localScale;
		info.endCallBack = delegate
		{
		};
		descPlant.transform.localPosition = startPos;

		string curveName = "FreeGiftAwardPlantComeCurve";

		descText.color = new Color(descText.color.r, descText.color.g, descText.color.b, 0);
		descBkImage.color = new Color(descBkImage.color.r, descBkImage.color.g, descBkImage.color.b, 0);

		Vector3 imageOrgialScale = descBkImage.transform.localScale;
		Vector3 textOrgialScale = descText.transform.localScale;

		descBkImage.transform.localScale = Vector3.zero;
		descText.transform.localScale = Vector3.zero;

		// Waits out both box flights (1 s by default) before the panel starts moving.
		yield return new WaitForSeconds(giftBoxFlyTime1 + giftBoxFlyTime2);

		AnimCurveManager.Current.CurveFlyTo(info, curveName);


		yield return new WaitForSeconds(descTextDelayShowTime);

		//文本渐渐显示
		descText.gameObject.RunAction(new MTFontFadeTo(descLeaveTime, 1.0f));

		StartCoroutine(FadeIamge(descBkImage, descLeaveTime, 1.0f));

		// Scales are restored just as the fades begin, so the text appears at full size while its
		// alpha rises from zero.
		descBkImage.transform.localScale = imageOrgialScale;
		descText.transform.localScale = textOrgialScale;
	}

	/// <summary>
	/// Slides the panel to local x = -960 and deactivates it at the end, fading the text and
	/// background out over the same 1 s.
	/// </summary>
	void PlayPlantLevelAnim()
	{


		//文本父节点
		Vector3 endPos = new Vector3(-960, descPlant.localPosition.y, descPlant.localPosition.z);
		Vector2 disVec = endPos - descPlant.localPosition;
		AnimCurveInfo info = new AnimCurveInfo(descPlant.gameObject, disVec.x, disVec.y, 0, 0, descLeaveTime);
		info.startPos = descPlant.localPosition;
		info.startScale = descPlant.localScale;
		info.endCallBack = delegate
		{
			if(null == descPlant)
				return;
			descPlant.gameObject.SetActive(false);
		};


		string animCurve = "FreeGiftAwardPlantLevelCurve";
		AnimCurveManager.Current.CurveFlyTo(info, animCurve);


		descText.gameObject.RunAction(new MTFontFadeTo(descLeaveTime, 0));
		StartCoroutine(FadeIamge(descBkImage, descLeaveTime, 0));

	}

	/// <summary>
	/// Linear alpha ramp from the image's current alpha to target over duration seconds; going from
	/// 0 to 1 over 1 s, the alpha is 0.5 at time 0.5. A zero duration skips the loop, so there is
	/// no division and the alpha stays unchanged.
	/// </summary>
	IEnumerator FadeIamge(Image image, float duration, float target)
	{
		float time = 0;
		float startAlpha = image.color.a;
		while(time < duration)
		{
			yield return new WaitForFixedUpdate();
			image.color = new Color(image.color.r, image.color.g, image.color.b, startAlpha + (target - startAlpha) / duration * time);
			time += Time.deltaTime;
		}

		yield break;
	}

	/// <summary>
	/// All four award slots show the same item, and only the ads slot hides its count. While a
	/// video is needed and none has been watched in this showing, the ads slot and the close button
	/// show with the watch label. Otherwise the plain slot shows with the claim label and the close
	/// button is hidden.
	/// </summary>
	void SetAward()
	{
		//两个奖励
		SetAwardDisplay(_oneAward, false);
		SetAwardDisplay(_oneAdsAward, true);
		SetAwardDisplay(_doubleAward01);
		SetAwardDisplay(_doubleAward02);
		
		if(GameManager.Instance.User.freeGiftDataStatus.NeedPlayVideoAd && _videoPlayTimes == 0)
		{
			adsText.text = LangConfig.Current.GetLangByKey("freeGift.watch.button");
			
			Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_FreeGift_Level_Watch);

			_oneAdsAwardObj.gameObject.SetActive(true);
			_oneAwardObj.gameObject.SetActive(false);
			_doubleAwardObj.SetActive(false);
			adsBtnIcon.SetActive(false);
			closeBtn.gameObject.SetActive(true);

		}
		else
		{
			adsText.text = LangConfig.Current.GetLangByKey("freeGift.claim.button");
			_oneAdsAwardObj.gameObject.SetActive(false);
			_oneAwardObj.gameObject.SetActive(true);
			_doubleAwardObj.gameObject.SetActive(false);
			adsBtnIcon.SetActive(false);
			closeBtn.gameObject.SetActive(false);
		}
		
	}



	/// <summary>
	/// notShowNum replaces the count with a question mark; otherwise an amount of 5 reads "x5".
	/// </summary>
	void SetAwardDisplay(FreeGiftAwardItem item, bool notShowNum = false)
	{
		item.awardIcon.sprite = AssetUtility.GetSystemAwardSprite(_awardItem);

		if(notShowNum)
			item.awardNum.text = "?";
		else
			item.awardNum.text = "x" + _awardItem.num;
	}


	void UpdateView()
	{
		SetAward();
	}

	public override bool CanEscape()
	{
		if(!base.CanEscape())
			return false;
		OnClose();
		return true;
	}

	/// <summary>
	/// Only the ShowDesc wait can be skipped; clicks in any other stage do nothing.
	/// </summary>
	void OnClickBk(GameObject obj)
	{
		if(_currentState == GiftBoxState.ShowDesc)
		{
			//可以跳过
			SetState(GiftBoxState.PlayOpenBox);
		}
	}

	public void OnClose()
	{
		if(isBlock) return;

		//冷却时间--------------------------------------------
		var slot = AdSlot.level;
		// Closing counts as a play of the level ad slot, whether or not a video was watched: it
		// raises the play count, stamps the time in seconds and resets the slot's level interval.
		var data = GameManager.Instance.User.AdData.GetAdElementData(slot);
		data.AdPlayTimes++;
		data.LastShowTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
		AdManager.ResetLevelInterval(slot);

		OnGiftBoxClose();

		//应用奖励
		var awards = new List<SystemAwardItem>();
		awards.Add(_awardItem);
		// The gain type depends on whether a video is needed, not on whether one was watched.
		if(GameManager.Instance.User.freeGiftDataStatus.NeedPlayVideoAd)
		{
			GameManager.Instance.User.GainAwards(awards, AwardGainType.levelADDiamond);
		}
		else
		{
			GameManager.Instance.User.GainAwards(awards, AwardGainType.levelFreeDiamond);
		}
		AdRewardTrack();

		//隐藏自己
		PopupPanelManager.Current.HideFreeGiftBox(this, PopupPanelCloseType.Close);

		// A failed-level gift continues to the map scene, the Christmas retry box or the end box
		// with no prop, depending on launch source. A succeeded-level gift runs the caller's
		// callback, and other gift types just close.
		if(_giftType == FreeGiftGainType.LevelFailedGift)
		{
			if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Monopoly)
				GameManager.Instance.GotoMapScene();
			else if(GameManager.Instance.levelPlaySource == LevelLaunchSource.Christmas)
			{
				PopupPanelManager.Current.ShowChristmasLevelRetryBox();
			}
			else
				PopupPanelManager.Current.ShowEndBox(StartPropType.None);
		}
		else if(_giftType == FreeGiftGainType.LevelSucceedGift)
		{
			if(_callbackDelegate != null)
				_callbackDelegate();
		}
		
		
		isClose = true;
	}

	void AdRewardTrack()
	{
		Tracker.Instance.TrackAds(TrackAdsType.AppLovin,TrackAdsAction.RewardBonus, AdEntry.rewardVideoAd_FreeGift_Level_Watch, UserModel.GetSystemId(_awardItem.type, _awardItem.subType), _awardItem.num);
	}

	void OnGiftBoxClose()
	{
		_giftBox.transform.parent = mainContent.transform;
	}

	/// <summary>
	/// Ignored after the box has closed or while a request is blocking. Otherwise it sets isBlock,
	/// turns the buttons off and tries to show the video.
	/// </summary>
	public void WatchAds()
	{
		if(isClose)
			return;
		if(isBlock)
			return;

		isBlock = true;
		// When no video is needed, or one was already watched, the button claims directly. isBlock
		// is cleared first because OnClose returns early while it is set.
		if(!GameManager.Instance.User.freeGiftDataStatus.NeedPlayVideoAd || _videoPlayTimes >= 1)
		{
			isBlock = false;
			OnClose();
			return;
		}

		GameManager.Instance.EvtelorHelper.AdTrack(6);

		disableButtons();

		// If ShowAd fails, the buttons come back and Reward tracks the failure; _videoPlayTimes
		// stays 0, so the watch option remains.
		if(!AdManager.Instance.ShowAd(AdEntry.rewardVideoAd_FreeGift_Level_Watch))
		{
			//show failed, maybe something wrong.
			//mark this up in case nothing happened indeed.
			isBlock = false;
			enableButtons();
			Reward(TrackAdsAction.PlayFailedWithReward);
		}
		else
		{
			// Fallback that unblocks the buttons after 4 s even if no ad callback arrives.
			StartCoroutine(DelayHandleBlock());

			Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_FreeGift_Level_Watch, UserModel.GetSystemId(_awardItem.type, _awardItem.subType), 1);

			if(GameManager.Instance.User.MusicEnabled)
			{
				SoundManager.Instance.StopBGMusic();
			}
		}
	}

	/// <summary>
	/// WaitForSeconds follows Time.timeScale, unlike the realtime wait in FailAdBox.
	/// </summary>
	IEnumerator DelayHandleBlock()
	{
		yield return new WaitForSeconds(4.0f);
		DebugEx.Log("FGB", "DelayHandleBlock", Color.green);
		isBlock = false;
		enableButtons();
	}

	#endregion

	#region IUnityAds

	void OnRewardVideoAdClicked(string placeId, string msg)
	{
		
	}
	
	void OnRewardVideoAdDisplayed(string placeId, string msg)
	{
		
	}
	
	/// <summary>
	/// Also called directly by the reward and abandon handlers with empty strings, so every ad
	/// outcome restores music, buttons and isBlock.
	/// </summary>
	void OnRewardVideoAdClosed(string placeId, string msg = "")
	{
		// restore music->ios & android
		if(GameManager.Instance.User.MusicEnabled)
		{
			SoundManager.Instance.ResumeBGMusic();
		}
		enableButtons();
		isBlock = false;
	}
	
	/// <summary>
	/// The watch is counted before Reward refreshes the view, so SetAward switches to the claim
	/// branch and the next button press goes to OnClose.
	/// </summary>
	void OnRewardVideoAdReward(string placeId, string msg)
	{
		//已经播放过
		_videoPlayTimes++;

		Tracker.Instance.TrackAds(TrackAdsType.AppLovin,TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_FreeGift_Level_Watch, UserModel.GetSystemId(_awardItem.type, _awardItem.subType), _awardItem.num);
		
		Reward(TrackAdsAction.RewardBonus);

		OnRewardVideoAdClosed(string.Empty,string.Empty);

	}
	
	void OnRewardVideoAdDontReward(string placeId, string msg)
	{
		Tracker.Instance.TrackAds(TrackAdsType.AppLovin,TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_FreeGift_Level_Watch, UserModel.GetSystemId(_awardItem.type, _awardItem.subType), _awardItem.num);

		OnRewardVideoAdClosed(string.Empty,string.Empty);
	}

	/// <summary>
	/// Adds to the user's reward video count only while the global remaining count is above zero.
	/// It tracks any action other than RewardBonus here, since AdRewardTrack sends RewardBonus when
	/// the box closes, and then refreshes the award view.
	/// </summary>
	void Reward(TrackAdsAction action = TrackAdsAction.RewardBonus)
	{
		UserModel user = GameManager.Instance.User;
		
		//update statics data
		if(AdManager.Instance.GlobalRewardVideoRemainTimes > 0)
		{
			user.RewardVideoPlayTimes++;
		}
		
		//track event
		if(action != TrackAdsAction.RewardBonus)
		{
			Tracker.Instance.TrackAds(TrackAdsType.AppLovin,action, AdEntry.rewardVideoAd_FreeGift_Level_Watch, UserModel.GetSystemId(_awardItem.type, _awardItem.subType), _awardItem.num);
		}
		
		UpdateView();
	}

	/// <summary>
	/// For both buttons, turns off the first persistent click listener, the component and
	/// interactable; enableButtons turns all three back on.
	/// </summary>
	private void disableButtons()
	{
		adsBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
		adsBtn.enabled = false;
		adsBtn.interactable = false;
		
		closeBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
		closeBtn.enabled = false;
		closeBtn.interactable = false;
		
	}
	
	private void enableButtons()
	{
		// Unity's null test skips a missing or destroyed button.
		if(adsBtn)
		{
			adsBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
			adsBtn.enabled = true;
			adsBtn.interactable = true;
		}
		
		
		if(closeBtn)
		{
			closeBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
			closeBtn.enabled = true;
			closeBtn.interactable = true;
		}
		
	}
	#endregion

}
