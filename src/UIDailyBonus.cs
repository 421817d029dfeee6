/*
 * Runs the daily bonus popup. On Awake it registers itself in the UI cache, builds one cell per
 * configured day from a hidden prototype, and picks today's reward if none is stored. When the
 * show effect finishes, it grants the base reward through UIDailyBonusEntry. It then plays a timed
 * sequence that scrolls to today's cell, opens it, shows a reward box and stamps tomorrow's cell.
 * Closing the panel flies the single reward to its counter, while the ad path grants a second copy
 * through the entry before hiding the panel. The day index, received flag and chosen items live in
 * UIDailyBonusEntry.model and the day configs, which all three classes read.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using QuabeRex;
using QuabeRex.Actions;
using DG.Tweening;

public class UIDailyBonus : PopupPanel, UICacheInfo
{
    /// <summary>
    /// Number of days in one cycle; GetItTomorrowStamp uses it to detect the last day, which has no
    /// next cell.
    /// </summary>
    public const int DAYLY_CYCLE_DAYS = 7;

    private static float _timePointServerRequestBack;

    public GameObject adView;
    public GameObject unadView;
    public Text des;

    [SerializeField]
    Text _title;

    [SerializeField]
    Text _reward;

    /// <summary>
    /// Horizontal spacing between cells; RefreshCells multiplies it by the column index.
    /// </summary>
    [SerializeField]
    private float _horDis;

    /// <summary>
    /// Row spacing used both for cell layout in RefreshCells and as the scroll step per day in
    /// AutoScroll.
    /// </summary>
    [SerializeField]
    private float _verDis;

    /// <summary>
    /// Cells per row; must be nonzero because RefreshCells takes a modulo and an integer division
    /// by it.
    /// </summary>
    [SerializeField]
    private int _countPerLine;

    //scrollrect
    private ScrollRect scrollRect;

    //scroll view module port
    private RectTransform scrollViewPort;
    /// <summary>
    /// Local Y of the cell container at its top. AutoScroll moves there first, then to a lower Y
    /// for today's row, and never goes below 0.
    /// </summary>
    private float scrollViewPortMaxY = 499;


    /// <summary>
    /// close panel button;
    /// </summary>
    [SerializeField]
    private Button _close;

    /// <summary>
    /// watch ads button
    /// </summary>
    [SerializeField]
    private Button _watchAdsButton;

    /// <summary>
    /// sub button
    /// </summary>
    [SerializeField]
    private Button _subBtn;

    /// <summary>
    /// Hidden template for the day cells; its parent is the scroll content that holds the clones
    /// and that AutoScroll moves.
    /// </summary>
    [SerializeField]
    private UIDailyBonusCellNew _prototypeCell;

    [SerializeField]
    private Transform commonPropFlyTarget;

    [SerializeField]
    private Text _subEntryText;

    /// <summary>
    /// One cell per DailyBonusConfig item in order, so index todayIndex - 1 is today's cell.
    /// </summary>
    private UIDailyBonusCellNew[] _cells;

    /// <summary>
    /// True from the start of AutoScroll until EnableScrollRect. While true, the ScrollRect is
    /// disabled so dragging cannot move the content during the tween, and AutoScrollStop may cancel
    /// the sequence.
    /// </summary>
    private bool isAutoScrolling;

    //sprites
    //only for init
    public Sprite[] dayIndex1;

    /// <summary>
    /// Like dayIndex1 and giftSprites, read by each cell's SetConfig at index dayIndex - 1, so each
    /// array needs one sprite per configured day.
    /// </summary>
    public Sprite[] dayIndex2;

    public Sprite[] giftSprites;

    public Sprite dimondBgSprite;

    public Sprite x50Sprite;

    UIHolderType UICacheInfo.HolderType()
    {
        return UIHolderType.Box;
    }

    bool UICacheInfo.GlobalCache()
    {
        return false;
    }

    GameObject UICacheInfo.CacheGameObject()
    {
        return base.gameObject;
    }

    /// <summary>
    /// Returns the instance that Awake registered in the UI manager cache; cells read it during
    /// RefreshCells, so registration must happen first.
    /// </summary>
    public static UIDailyBonus Current
    {
        get
        {
            var manager = UIManager.Instance;
            return manager.GetCacheGameObject<UIDailyBonus>();
        }
    }

    protected override void Awake()
    {
        // If the cache refuses this instance, all setup and base.Awake are skipped.
        if (!UIManager.Instance.AddCacheGameObject<UIDailyBonus>(this))
        {
            return;
        }

        adView.SetActive(false);
        unadView.SetActive(true);

        des.text = LangConfig.Current.GetLangByKey("dailyBonus.des");
        scrollRect = base.GetComponentInChildren<ScrollRect>();
        scrollViewPort = _prototypeCell.transform.parent.transform as RectTransform;

        _close.onClick.AddListener(ClosePanel);
        _watchAdsButton.onClick.AddListener(WatchAds);

        // RefreshCells must run before SetTodayReward, which reads today's cell config; both run
        // once per instance, since cells are only built while _cells is null.
        RefreshCells();
        SetTodayReward();

        _close.gameObject.SetActive(false);
        base.Awake();
        _close.gameObject.SetActive(true);
    }

    void OnEnable()
    {
        // Returns the scroll content to its start position each time the panel is enabled, before
        // any AutoScroll moves it.
        _prototypeCell.transform.parent.localPosition = Vector3.zero;
        // Ad and purchase handlers are added here and removed in OnDisable, so they fire only
        // while the panel is active.
        AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;
        EventManager.RegisterEvent(TTEvent.OnPurchaseSucc.ToString(), UpdateSubView);
        EventManager.RegisterEvent(TTEvent.OnSubscribeBuy.ToString(), UpdateSubView);
    }

    void OnDisable()
    {
        AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
        EventManager.UnregisterEvent(TTEvent.OnPurchaseSucc.ToString(), UpdateSubView);
        EventManager.UnregisterEvent(TTEvent.OnSubscribeBuy.ToString(), UpdateSubView);
    }

    private void AutoScroll()
    {
        isAutoScrolling = true;
        scrollRect.enabled = false;
        // Example: with _verDis 150 and todayIndex 3, newY = 499 - 150 * 2 = 199, then 185 after
        // the 14 offset. On day 1 newY stays 499 and no offset applies, and results below 0 are
        // clamped to 0.
        var newY = scrollViewPortMaxY - _verDis * (UIDailyBonusEntry.model.todayIndex - 1);
        if (newY != scrollViewPortMaxY)
        {
            //有缺口的情况下，不要恰好划到桌面，补偿
            newY -= 14;
        }

        if (newY < 0)
        {
            newY = 0;
        }

        // Timeline: wait 0.5 s, ease to the top in 0.8 s, wait 0.5 s, ease to newY in 0.6 s,
        // re-enable scrolling and open today's cell. After 1 s it shows the reward box, and after
        // another 1 s it stamps tomorrow's cell. The handle is kept so ClosePanel can cancel the
        // remaining steps.
        autoScrollAction = _prototypeCell.transform.parent.gameObject.RunActions(
                               new MTDelayTime(0.5f),
                               new MTEaseInOut(new MTMoveTo(0.8f, new Vector3(0, scrollViewPortMaxY, 0), false), 1f),
                               new MTDelayTime(0.5f),
                               new MTEaseInOut(new MTMoveTo(0.6f, new Vector3(0, newY, 0), false), 1f),
                               new MTCallFunc(EnableScrollRect),
                               new MTCallFunc(PlayRewardOpenEffect),
                               new MTDelayTime(1f),
                               new MTCallFunc(ShowTodayReward),
                               new MTDelayTime(1f),
                               new MTCallFunc(GetItTomorrowStamp),
                               new MTCallFunc(AutoScrollStop)
                           );
    }

    private MTActionState autoScrollAction;
    private void AutoScrollStop()
    {
        // Once EnableScrollRect has cleared the flag, this returns at once. The trailing call in
        // the sequence and the call from OnHideEffectDone therefore cancel only while the scroll
        // tween is still running.
        if (!isAutoScrolling)
        {
            return;
        }
        if (autoScrollAction != null)
        {
            this.StopAction(autoScrollAction);
        }

    }

    private void EnableScrollRect()
    {
        isAutoScrolling = false;
        scrollRect.enabled = true;
    }

    private void PlayRewardOpenEffect()
    {
        _cells[UIDailyBonusEntry.model.todayIndex - 1].SetState(UIDailyBonusCellNew.State.PlayRewardOpenEffect);
    }

    private void SetTodayReward()
    {
        // Chooses today's item by weighted random only when SetConfig found none stored; the pick
        // goes into config.curItem, which FlyProps later persists.
        var prefab = _cells[UIDailyBonusEntry.model.todayIndex - 1];
        var config = prefab.config;
        if (config.curItem == null)
        {
            var sum = 0;
            for (int i = 0; i < config.items.Count; i++)
            {
                sum += config.items[i].weight;
            }
            // Integer Random.Range excludes the maximum, so rnd lies in [0, sum). Example: weights
            // 1, 3, 6 give sum 10; rnd 0 picks the first item, 1 to 3 the second, and 4 to 9 the
            // third.
            var rnd = UnityEngine.Random.Range(0, sum);
            sum = 0;
            for (int i = 0; i < config.items.Count; i++)
            {
                sum += config.items[i].weight;
                if (rnd < sum)
                {
                    config.curItem = config.items[i];
                    break;
                }
            }

            var subItem = config.curItem;
            var systemId = UserModel.GetSystemId(subItem.type, subItem.subType);
            var model = UIDailyBonusEntry.model;
            // Tracked once per fresh pick with 0 as the first argument, whereas RewardDailybonus
            // passes 1 when the day is claimed.
            Tracker.Instance.TrackDailyBonus(0, model.cycleIndex, model.todayIndex, model.todayIndex, systemId, subItem.count);
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_DailyBonus, systemId, subItem.count, TrackAdsLoseCause.None);
        }
    }

    private void ShowTodayReward()
    {
        // The reward box is skipped if the panel was hidden before this delayed step ran.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        var prefab = _cells[UIDailyBonusEntry.model.todayIndex - 1];
        prefab.ShowReward();
        prefab.SetState(UIDailyBonusCellNew.State.ShowAwardRecievedAnimation);

        PopupPanelManager.Current.ShowGeneralBox<DailyBonusRewardBox>(
            PopupPanelWayType.Normal, prefab.config.curItem, false);
    }

    private void GetItTomorrowStamp()
    {
        // Cells are zero-based and todayIndex is one-based, so _cells[todayIndex] is tomorrow's
        // cell; the last day has none.
        if (UIDailyBonusEntry.model.todayIndex == DAYLY_CYCLE_DAYS)
        {
            return;
        }
        _cells[UIDailyBonusEntry.model.todayIndex].SetState(UIDailyBonusCellNew.State.ShowGetTomorrowAnimation);
    }

    private void ClosePanel()
    {
        // Cancels pending sequence steps, then flies the base reward without doubling, which also
        // marks today as received and stores the chosen item.
        this.StopAction(autoScrollAction);
        FlyProps(false);
        // The entry no longer treats the panel as open, so a later network failure shows no
        // prompt.
        UIDailyBonusEntry.current.isShowing = false;
        PopupPanelManager.Current.HideDailyBonus(this, PopupPanelCloseType.Close);
    }

    public void WatchAds()
    {
        var model = UIDailyBonusEntry.model;
        // Reads today's item through DailyBonusConfig.Current rather than the cell, so the item
        // must already be set by SetConfig or SetTodayReward.
        var subItem = DailyBonusConfig.Current.items[model.todayIndex - 1].curItem;
        var systemItemId = UserModel.GetSystemId(subItem.type, subItem.subType);
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_DailyBonus, systemItemId, subItem.count, TrackAdsLoseCause.None);

        GameManager.Instance.EvtelorHelper.AdTrack(1);
        
        // The buttons are locked only when the ad opens; HandleBlock unlocks them after 2 real
        // seconds in every case.
        StartCoroutine(HandleBlock());

        if (AdManager.Instance.CanPlay(AdEntry.rewardVideoAd_DailyBonus))
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_DailyBonus, systemItemId, subItem.count, TrackAdsLoseCause.None);

            // turn off the music while playing the ads video
            if (GameManager.Instance.User.MusicEnabled)
            {
                SoundManager.Instance.StopBGMusic();
            }

            // If the ad opens, the grant waits for the reward callback handled in
            // OnRewardFinished.
            if (AdManager.Instance.ShowAd(AdEntry.rewardVideoAd_DailyBonus))
            {
                _watchAdsButton.interactable = false;
                _close.interactable = false;
            }
            else
            {
                // play video failed, give the player the specified award
                UIDailyBonusEntry.current.RewardDailybonus(true);
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailedWithReward, AdEntry.rewardVideoAd_DailyBonus, systemItemId, subItem.count, TrackAdsLoseCause.None);

                RewardFinished(true);
            }
        }
        else
        {
            // No ad is available here, but the ad reward is still granted at once and the panel
            // finishes with adsDouble false.
            UIDailyBonusEntry.current.RewardDailybonus(true);
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_DailyBonus, systemItemId, subItem.count, TrackAdsLoseCause.None);

            RewardFinished(false);
        }
    }

    IEnumerator HandleBlock()
    {
        // Uses real time, so the wait is unaffected by timeScale. The implicit bool checks skip
        // buttons that were already destroyed along with the panel.
        yield return new WaitForSecondsRealtime(2);
        if (_watchAdsButton)
        {
            _watchAdsButton.interactable = true;
        }
        if (_close)
        {
            _close.interactable = true;
        }
    }

    public void FlyProps(bool adsDouble)
    {
        // The received flag is set even if this panel was destroyed, because the Unity null check
        // comes after it.
        UIDailyBonusEntry.model.hasReceivedToday = true;

        if (this == null)
        {
            return;
        }

        GameManager.Instance.EvtelorHelper.DailySign();
        var currentCell = _cells[UIDailyBonusEntry.model.todayIndex - 1];
        // Example: an item with count 5 flies 5, 10 with the ad, 10 with a subscription and 20
        // with both. This matches the grants, since OnShowEffectDone and the ad each add count,
        // doubled for subscribers.
        var multi = 1;
        if (adsDouble)
        {
            multi *= 2;
        }

        //vip has 2 times rewards.
        if (SubscribeMgr.IsSub)
        {
            multi *= 2;
        }
        var count = currentCell.config.curItem.count * multi;
        var textureGo = currentCell.bonusTexture.gameObject;

        //钻石特殊处理
        if (currentCell.config.curItem.type == SysteItemType.Diamond)
        {
            // Diamonds fly to the entry's diamond icon; every other type flies to
            // commonPropFlyTarget.
            FlyPropsManager.current.FlyProps(
                currentCell.config.curItem.type,
                currentCell.config.curItem.subType,
                textureGo.transform.position,
                UIDailyBonusEntry.current.diamandIconPos.position,
                count);
        }
        else
        {
            FlyPropsManager.current.FlyProps(
                currentCell.config.curItem.type,
                currentCell.config.curItem.subType,
                textureGo.transform.position,
                commonPropFlyTarget.position,
                count);
        }

        // Persists the chosen item at zero-based slot todayIndex - 1, which SetConfig reads back
        // when cells are next built.
        GameManager.Instance.User.SetDailyBonusSubItem(UIDailyBonusEntry.model.todayIndex - 1, currentCell.config.curItem, false);

        SoundManager.Instance.ReceiveDailyReward();
    }

    public void RefreshCells()
    {
        if (_cells == null)
        {
            // Builds the cells only once; later calls do nothing.
            var items = DailyBonusConfig.Current.items;
            _cells = new UIDailyBonusCellNew[items.Count];
            for (int i = 0; i < items.Count; i++)
            {
                var cell = Instantiate(_prototypeCell);
                cell.gameObject.name = "cell" + (i + 1);
                var trans = cell.transform as RectTransform;
                trans.SetParent(_prototypeCell.transform.parent);
                trans.localScale = Vector3.one;
                // Columns come from i % _countPerLine; rows come from the reversed index, with
                // integer division truncating toward zero. Example with 7 items and 3 per line:
                // days 5 to 7 share the prototype's row, days 2 to 4 sit one _verDis lower and day
                // 1 sits two lower.
                trans.localPosition = _prototypeCell.transform.localPosition
                                      + new Vector3(i % _countPerLine * _horDis,
                                                  -(items.Count - i - 1) / _countPerLine * _verDis, 0);
                trans.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
                cell.SetConfig(items[i]);
                // Past days show as received; today and later days start empty, and AutoScroll
                // later animates today's cell.
                if ((UIDailyBonusEntry.model.todayIndex) > i + 1)
                {
                    cell.SetState(UIDailyBonusCellNew.State.RewardRecieved);
                }
                else if (UIDailyBonusEntry.model.todayIndex == i + 1)
                {
                    cell.SetState(UIDailyBonusCellNew.State.Empty);
                }
                else
                {
                    cell.SetState(UIDailyBonusCellNew.State.Empty);
                }
                _cells[i] = cell;
            }
            _prototypeCell.gameObject.SetActive(false);
            // Content height grows by _verDis for every cell after the first.
            scrollViewPort.sizeDelta = new Vector2(
                scrollViewPort.sizeDelta.x, scrollViewPort.sizeDelta.y + _verDis * (_cells.Length - 1));
        }
    }

    //动态刷新VIP页面
    private void UpdateSubView()
    {
        // Runs on show and on purchase or subscription events, so the subscribe button and each
        // cell's VIP badge follow SubscribeMgr.
        _subBtn.gameObject.SetActive(SubscribeMgr.CanShow);
        for (int i = 0; i < _cells.Length; i++)
        {
            _cells[i].UpdateVIP();
        }
    }

    public void ShowSubBox()
    {
        PopupPanelManager.Current.ShowPurchaseSubscribeBox(new SubscribeParam(SubscribeType.Sub, PaySourceVia.DailyBonus));
    }

#region POPUP_PANEL_OVERRIDE

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _title.text = LangConfig.Current.GetLangByKey("dailyBonus.title");
        _reward.text = LangConfig.Current.GetLangByKey("dailyBonusDouble.title");
        _subEntryText.text = LangConfig.Current.GetLangByKey("subscribe.title");
        UpdateSubView();
    }

    protected override void OnShowEffectDone()
    {
        base.OnShowEffectDone();
        // The base reward is granted as soon as the panel finishes appearing, before any ad, and
        // the auto scroll then animates its reveal.
        UIDailyBonusEntry.current.RewardDailybonus(false);
        AutoScroll();
    }

    protected override void OnHideEffectDone()
    {
        base.OnHideEffectDone();
        AutoScrollStop();
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        // Escape closes the panel the same way as the close button, including the reward flight.
        ClosePanel();
        return true;
    }

    #endregion

    #region REWARD VIDEO ADS & INTERSTITIAL AD

    private void OnRewardVideoAdClicked(string placeId, string msg)
    {
    }

    private void OnRewardVideoAdDisplayed(string placeId, string msg)
    {
    }

    private void OnRewardVideoAdClosed(string placeId, string msg)
    {

    }

    /// <summary>
    /// Only the given and abandon callbacks do any work, and both end in OnRewardFinished.
    /// </summary>
    private void OnRewardVideoAdReward(string placeId, string msg)
    {
        OnRewardFinished(true);
    }

    private void OnRewardVideoAdDontReward(string placeId, string msg)
    {
        OnRewardFinished(false);
    }

    private void OnRewardFinished(bool success)
    {
        // turn on the music while game resume
        if (GameManager.Instance.User.MusicEnabled)
        {
            SoundManager.Instance.ResumeBGMusic();
        }

        DailyBonusModel model = UIDailyBonusEntry.model;
        DailyBonusConfigSubItem subItem = DailyBonusConfig.Current.items[model.todayIndex - 1].curItem;
        int systemItemId = UserModel.GetSystemId(subItem.type, subItem.subType);

        if (success)
        {
            UserModel user = GameManager.Instance.User;
            // Counts completed reward videos on the user.
            user.RewardVideoPlayTimes++;

            Debug.Log("[UIDailyBonus] OnRewardFinished : 增加激励视频播放次数到 " + user.RewardVideoPlayTimes);

            // Grants the second copy only when the ad reported a reward; an abandoned ad is only
            // tracked as failed.
            UIDailyBonusEntry.current.RewardDailybonus(true);

            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_DailyBonus, systemItemId, subItem.count, TrackAdsLoseCause.None);


        }
        else
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_DailyBonus, systemItemId, subItem.count, TrackAdsLoseCause.None);
        }

        RewardFinished(success);
    }

    #endregion

    /// <summary>
    /// Flies the reward, doubled when success is true, then hides the panel with OK after 0.4 s.
    /// </summary>
    private void RewardFinished(bool success = false)
    {
        FlyProps(success);
        this.RunActions(new MTDelayTime(0.4f), new MTCallFunc(() =>
            PopupPanelManager.Current.HideDailyBonus(this, PopupPanelCloseType.OK)));
    }
}
