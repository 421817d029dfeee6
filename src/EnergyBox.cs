/*
 * A popup for refilling energy by buying a full refill with diamonds, asking friends through
 * Facebook, or watching a rewarded video. EnergyBoxInfo.backType names the panel it was opened
 * from. OnClose uses it to return to a level start or fail box, and it is also passed to the
 * diamond shop, send-message and prompt boxes. Awake binds model and ad SDK callbacks, which
 * OnDestroy unbinds, and raises EnergyAdModel's open flag. Clicks are throttled by buttonCD, which
 * Update clears after cdTime. They are also blocked by isBlock, set by the ad and Facebook paths
 * and cleared by OnInfoChanged or the ad close handler.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;

public class EnergyBoxInfo
{
	public Type backType;

	public EnergyBoxInfo(Type backType_ = null)
	{
		backType = backType_;
	}
}
public class EnergyBox : PopupPanel 
{
	public Text title;
	public Text heartNumText;
	public Text heartCoolDownText;
	public Text heartCoolDownTime;
	public Text fullText;
	public Text desText;
	public Text adsText;
	public Text heartFull;

	public GameObject socialView;
	public GameObject unsocialView;

	public GameObject adView;

	public Button adsBtn;
	public GameObject adLeftTimes;
	public Text adLeftTimesText;

	public List<Button> switchBtns;

	public GameObject girlView;

	public GameObject fullImg;

	public GameObject connectView;
	public GameObject inviteView;

	public Text askFriendText;

	public Text[] priceText;
	public Text[] buyText;
	public Text[] okText;

	public GameObject[] buyView;
	public GameObject[] fullView;

	private EnergyBoxInfo _energyBoxInfo;

	/// <summary>
	/// Bound in Awake to Facebook login and energy changes. Besides refreshing the view, it
	/// re-enables the buttons and clears isBlock, which ends a block started by OnAskFriends once
	/// the login state changes.
	/// </summary>
	public void OnInfoChanged(object changeValue)
	{
		enableButtons();
		isBlock = false;
		UpdateView();
	}

	protected override void Awake()
	{
		base.Awake();
		ModelBinder.BindProp (ModelPropKey.FacebookLoginLogout.ToString (), OnInfoChanged);
		ModelBinder.BindProp (ModelPropKey.UserEnergy.ToString (), OnInfoChanged);
		AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
		AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
		AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
		AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
		AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;

		// A static flag that stays true while this panel exists; OnDestroy resets it.
		EnergyAdModel.currentEnergyBoxIsOpen = true;
	}

	protected override void OnDestroy()
	{
		ModelBinder.UnbindProp(ModelPropKey.FacebookLoginLogout.ToString(), OnInfoChanged);
		ModelBinder.UnbindProp(ModelPropKey.UserEnergy.ToString(), OnInfoChanged);
		AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
		AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
		AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
		AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
		AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
		EnergyAdModel.currentEnergyBoxIsOpen = false;
		base.OnDestroy ();
	}
	
	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		heartFull.text = LangConfig.Current.GetLangByKey("fullHeart.full.num");
		_energyBoxInfo = _popupPanelAnimInfo.data as EnergyBoxInfo;
		
		socialView.SetActive(CommonConfig.socialAble);
		unsocialView.SetActive(!CommonConfig.socialAble);

		adView.SetActive(true);
		
		LangConfig lang = LangConfig.Current;
		title.text = lang.GetLangByKey("energybox.title");
		desText.text = lang.GetLangByKey("fullHeart.des.buy");

		// The loop runs over buyText and indexes okText and priceText with the same i, so those
		// arrays need at least buyText.Length entries.
		for (int i = 0; i < buyText.Length; i++)
		{
			buyText[i].text = lang.GetLangByKey("common.buy");
			okText[i].text = lang.GetLangByKey("common.ok");
			priceText[i].text = string.Format("{0}", CommonConfig.diamondPriceOfFullEnergy);
		}

		// A Unity object converts to false when it is unassigned or destroyed, so this label is
		// optional in the prefab.
		if ((bool)askFriendText)
		    askFriendText.text = lang.GetLangByKey("social.facebook.askFriends");

		fullText.text = lang.GetLangByKey("fullHeart.full.buyFinished");
		heartCoolDownText.text = lang.GetLangByKeyFormat("fullHeart.coolDown",string.Empty);
		adsText.text = lang.GetLangByKey("sendMessageBox.title.Send");
        
		// Hidden first so that UpdateAdEntryView finds an inactive button and tracks the ShowEntry
		// event once, when it turns the button on.
		adsBtn.gameObject.SetActive(false);
		UpdateView();
		UpdateAdEntryView();
		
	}

	private void UpdateView()
	{
		EnergyStatus status = GameManager.Instance.User.EnergyStatus;
		LangConfig lang = LangConfig.Current;
		// Full energy swaps each buyView for its fullView and the girl image for the full image.
		// buyView and fullView are indexed together, so fullView must be at least as long.
		if (status.IsFull)
		{
			desText.gameObject.SetActive(false);
			heartNumText.gameObject.SetActive(false);
			heartFull.gameObject.SetActive(true);
			heartCoolDownTime.gameObject.SetActive(false);
			heartCoolDownText.gameObject.SetActive(false);
			fullText.gameObject.SetActive(true);

			for (int i = 0; i < buyView.Length; i++)
			{
				buyView[i].SetActive(false);
				fullView[i].SetActive(true);
			}

			girlView.SetActive(false);
			fullImg.SetActive(true);

		}
		else
		{
			desText.gameObject.SetActive(true);
			heartNumText.text = string.Format("{0}", status.Energy);
			heartNumText.gameObject.SetActive(true);
			heartFull.gameObject.SetActive(false);
			heartCoolDownTime.text = TimeUtil.FormatTime(status.lastEnergyCount);
			heartCoolDownTime.gameObject.SetActive(true);
			heartCoolDownText.gameObject.SetActive(true);
			fullText.gameObject.SetActive(false);

			for (int i = 0; i < buyView.Length; i++)
			{
				buyView[i].SetActive(true);
				fullView[i].SetActive(false);
			}
			girlView.SetActive(true);
			fullImg.SetActive(false);
		}

		// The connect view shows while logged out and the invite view while logged in; the connect
		// label is the first Text found under connectView.
		if (FacebookHelper.Instance.IsLoggedIn)
		{
			connectView.SetActive(false);
			inviteView.SetActive(true);
		}
		else
		{
			connectView.SetActive(true);
			connectView.GetComponentInChildren<Text>().text = lang.GetLangByKey("social.facebook.connect");
			inviteView.SetActive(false);
		}
	}

	public override bool CanEscape()
	{
		if (!base.CanEscape())
			return false;

		OnClose();
		return true;
	}

	/// <summary>
	/// Ignored while an ad or login is pending, or within the one-second click cooldown.
	/// </summary>
	public void OnBuy()
	{
		if ( isBlock )
			return;
		if (buttonCD)
		{
			return;
		}		
		buttonCD = true;
		lastClickTime = Time.realtimeSinceStartup;
		UserModel user = GameManager.Instance.User;

		int price = CommonConfig.diamondPriceOfFullEnergy;

		// With too few diamonds, for example a price of 10 and 8 cash, the diamond shop opens with
		// this box's info and typeof(EnergyBox) so it can come back, and this box hides with
		// Recover. Otherwise the price is deducted and energy is filled. The diamond use is logged
		// with the count FullEnergy returned, and a purchase prompt replaces this box.
		if(price > user.Cash)
		{
			PopupPanelManager.Current.ShowDiamondShopBox(
				new DiamondShopBoxInfo(
					PaySourceVia.EnergyBox,
					_energyBoxInfo
					,typeof(EnergyBox)));
			PopupPanelManager.Current.HideEnergyBox(this,PopupPanelWayType.Recover,PopupPanelCloseType.Goto,EnergyBoxGotoType.Diamond.ToString());
		}else
		{
			user.ReduceCash(price,true,UseCashType.BuyEnergy);
			
			int energyNum = user.EnergyStatus.FullEnergy();
			GameManager.Instance.EvtelorHelper.UseDiamond(1, energyNum, 0, price);
			PopupPanelManager.Current.ShowPropBuyPromptBox(CreatePropBuyPromptInfo());
			PopupPanelManager.Current.HideEnergyBox (this, PopupPanelWayType.Normal, PopupPanelCloseType.OK, string.Empty);
			
		}
	}
	

	/// <summary>
	/// Clears the click cooldown once cdTime, one second of real time, has passed since the last
	/// accepted click.
	/// </summary>
	private void Update()
	{
		if (Time.realtimeSinceStartup - lastClickTime > cdTime)
			buttonCD = false;
	}

	/// <summary>
	/// If logged in, opens the send-message box to request energy from friends and hides this box
	/// with Recover. If logged out, starts a Facebook login, and the resulting login change reaches
	/// OnInfoChanged.
	/// </summary>
	public void OnAskFriends()
	{
		if ( isBlock )
			return;
		
		isBlock = true;
		if (buttonCD)
		{
			return;
		}
		buttonCD = true;
		lastClickTime = Time.realtimeSinceStartup;
		FacebookHelper helper = FacebookHelper.Instance;
		if (helper.IsLoggedIn)
		{
			PopupPanelManager.Current.ShowSendMessageBox(
				new SendMessageBoxInfo(
					typeof(EnergyBox)
					, _energyBoxInfo
					, FriendActionType.Send
					, UserModel.GetSystemId(SysteItemType.Energy, 0)
					));
			PopupPanelManager.Current.HideEnergyBox(this,PopupPanelWayType.Recover, PopupPanelCloseType.Goto,EnergyBoxGotoType.AskFriend.ToString());
		}else
		{
			helper.LogIn(FacebookLoginSourceType.EnergyBox);
		}
	}
	
	
	public void OnClose()
	{
		if (buttonCD)
		{
			return;
		}
		
		buttonCD = true;
		lastClickTime = Time.realtimeSinceStartup;
		
		// The return path depends on backType. From LevelStart or LevelFail, the start or end box
		// reopens if energy remains; with no energy, the game goes to the map scene when a level
		// scene is loaded. The box hides in every case that passes the cooldown.
		if (_energyBoxInfo.backType == typeof(LevelStart))
		{
			if (GameManager.Instance.User.EnergyStatus.Energy > 0)
			{
				PopupPanelManager.Current.ShowStartBox(LevelStart.LevelId,PopupPanelWayType.Recover);
			}
			else
			{
				if(GameManager.Instance.isLevelScene ())
				{
					GameManager.Instance.GotoMapScene();
				}
			}
		}
		if (_energyBoxInfo.backType == typeof(LevelFail))
		{
			if (GameManager.Instance.User.EnergyStatus.Energy > 0)
			{
				PopupPanelManager.Current.ShowEndBox(StartPropType.None);
			}
			else
			{
				if(GameManager.Instance.isLevelScene ())
				{
					GameManager.Instance.GotoMapScene();
				}
			}
		}
		
		
		PopupPanelManager.Current.HideEnergyBox (this,PopupPanelWayType.Normal, PopupPanelCloseType.Close,string.Empty);
	}

    

	private PropBuyPromptInfo CreatePropBuyPromptInfo()
	{
		LangConfig lang = LangConfig.Current;
		string title = lang.GetLangByKey("fullHeart.full.title");
		string des = lang.GetLangByKey("fullHeart.full.buyFinished");
		string resultDes = string.Empty;
		Sprite icon = AssetUtility.CreateShopItemImage("dataoxin");
		return new PropBuyPromptInfo(title, des, resultDes, icon, _energyBoxInfo.backType) { backType = _energyBoxInfo.backType };
	}

	/// <summary>
	/// A click cooldown shared by the button handlers; it is set on an accepted click and cleared
	/// by Update.
	/// </summary>
	private bool buttonCD;
	private float lastClickTime;

	private float cdTime = 1f;

	/// <summary>
	/// Set while a login or ad is in progress; the buy, ask and ad handlers return early while it
	/// is true.
	/// </summary>
	private bool isBlock;
	
	/// <summary>
	/// Tracks the entry click, turns off the buttons until HandleBlock or an ad callback turns them
	/// back on, then asks AdManager to show the energy video. If ShowAdEx returns false, the reward
	/// is still granted and tracked as PlayFailedWithReward. If the video starts, the background
	/// music stops and the ad callbacks finish the flow.
	/// </summary>
	public void WatchAds()
	{
		if ( isBlock )
			return;
		
		isBlock = true;
		if (buttonCD)
		{
			return;
		}
		
		buttonCD = true;
		lastClickTime = Time.realtimeSinceStartup;

		if (GameManager.Instance.User.EnergyStatus.IsFull)
		{
			OnClose();
		}

		Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_GetEnergy, TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum, TrackAdsLoseCause.None);
        GameManager.Instance.EvtelorHelper.AdTrack(0);
        disableButtons();
		StartCoroutine(HandleBlock());
		
		if (!AdManager.Instance.ShowAdEx(AdEntry.rewardVideoAd_GetEnergy))
		{
			Reward(TrackAdsAction.PlayFailedWithReward);
		}
		else
		{
			Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_GetEnergy, TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum, TrackAdsLoseCause.None);
			if(GameManager.Instance.User.MusicEnabled)
			{
				SoundManager.Instance.StopBGMusic();
			}
		}
	}

	private void UpdateAdEntryView()
	{
		EnergyStatus status = GameManager.Instance.User.EnergyStatus;
		if(status.IsFull)
		{
			adsBtn.gameObject.SetActive(false);
			return;
		}
		int GlobalMaxCount = AdManager.Instance.GlobalRewardVideoMaxTimes;
		int GlobalPlayedCount = GameManager.Instance.User.RewardVideoPlayTimes;
		int maxAdTimes = AdManager.Instance.GetAdConfig(AdSlot.storeReward).MaxTimes;
		int playAdTimes = GameManager.Instance.User.AdData.GetAdElementData(AdSlot.storeReward).AdPlayTimes;
		// Remaining plays are the smaller of the global rewarded-video allowance and the
		// store-reward slot allowance. A global limit of 10 with 7 played leaves 3, and a slot
		// limit of 5 with 1 played leaves 4, so 3 is shown.
		int re = Mathf.Min(GlobalMaxCount - GlobalPlayedCount, maxAdTimes - playAdTimes);
		
		Debug.LogFormat("激励视频总可播放次数 {0},激励视频已播放次数 {1},获取体力总可播放次数 {2},获取体力已播放次数 {3},获取体力剩余次数 {4}",GlobalMaxCount,GlobalPlayedCount,maxAdTimes,playAdTimes,re);
		if (re > 0)
		{
			adLeftTimesText.text = re.ToString();
			adLeftTimes.SetActive(true);
			bool data;
			// The button appears only with plays left, a network connection and EnergyAdModel
			// open, and in that case the reward is set up first.
			if(Application.internetReachability != NetworkReachability.NotReachable)
			{
				if (TTSingleton<EnergyAdModel>.Instance.IsOpen())
				{
					TTSingleton<EnergyAdModel>.Instance.InitReward();
					data = true;
				}
				else
				{
					data = false;
				}
			}
			else
			{
				Debug.Log("网络不可用");
				data = false;
			}

			if (data)
			{
				if (!adsBtn.gameObject.activeSelf)
				{
					adsBtn.gameObject.SetActive(true);
					Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_GetEnergy, TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum, TrackAdsLoseCause.None);
				}
			}
			else
			{
				adsBtn.gameObject.SetActive(false);
			}
		}
		else
		{
			adsBtn.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Re-enables the buttons after two seconds of real time, unaffected by Time.timeScale, even if
	/// no ad callback arrives.
	/// </summary>
	private IEnumerator HandleBlock()
	{
		yield return new WaitForSecondsRealtime(2f);
		enableButtons();
	}

	private void disableButtons()
	{
		for(int i=0; i<switchBtns.Count; i++)
		{
			// Listener 0 is switched off as well as the component being disabled, so each switch
			// button and adsBtn needs at least one persistent onClick listener.
			switchBtns[i].onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
			switchBtns[i].enabled = false;
			switchBtns[i].interactable = false;
		}
		adsBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.Off);
		adsBtn.enabled = false;
		adsBtn.interactable = false;
	}
	
	private void enableButtons()
	{
		for(int i=0; i<switchBtns.Count; i++)
		{
			Button btn = switchBtns[i];
			// Skips buttons that are missing or destroyed, since this also runs from ad and model
			// callbacks.
			if (btn)
			{
				// RuntimeOnly turns listener 0 back on for play mode, undoing what disableButtons
				// switched off.
				btn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
				btn.enabled = true;
				btn.interactable = true;
			}
		}
 
		if (adsBtn)
		{
			adsBtn.onClick.SetPersistentListenerState(0, UnityEngine.Events.UnityEventCallState.RuntimeOnly);
			adsBtn.enabled = true;
			adsBtn.interactable = true;
		}

	}

	#region Video Ad
	private void OnRewardVideoAdClicked(string placeId,string msg)
	{
    }
	
	private void OnRewardVideoAdDisplayed(string placeId,string msg)
	{
	}

	/// <summary>
	/// The shared end of every ad outcome. It resumes music if enabled, clears the block, and
	/// refreshes both views so the counts and energy reflect the result.
	/// </summary>
	private void OnRewardVideoAdClosed(string placeId, string msg = "")
	{
		if(GameManager.Instance.User.MusicEnabled)
		{
			SoundManager.Instance.ResumeBGMusic();
		}
		enableButtons();
		isBlock = false;
		UpdateView();
		UpdateAdEntryView();
	}
	
	/// <summary>
	/// Grants the reward before running the close handling, so the refreshed views include it.
	/// </summary>
	private void OnRewardVideoAdReward(string placeId, string msg)
	{
		Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_GetEnergy, TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum, TrackAdsLoseCause.None);
		Reward(TrackAdsAction.RewardBonus);
		OnRewardVideoAdClosed(string.Empty, string.Empty);
		
	}

	private void OnRewardVideoAdDontReward(string placeId, string msg)
	{
		Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_GetEnergy, TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum, TrackAdsLoseCause.None);
		OnRewardVideoAdClosed(string.Empty, string.Empty);
	}

	/// <summary>
	/// Counts the play both globally and for the store-reward slot, stamps its time in seconds, and
	/// increments the energy status's ad counter. It then grants one award using EnergyAdModel's id
	/// and count. An unlimited-energy award raises the unlimit-tip property. Any other award flies
	/// in, and cash and energy are pushed to the model when the flight ends.
	/// </summary>
	private void Reward(TrackAdsAction action = TrackAdsAction.RewardBonus)
	{
		UserModel user = GameManager.Instance.User;
		user.RewardVideoPlayTimes++;
		Debug.Log("[EnergyBox] Reward : 激励视频播放次数达到 " + user.RewardVideoPlayTimes);
		AdDataElementModel adDataElementModel = user.AdData.GetAdElementData(AdSlot.storeReward);
		adDataElementModel.AdPlayTimes++;
		adDataElementModel.LastShowTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
		EnergyStatus status = user.EnergyStatus;
		status.AdWatchedTimesDiff++;
		List<SystemAwardItem> items = new List<SystemAwardItem>();
		items.Add(new SystemAwardItem(TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum));
		SysteItemType type = SysteItemType.Diamond;
		int subType = 1;
		// The initial Diamond and 1 are always replaced, since a method must assign its out
		// arguments.
		UserModel.GetTypeBySystemId(TTSingleton<EnergyAdModel>.Instance.awardId, out type, out subType);
			
		if (type == SysteItemType.UnlimitEnergy)
		{
			GameManager.Instance.User.GainAwards(items, AwardGainType.mapADEnergy, false);
			ModelBinder.OnPropChanged(ModelPropKey.NeedShowUnlimitTip.ToString(), 0);
		}
		else
		{
			GameManager.Instance.User.GainAwards(items, AwardGainType.mapADEnergy, false);
			FlyReward(type, subType, TTSingleton<EnergyAdModel>.Instance.awardNum);
		}
		
		// Raised after the counters and awards change; the outcome is then tracked with the action
		// passed in.
		EventManager.ExecuteEvent(TTEvent.OnMapSideADEntryChange.ToString());
		Tracker.Instance.TrackAds(TrackAdsType.AppLovin, action, AdEntry.rewardVideoAd_GetEnergy, TTSingleton<EnergyAdModel>.Instance.awardId, TTSingleton<EnergyAdModel>.Instance.awardNum, TrackAdsLoseCause.None);
	}

	private void FlyReward(SysteItemType type, int subType, int num)
	{
		FlyPropsManager.current.FlyProps(type, subType, Vector3.zero, num, 3f, OnFlyPropsFinish);
	}
	
	private void OnFlyPropsFinish()
	{
		ModelBinder.OnPropChanged (ModelPropKey.UserCash.ToString (), GameManager.Instance.User.Cash);
		ModelBinder.OnPropChanged (ModelPropKey.UserEnergy.ToString (), GameManager.Instance.User.EnergyStatus.Energy);
	}

	#endregion

}
