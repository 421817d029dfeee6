using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Purchase;
using QuabeRex.Utils;

/// <summary>
/// 关卡中步数用完时购买或看广告增加步数的弹出面板
/// </summary>
public class AddFiveStep : PopupPanel, SolreTraManagerPurchaseListener
{

    #region 动态赋值部分

    public Text highMoneyCostTextDiscountWheel_normal;
    public Text highMoneyCostTextDiscountWheel_discount;
    public Text normalPlayText;
    public GameObject desc;
    public Text titleText;
    public Text desText;
    public Text normalMoneyCostLabel;
    public Text highMoneyCostLable;
    public GameObject highMoneyCostContentDiscount;    
    public Text moneyNumLabel;    

    /// <summary>
    /// 当前超额关的付费宝箱数字标题
    /// </summary>
    [SerializeField]
    Text highTitleText;
    /// <summary>
    /// 当前普通关的宝箱数字标题
    /// </summary>
    [SerializeField]
    Text normalTitleText;
    /// <summary>
    /// 当前普通关看广告获得5步按钮
    /// </summary>
    [SerializeField]
    GameObject normalAddFiveBtn;
    /// <summary>
    /// 当前超额关看广告获得5步按钮
    /// </summary>
    [SerializeField]
    GameObject highAddFiveBtn;
    /// <summary>
    /// 当前超额关的付费宝箱钻石文本
    /// </summary>
	[SerializeField]
    Text highPlayText;
    /// <summary>
    /// 当前普通关的宝箱钻石文本
    /// </summary>
    [SerializeField]
    Text costPlayText;
    /// <summary>
    /// 付费内容组件
    /// </summary>
    [SerializeField]
    GameObject highContent;
    /// <summary>
    /// 普通内容组件
    /// </summary>
    [SerializeField]
    GameObject normalContent;
    /// <summary>
    /// 付费宝箱内容组件的钻石按钮坐标
    /// </summary>
    [SerializeField]
    Transform highPlayBtn;
    /// <summary>
    /// 不显示提示的钻石按钮坐标
    /// </summary>
    [SerializeField]
    Transform noTipPlayPos;
    /// <summary>
    /// 显示提示的钻石按钮坐标
    /// </summary>
    [SerializeField]
    Transform tipsPlayPos;
    /// <summary>
    /// 观看广告获得额外五步按钮显示对象
    /// </summary>
    [SerializeField]
    GameObject watchAdGetAdd5StepBtn;

    [SerializeField]
    Text watchAdGetAdd5StepBtnText;
    /// <summary>
    /// 关卡开始界面的下遮罩（最低遮罩，只是一层半透明黑色渐变）
    /// </summary>
    [SerializeField]
    GameObject _belowMask;

    /// <summary>
    /// 关卡开始界面的上遮罩（最上面的遮罩，只是镂空透明窗一样，背景并不会变暗）
    /// </summary>
    [SerializeField]
    GameObject _aboveMask;

    /// <summary>
    /// 关卡开始界面的gui中的TopContainer容器的底端坐标
    /// </summary>
    [SerializeField]
    Transform _topBarBottomPos;

    /// <summary>
    /// 关卡开始界面的底部容器坐标
    /// </summary>
    [SerializeField]
    Transform _bottomPos;
    public Transform _centerMiddlePos;

    /// <summary>
    /// 高级添加5歩
    /// </summary>
    [SerializeField]
    AddStepAwardDisplay _highAddStepAward;

    /// <summary>
    /// 普通添加5歩
    /// </summary>
    [SerializeField]
    AddStepAwardDisplay _normalAddStepAward;

    [SerializeField]
    GameObject _highBk;

    [SerializeField]
    GameObject _highAdBk;

    /// <summary>
    /// 高级次数出看广告的强调按钮组
    /// </summary>
    [SerializeField]
    GameObject _highAdBtn;

    [SerializeField]
    Text _highAdBtnText;


    [SerializeField]
    GameObject _normalBk;

    [SerializeField]
    GameObject _normalAdBk;

    /// <summary>
    /// 普通次数出看广告的强调按钮组
    /// </summary>
    [SerializeField]
    GameObject _normalAdBtn;

    [SerializeField]
    Text _normalAdBtnText;

    /// <summary>
    /// 配置数据
    /// </summary>    
    AdConfig _adConfig;
    /// <summary>
    /// 是否显示常规内容的看广告内容组件，否则是高级内容的看广告组件
    /// </summary>
    bool _showNormalAdEntry = false;

    /// <summary>
    /// 是否显示高级内容
    /// </summary>
    bool _showHighContent = false;

    /// <summary>
    /// 玩家打开界面可以获得的所有关卡开始道具奖励列表，记录在本地，界面正常关闭的时候领取
    /// </summary>
    Dictionary<StartPropType, int> _startAwards;

    /// <summary>
    /// 是否选择进入了幸运轮盘关卡
    /// </summary>
    bool _isGotoLuckWheel;

    /// <summary>
    /// 5步宝箱配置项
    /// </summary>
    private Add5MovesConfigItem _add5ConfigItem;

    //是否需要下载资源
    public static bool needDownLoad = false;

    /// <summary>
    /// 是否跳转到Hat关卡的提示界面
    /// </summary>
    private bool _isGotoHatLevelTip;

    /// <summary>
    /// 是否正在播放幸运轮盘
    /// </summary>
    private bool _isPlayingLuckWheel;

    /// <summary>
    /// 面板是否已关闭，关闭后不再响应购买
    /// </summary>
    private bool _isPlaying;

    #endregion

    public void SetLuckWheelPlayState(bool isPlaying)
    {
        _isPlayingLuckWheel = isPlaying;
    }

    protected override void Awake()
    {
        LangConfig langConfig = LangConfig.Current;
        normalPlayText.text = langConfig.GetLangByKey("addfive.button");
        highPlayText.text = langConfig.GetLangByKey("addfive.button");
        costPlayText.text = langConfig.GetLangByKey("addfive.button");
        watchAdGetAdd5StepBtnText.text = langConfig.GetLangByKey("addfive.ad.button");
        moneyNumLabel.text = QuabeRex.Singleton<GameManager>.Instance.User.Cash.ToString();

        _add5ConfigItem = Add5MovesConfig.Instance.GetConfigItem(LevelController.Current.BuyAddFiveCount + 1);
        normalMoneyCostLabel.text = string.Format("{0}", _add5ConfigItem.price);
        highMoneyCostLable.text = string.Format("{0}", _add5ConfigItem.price);
        highMoneyCostTextDiscountWheel_normal.text = string.Format("{0}", _add5ConfigItem.price);
        int discountValue = CommonConfig.lemonStandAdd5StepDiscount ==0? _add5ConfigItem.price: _add5ConfigItem.price * CommonConfig.lemonStandAdd5StepDiscount/100;
        highMoneyCostTextDiscountWheel_discount.text = string.Format("{0}", discountValue);

        ModelBinder.BindProp(ModelPropKey.UserCash.ToString(), OnInfoChanged);
        AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;
        base.Awake();

        //直接控制弹出层背景透明度
        _uiBoxOverlayInfo.alphaValue = 0f;
    }

    /// <summary>
    /// 结合数据绑定
    /// </summary>
    /// <param name="data"></param>
    public void OnInfoChanged(object data)
    {
        moneyNumLabel.text = QuabeRex.Singleton<GameManager>.Instance.User.Cash.ToString();
    }

    protected override void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.UserCash.ToString(), OnInfoChanged);
        AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
        base.OnDestroy();
    }

    protected override void PlayShowEffectSound()
    {
        SoundManager.Instance.PopupWindowDown();
    }

    protected override void PlayHideEffectSound()
    {
        SoundManager.Instance.PopupWindowUp();
    }

    protected override PopupEffectType GetEffectTypeByWayType(PopupPanelWayType showType)
    {
        if (showType == PopupPanelWayType.Normal)
        {
            return PopupEffectType.SLIDE_DOWN;
        }
        if (showType == PopupPanelWayType.Recover)
        {
            return PopupEffectType.FADE;
        }
        return PopupEffectType.NONE;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        ++AddFiveStepHelper.CurLevelShownCount;

        //是否有限时活动的Add Five
        bool hasTemporaryActivity = false;

        //检查是否判断是否可以显示超额关 超额关无特殊处理直接解放广告的显示条件
        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks)
        {
            if (AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_WeekRace_GetAdd5Step))
            {
                hasTemporaryActivity = true;
            }
            _showNormalAdEntry = false;
        }
        else if (AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_LuckWheel))
        {
            _showNormalAdEntry = true;//现在显示的都是看广告的界面
            _adConfig = AdManager.Instance.GetAdConfig(AdSlot.addStep);
            int rateResult = MTRandom.GetRandomInt(1, 100);
            needDownLoad = rateResult <= _adConfig.DownloadPromptProbability;
        }
        else
        {
            _showNormalAdEntry = false;
        }

        //是否显示限时活动的Add Five内容逻辑 必须是是超额的次数其额外显示标题
        if (hasTemporaryActivity && LevelController.Current.BuyAddFiveCount == 0)
        {
            highContent.SetActive(true);
            normalContent.SetActive(false);
            watchAdGetAdd5StepBtn.SetActive(true);

            //广告打点
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_WeekRace_GetAdd5Step, 0, 0, TrackAdsLoseCause.None);

            desc.SetActive(false);
            highContent.SetActive(true);
            normalContent.SetActive(false);
            //按钮挪到正中央
            highPlayBtn.transform.position = noTipPlayPos.position;
            _highAddStepAward.UpdateDisplay(_add5ConfigItem.awards);
            _showHighContent = true;
            StartCoroutine(StopAddFiveBtnEffect());
            SetAdDisplay(true);
        }
        else
        {
            watchAdGetAdd5StepBtn.SetActive(false);
            var levelPlaySource = GameManager.Instance.levelPlaySource;
            if (levelPlaySource == LevelLaunchSource.Instance
                || levelPlaySource == LevelLaunchSource.Circus
                || levelPlaySource == LevelLaunchSource.Halloween
                || levelPlaySource == LevelLaunchSource.FiveLevelsZone)
            {
                desc.SetActive(true);
                titleText.text = LangConfig.Current.GetLangByKey("addfive.continuouLevel.title");
                desText.text = LangConfig.Current.GetLangByKey("addfive.continuouLevel.desc");

                highContent.SetActive(true);
                normalContent.SetActive(false);
                _highAddStepAward.UpdateDisplay(_add5ConfigItem.awards);
                _showHighContent = true;
                //按钮挪到kuang中
                highPlayBtn.transform.position = tipsPlayPos.position;
                SetAdDisplay(true);

            }
            else if (GameManager.Instance.User.levelAwardDiamonds > 0)
            {
                desc.SetActive(true);
                titleText.text = LangConfig.Current.GetLangByKey("addfive.continuouLevel.title");
                desText.text = LangConfig.Current.GetLangByKeyFormat("addfive.diamondLevel.desc",
                    GameManager.Instance.User.levelAwardDiamonds);

                highContent.SetActive(true);
                normalContent.SetActive(false);
                _highAddStepAward.UpdateDisplay(_add5ConfigItem.awards);
                _showHighContent = true;
                //按钮挪到kuang中
                highPlayBtn.transform.position = tipsPlayPos.position;
                SetAdDisplay(true);
            }
            else
            {
                //检查是否可以显示看广告的入口
                highContent.SetActive(false);
                normalContent.SetActive(true);
                _normalAddStepAward.UpdateDisplay(_add5ConfigItem.awards);
                _showHighContent = false;
                SetAdDisplay(false);
            }
        }

        //周赛中有折扣时显示折扣价格
        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks && CommonConfig.lemonStandAdd5StepDiscount != 0)
        {
            highMoneyCostContentDiscount.SetActive(true);
            normalMoneyCostLabel.gameObject.SetActive(false);
            highMoneyCostLable.gameObject.SetActive(false);
        }
        else
        {
            highMoneyCostContentDiscount.SetActive(false);
            normalMoneyCostLabel.gameObject.SetActive(true);
            highMoneyCostLable.gameObject.SetActive(true);
        }
        SetBelowMaskVisible(true);
        PlayMaskFadeShow();
        SetAboveMaskVisible(false);

        //Add Five显示的时候停止背景音乐
        SoundManager.Instance.StopBGMusic();
        _topBarBottomPos.position = LevelController.Current.windowsBarCenterPos.transform.position;

        RectTransform belowMaskRect = _belowMask.GetComponent<RectTransform>();
        RectTransform aboveMaskRect = _aboveMask.GetComponent<RectTransform>();
        if (null != belowMaskRect)
        {
            _belowMask.transform.localPosition = (_topBarBottomPos.localPosition + _bottomPos.localPosition) * 0.5f;
            belowMaskRect.sizeDelta = new Vector2(aboveMaskRect.sizeDelta.x, _topBarBottomPos.localPosition.y - _bottomPos.localPosition.y);
        }

        _topBarBottomPos.position = LevelController.Current.windowsBarCenterPos.transform.position;
        if (null != aboveMaskRect)
        {
            _aboveMask.transform.localPosition = (_topBarBottomPos.localPosition + _bottomPos.localPosition) * 0.5f;
            aboveMaskRect.sizeDelta = new Vector2(aboveMaskRect.sizeDelta.x, _topBarBottomPos.localPosition.y - _bottomPos.localPosition.y);
        }

        highTitleText.text = LangConfig.Current.GetLangByKey("addfive.title");
        normalTitleText.text = LangConfig.Current.GetLangByKey("addfive.title");
    }


    /// <summary>
    /// 设置看广告入口的显示
    /// </summary>
    /// <param name="isHighPanel">是否是高级内容面板</param>
    void SetAdDisplay(bool isHighPanel)
    {

        if (isHighPanel)
        {
            _highBk.SetActive(!_showNormalAdEntry);
            _highAdBk.SetActive(_showNormalAdEntry);
            _highAdBtn.SetActive(_showNormalAdEntry);
            if (needDownLoad)
            {
                _highAdBtnText.text = LangConfig.Current.GetLangByKey("Ad.watchAndDownload.button");
            }
            else
            {
                _highAdBtnText.text = LangConfig.Current.GetLangByKey("Ad.watch.button");
            }
        }
        else
        {
            _normalBk.SetActive(!_showNormalAdEntry);
            _normalAdBk.SetActive(_showNormalAdEntry);
            _normalAdBtn.SetActive(_showNormalAdEntry);
            if (needDownLoad)
            {
                _normalAdBtnText.text = LangConfig.Current.GetLangByKey("Ad.watchAndDownload.button");
            }
            else
            {
                _normalAdBtnText.text = LangConfig.Current.GetLangByKey("Ad.watch.button");
            }
        }
    }

    void PlayMaskFadeShow()
    {
        Image bgToMask = _belowMask.GetComponent<Image>();
        bgToMask.color = new Color(bgToMask.color.r, bgToMask.color.g, bgToMask.color.b, 0);

        bgToMask.DOFade(1, 0.5f);
    }

    void PlayMaskFadeHide()
    {
        Image bgToMask = _belowMask.GetComponent<Image>();

        bgToMask.DOFade(0, 0.5f);

    }

    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();
        PlayMaskFadeHide();
    }

    protected override void OnHideEffectDone()
    {
        base.OnHideEffectDone();
        if (!_isGotoLuckWheel && !_isGotoHatLevelTip)
        {
            LevelController.Current.OnAddFiveLevelHide();
        }

        if (_startAwards != null && _startAwards.Count > 0)
        {
            LevelController.Current.ReplaceStartProps(_startAwards, true);
        }
    }
    /// <summary>
    /// 设置底部的遮罩是否可见
    /// </summary>
    /// <param name="showMask"></param>
    public void SetBelowMaskVisible(bool showMask)
    {
        _belowMask.SetActive(showMask);

    }

    /// <summary>
    /// 设置顶部部的遮罩是否可见
    /// </summary>
    /// <param name="isShow"></param>
    public void SetAboveMaskVisible(bool isShow)
    {
        _aboveMask.SetActive(isShow);
    }

    protected override void OnShowEffectDone()
    {
        base.OnShowEffectDone();
        //Play BGM
        SoundManager.Instance.PlayAdd5MovesBGM();
    }


    /// <summary>
    /// 关闭
    /// </summary>
    public override bool CanEscape()
    {

        if (base.CanEscape() == false)
        {
            return false;
        }

        OnClose();
        return true;
    }


    protected override int GetExtraYoffset()
    {
        return 270;
    }

    /// <summary>
    /// 关闭按钮调用
    /// </summary>
    public void OnClose()
    {
        //如果是Hat level 5步面板的关闭按钮==点击步数为0面板的关闭按钮
        if (HalloweenHatLevelMgr.IsHatLevel(LevelController.Current.level.id, HalloweenHatLevelMgr.HatLevelJudgmentType.Level)
            && LevelEditor.LevelEditorController.testLevelConf == null)
        {
            _isGotoHatLevelTip = true;
            PopupPanelManager.Current.HideAdd5Box(this, PopupPanelCloseType.Goto);
            PopupPanelManager.Current.ShowHalloweenHatLevelEndTipBox(new HalloweenHatLevelEndTipBoxParam(typeof(AddFiveStep)));
        }
        else
        {
            PopupPanelManager.Current.HideAdd5Box(this, PopupPanelCloseType.Close);
        }
        _isPlaying = true;
    }

    public void OnAdd5Moves()
    {
        if (_isPlaying)
        {
            return;
        }

        int startPrice = _add5ConfigItem.price;

        if (GameManager.Instance.levelPlaySource == LevelLaunchSource.Weeks && CommonConfig.lemonStandAdd5StepDiscount != 0)
        {
            startPrice = _add5ConfigItem.price * CommonConfig.lemonStandAdd5StepDiscount / 100;
        }

        if (startPrice > QuabeRex.Singleton<GameManager>.Instance.User.Cash)
        {
            LockBtns(true);
            PopupPanelManager.Current.ShowDiamondShopBox(new DiamondShopBoxInfo(PaySourceVia.AddFiveStep, null, null, () =>
            {
                LockBtns(false);
            }));
        }
        else
        {
            GameManager.Instance.EvtelorHelper.UseDiamond(2, 5, 0, startPrice);
            GameManager.Instance.User.ReduceCash(startPrice, true, UseCashType.BuyAddStep);

            Tracker.Instance.TrackGotFiveMoves(1, 1, startPrice);
            AddFiveSucc();
        }
    }

    public void AddFiveSucc(AwardGainType gainType = AwardGainType.BuyAddFive)
    {
        SoundManager.Instance.AddFiveStep();
        SoundManager.Instance.PlayLevelBGM(GameManager.Instance.currLevel);
        LevelController.Current.levelLog.addFiveStep += 1;

        LevelController.Current.level.moves += _add5ConfigItem.step;
        LevelController.Current.BackToControl();
        ++LevelController.Current.BuyAddFiveCount;
        GainAddFiveAward(gainType);
        PopupPanelManager.Current.HideAdd5Box(this, PopupPanelCloseType.OK);
        //重置幸运轮盘数据，这样主界面显示的幸运轮盘按钮可以刷新
        GameManager.Instance.User.luckWheelModelData.ReSetLevelData(false);
    }
    /// <summary>
    /// 添加关卡开始道具奖励，玩家正常关闭添加5步的面板的时候增加相应的提示
    /// </summary>
    void GainAddFiveAward(AwardGainType gainType)
    {
        var awards = new List<SystemAwardItem>();
        _startAwards = new Dictionary<StartPropType, int>();

        for (int i = 0; i < _add5ConfigItem.awards.Count; i++)
        {
            if (_add5ConfigItem.awards[i].type == SysteItemType.StartBomb)
            {
                StartBombConfigItem startProp = StartBombConfig.Instance.items[_add5ConfigItem.awards[i].subType];
                _startAwards.Clear();
                for (int j = 0; j < startProp.awards.Count; j++)
                {
                    _startAwards.Add(((StartPropType)startProp.awards[j].subType), startProp.awards[j].num);
                }
            }
            else if (_add5ConfigItem.awards[i].type != SysteItemType.AddMove)
            {
                awards.Add(_add5ConfigItem.awards[i]);
            }
        }

        GameManager.Instance.User.GainAwards(awards, gainType);
    }

    /// <summary>
    /// 买10元送5步中的添加5步部分
    /// </summary>
    public void FirstBuy()
    {
        var iapSource = PaySourceVia.AddStepGift;
        var iapKey = FirstPayMgr.newIAPKey;

        Tracker.Instance.TrackFirstPay(FirstPayMgr.newIAPKey,
            TrackFirstPayPanelType.AddFive,
            TrackFirstPayAction.Buy,
            TrackFirstPayOpenType.None);

        GameManager.Instance.EvtelorHelper.PurchaseStartBuy(iapSource.ToString(), iapKey);

        SolreTraManager.Instance.PurchaseItem(iapKey, iapSource.ToString(), this);

    }
    void SwitchButtonInteractivity(bool value)
    {
        var allButtons = this.transform.GetComponentsInChildren<Button>();
        for (int i = 0; i < allButtons.Length; i++)
        {
            allButtons[i].interactable = value;
        }
    }

    public void OnPurchaseStarted(string key)
    {
    }
    public void OnPurchaseFinished(string key, SolreTraResult result)
    {
        SwitchButtonInteractivity(true);
        //弹出购买结果提示框
        PopupPanelManager.Current.ShowPurchasePromptBox(new PurchasePromptBoxInfo(result, IAPConfig.Current.GetIAPItemByIAPKey(key), null, null));


    }
    /// <summary>
    /// 观看视屏 限时活动
    /// </summary>
    public void OnWatchAd()
    {
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_WeekRace_GetAdd5Step, 0, 0, TrackAdsLoseCause.None);
        GameManager.Instance.EvtelorHelper.AdTrack(13);
        if (AdManager.Instance.ShowAdEx(AdEntry.rewardVideoAd_WeekRace_GetAdd5Step))
        {
            _isPlayingAd = true;//正在进入广告阶段，广告结束的时候可能成功，也可能失败
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_WeekRace_GetAdd5Step, 0, 0, TrackAdsLoseCause.None);

            if (GameManager.Instance.User.MusicEnabled)
            {
                SoundManager.Instance.StopBGMusic();
            }
        }
    }

    #region RewardVideoAdListener实现 Avidly

    public void OnRewardVideoAdClicked(string placeId, string msg)
    {
    }

    public void OnRewardVideoAdDisplayed(string placeId, string msg)
    {
    }

    public void OnRewardVideoAdClosed(string placeId, string msg)
    {
        if (!AdManager.CheckPlaceIdMatch(placeId, AdManager.Instance.AdEntry2AdSlot(AdEntry.rewardVideoAd_WeekRace_GetAdd5Step)))
        {
            return;
        }
        if (GameManager.Instance.User.MusicEnabled)
        {
            SoundManager.Instance.ResumeBGMusic();
        }
    }
    bool _isPlayingAd = false;
    public void OnRewardVideoAdReward(string placeId, string msg)
    {
#if UNITY_EDITOR
        LogProxy.Log(string.Format("Had Get reward From ad ,placeId == {0}", placeId));
#endif
        if (!_isPlayingAd)
        {
            return;
        }

        if (!AdManager.CheckPlaceIdMatch(placeId, AdManager.Instance.AdEntry2AdSlot(AdEntry.rewardVideoAd_WeekRace_GetAdd5Step)))
        {
            return;
        }
        _isPlayingAd = false;

        SoundManager.Instance.AddFiveStep();
        SoundManager.Instance.PlayLevelBGM(GameManager.Instance.currLevel);
        LevelController.Current.levelLog.addFiveStep += 1;

        LevelController.Current.level.moves += 5;
        LevelController.Current.BackToControl();


        //刷新周赛状态
        QuabeRex.EventManager.ExecuteEvent(TTEvent.OnWeekFullLemon.ToString());
        ++InstanceWeekRaceActivityHelper.watchAdGetAdd5StepCountPerChallenge;
        ++GameManager.Instance.User.WeekRaceStatus.WatchAdGetAdd5StepCount;
        AdDataElementModel adp = GameManager.Instance.User.AdData.GetAdElementData(
            AdManager.Instance.AdEntry2AdSlot(AdEntry.rewardVideoAd_WeekRace_GetAdd5Step));
        ++adp.AdPlayTimes;
        adp.LastShowTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);

        Tracker.Instance.TrackGotFiveMoves(1, 2, 0);
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_WeekRace_GetAdd5Step,
            UserModel.GetSystemId(SysteItemType.AddMove, 1), 1, TrackAdsLoseCause.None);
        if (this != null)
        {
            PopupPanelManager.Current.HideAdd5Box(this, PopupPanelCloseType.OK);
        }
        OnRewardVideoAdClosed(placeId, msg);

    }

    public void OnRewardVideoAdDontReward(string placeId, string msg)
    {
#if UNITY_EDITOR
        LogProxy.Log("No reward!");
#endif
        OnRewardVideoAdClosed(placeId, msg);
    }

    #endregion

    /// <summary>
    ///开启加5步按钮闪光效果
    /// </summary>
    IEnumerator StopAddFiveBtnEffect()
    {
        yield return new WaitForFixedUpdate();
        yield return new WaitForSeconds(1);
        UIElementEffect buttonEffect = normalAddFiveBtn.GetComponent<UIElementEffect>();
        buttonEffect.effectInfo.normalEffect = UIElementNormalEffectType.BreathLight;
        if (buttonEffect != null)
        {
            buttonEffect.ShowNormalAnim();
        }

        UIElementEffect highButtonEffect = highAddFiveBtn.GetComponent<UIElementEffect>();
        highButtonEffect.effectInfo.normalEffect = UIElementNormalEffectType.BreathLight;
        if (highButtonEffect != null)
        {
            highButtonEffect.ShowNormalAnim();
        }

    }

    /// <summary>
    /// 恢复充能效果
    /// </summary>
    public void RecoverAddFiveBtnEffect()
    {
        UIElementEffect buttonEffect = normalAddFiveBtn.GetComponent<UIElementEffect>();
        buttonEffect.effectInfo.normalEffect = UIElementNormalEffectType.Breath;
        if (buttonEffect != null)
        {
            buttonEffect.ShowNormalAnim();
        }

        UIElementEffect highButtonEffect = highAddFiveBtn.GetComponent<UIElementEffect>();
        highButtonEffect.effectInfo.normalEffect = UIElementNormalEffectType.Breath;
        if (highButtonEffect != null)
        {
            highButtonEffect.ShowNormalAnim();
        }


    }

    /// <summary>
    /// 更改购买状态
    /// </summary>
    /// <param name="isLock"></param>
    public void LockBtns(bool isLock)
    {
        SwitchButtonInteractivity(!isLock);
    }
}
