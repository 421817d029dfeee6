/*
 * A popup that offers the player extra week-race chances, either by watching a rewarded video or
 * by paying cash at a price that rises with each purchase. Opening the popup calls UpdateView,
 * which fills its labels from the user's saved data and config and decides which offer sections to
 * show. The watch-ad path puts up a blocking overlay and starts the ad; the ad SDK's static reward
 * events then come back to OnRewardFinished, which grants the chances and closes the popup. The
 * model bindings and ad subscriptions made in Awake are removed in OnDestroy.
 */
using System.Collections;
using QuabeRex;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class WeekRaceGetChanceBox : PopupPanel
{
    public Text title1;
    public Text title2;
    public Text moneyNumLabel;

    public GameObject playLevelContent;
    public Text playLevelContentLabel;
    public Text playLevelContentTimerLabel;
    public Text playLevelContentNumLabel;

    public GameObject playLevelContentButton;

    public GameObject dailyFreeChanceTip;
    public Text dailyFreeChanceTipLabel;
    public Text dailyFreeChanceTipTimerLabel;
    public Text dailyFreeChanceTipNumLabel;
    public Text playLevelContentButtonText;


    public GameObject watchAdContent;
    public Text watchAdContentNumLabel;
    public Text watchAdContentPlayButtonLabel;

    public GameObject buyDiamondContent;
    public Text buyDiamondNum;

    /// <summary>
    /// Overlay that swallows input while an ad request is pending; isBlock mirrors its state so
    /// button handlers can bail out early.
    /// </summary>
    public GameObject block;
    public bool isBlock = false;
    public static bool isGoToWatchAd = false;

    /// <summary>
    /// Subscribes to cash changes, the week-race day rollover and every rewarded-video event before
    /// the base panel initialises.
    /// </summary>
    protected override void Awake()
    {
        ModelBinder.BindProp(ModelPropKey.UserCash.ToString(), OnCashChanged);
        ModelBinder.BindProp(ModelPropKey.OnWeekRaceNewDayStart.ToString(), OnNewDayStart);
        AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;
        base.Awake();
    }

    /// <summary>
    /// Removes exactly the subscriptions added in Awake, so the static ad events and model bindings
    /// stop calling into a destroyed panel.
    /// </summary>
    protected override void OnDestroy()
    {
        ModelBinder.UnbindProp(ModelPropKey.UserCash.ToString(), OnCashChanged);
        ModelBinder.UnbindProp(ModelPropKey.OnWeekRaceNewDayStart.ToString(), OnNewDayStart);
        AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
        base.OnDestroy();
    }

    /// <summary>
    /// A normal popup slides down, a recovered panel fades back in, and any other way of showing
    /// has no animation.
    /// </summary>
    protected override PopupEffectType GetEffectTypeByWayType(PopupPanelWayType showType)
    {
        if (showType == PopupPanelWayType.Popup)
        {
            return PopupEffectType.SLIDE_DOWN;
        }
        if (showType == PopupPanelWayType.Recover)
        {
            return PopupEffectType.FADE;
        }
        return PopupEffectType.NONE;
    }

    protected override void PlayShowEffectSound()
    {
        SoundManager.Instance.PopupWindowDown();
    }
    protected override void PlayHideEffectSound()
    {
        SoundManager.Instance.PopupWindowUp();
    }

    private void OnNewDayStart(object obj)
    {
        Debug.Log("Invoke new day start");
        UpdateView();
    }

    /// <summary>
    /// Rebuilds every label and section from current data. It runs on show, on a new race day and
    /// two seconds after an ad is requested. It resets the overlay so a stale block from an earlier
    /// ad attempt does not linger.
    /// </summary>
    private void UpdateView()
    {
        LangConfig cfg = LangConfig.Current;
        title1.text = cfg.GetLangByKey("Get 1 Chance");
        playLevelContentLabel.text = cfg.GetLangByKeyFormat("lemonStand.levelEarnChance.desc", CommonConfig.lemonStandLevelEarnChanceCount);
        watchAdContentPlayButtonLabel.text = cfg.GetLangByKey("lemonStand.adEarnChance.button");
        playLevelContentButtonText.text = cfg.GetLangByKey("common.play"); ;

        moneyNumLabel.text = Singleton<GameManager>.Instance.User.Cash.ToString();

        block.SetActive(false);
        isBlock = false;
        int playLevelChanceCount = Singleton<GameManager>.Instance.User.WeekRaceStatus.ChanceCountOfPlayLevel;
        int playLevelChanceMaxCount = CommonConfig.lemonStandLevelEarnChanceLimit;
        // Shown as "used/limit", e.g. 2 level-earned chances out of a limit of 5 reads "2/5".
        playLevelContentNumLabel.text = playLevelChanceCount.ToString() + "/" + playLevelChanceMaxCount.ToString();

        int watchAdCount = Singleton<GameManager>.Instance.User.AdData.GetAdElementData(AdSlot.weekCompetition).AdPlayTimes;
        int watchAdMaxCount = Singleton<InstanceWeekRaceActivityHelper>.Instance.adConfig.MaxTimes;
        watchAdContentNumLabel.text = watchAdCount.ToString() + "/" + watchAdMaxCount.ToString();

        int buyCount = Singleton<GameManager>.Instance.User.WeekRaceData.BuyTimes;
        int dailyFreeChanceCount = CommonConfig.lemonStandDailyFreeChanceCount;
        int contentToFillCount = 0;

        // Every section is hidden first, and the checks below re-enable only the offers that apply
        // right now.
        playLevelContent.SetActive(false);
        watchAdContent.SetActive(false);
        buyDiamondContent.SetActive(false);
        dailyFreeChanceTip.SetActive(false);

        // The ad offer appears only when the ad manager reports that this entry can play. Showing
        // it is also tracked as an entry impression.
        if (Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_WeekRace_GetChance))
        {
            watchAdContent.SetActive(true);
            contentToFillCount++;
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_WeekRace_GetChance, 0, 1);
        }

        // At this point the counter is 0 or 1, so the buy-with-cash section is shown in every
        // case.
        if (contentToFillCount < 2)
        {
            buyDiamondContent.SetActive(true);
            // The price list is indexed by how many chances were already bought, and the last
            // price is reused after the list runs out. For example, with three prices and five
            // purchases, index 2 is used.
            if ((buyCount) < CommonConfig.lemonStandChancePrice.Count)
            {
                buyDiamondNum.text = CommonConfig.lemonStandChancePrice[(buyCount)].ToString();
            }
            else
            {
                buyDiamondNum.text = CommonConfig.lemonStandChancePrice[CommonConfig.lemonStandChancePrice.Count - 1].ToString();
            }
            contentToFillCount++;
        }
    }

    /// <summary>
    /// The view is refreshed before the show animation starts, so the panel never slides in with
    /// stale numbers.
    /// </summary>
    protected override void OnShowEffectStart()
    {
        UpdateView();
        base.OnShowEffectStart();
    }

    /// <summary>
    /// Time of the last countdown refresh, shared by both timer labels, so together they update at
    /// most every half second.
    /// </summary>
    private float lastUpdate;
    private string timeStr;

    private void Update()
    {
        if (playLevelContentTimerLabel.gameObject.activeSelf && Time.time - lastUpdate > 0.5f)
        {
            var nextDay = TimeUtil.FromUTCTimestamp(Singleton<InstanceWeekRaceActivityHelper>.Instance.currentUTCTime);
            // Time left until the end of the current race day. Whole days are folded into the hour
            // count, so 1 day 2 h 5 m 9 s prints as "26:05:09".
            var diff = TimeUtil.GetDayEnd(nextDay) - nextDay;
            var hours = diff.Hours + diff.Days * 24;
            timeStr = string.Format("{0:00}:{1:00}:{2:00}", hours, diff.Minutes, diff.Seconds);
            playLevelContentTimerLabel.text = timeStr;
            lastUpdate = Time.time;
        }

        if (dailyFreeChanceTipTimerLabel.gameObject.activeSelf && Time.time - lastUpdate > 0.5f)
        {
            var nextDay = TimeUtil.FromUTCTimestamp(Singleton<InstanceWeekRaceActivityHelper>.Instance.currentUTCTime);
            var diff = TimeUtil.GetDayEnd(nextDay) - nextDay;
            var hours = diff.Hours + diff.Days * 24;
            timeStr = string.Format("{0:00}:{1:00}:{2:00}", hours, diff.Minutes, diff.Seconds);
            dailyFreeChanceTipTimerLabel.text = timeStr;
            lastUpdate = Time.time;
        }
    }

    /// <summary>
    /// The Unity null check skips the cleanup when the panel object has already been destroyed.
    /// </summary>
    public void OnClose()
    {
        if (this != null)
        {
            block.SetActive(false);
            isBlock = false;
            PopupPanelManager.Current.HideWeekRaceGetChanceBox(this, PopupPanelCloseType.Close);
        }
    }

    /// <summary>
    /// Escape closes the popup only when the base panel allows escaping. Returning true tells the
    /// caller the key was handled.
    /// </summary>
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        OnClose();
        return true;
    }

    public void OnCashChanged(object data)
    {
        moneyNumLabel.text = Singleton<GameManager>.Instance.User.Cash.ToString();
    }

    /// <summary>
    /// The popup closes and the week-race UI is hidden before the next unplayed level starts. For
    /// example, with a highest cleared level of 40, level 41 starts.
    /// </summary>
    public void OnPlayLevelButtonClick()
    {
        OnClose();
        MapController.current.SetWeekRaceUIActive(false, TrackEnterWeekRaceUIType.ClickWeekRaceEntry);
        MapController.current.StartLevel(Singleton<GameManager>.Instance.User.CurrMaxLevel + 1, false);
    }

    /// <summary>
    /// A tap is ignored while the overlay is up, so repeated taps cannot start several ad requests.
    /// </summary>
    public void OnWatchAdButtonClick()
    {
        if (isBlock)
        {
            return;
        }
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_WeekRace_GetChance, 0, 1);
        Singleton<GameManager>.Instance.EvtelorHelper.AdTrack(2);
        StartCoroutine(PlayRewardVideo());
        return;
    }

    /// <summary>
    /// The overlay goes up and one frame passes so it can render before the ad call.
    /// DelayHandlerBlock then lifts it after two seconds whatever the ad outcome, and if no reward
    /// ad is ready the overlay is lifted at once.
    /// </summary>
    IEnumerator PlayRewardVideo()
    {
        block.SetActive(true);
        isBlock = true;
        yield return null;
        StartCoroutine(DelayHandlerBlock());
        if (AdSDK.isRewardReady())
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_WeekRace_GetChance, 0, 1);
            if (Singleton<GameManager>.Instance.User.MusicEnabled)
            {
                // Background music is paused during the video and resumed in OnRewardFinished.
                SoundManager.Instance.StopBGMusic();
            }
            // This helper flag is set while the player is away in an ad, and OnRewardFinished
            // clears it again.
            InstanceWeekRaceActivityHelper.isGoToWatchAd = true;
            if (!Singleton<AdManager>.Instance.ShowAd(AdEntry.rewardVideoAd_WeekRace_GetChance))
            {
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailedWithReward, AdEntry.rewardVideoAd_WeekRace_GetChance, 0, 1);
                // When the ad manager cannot show the ad, the reward is still granted through the
                // success path.
                OnRewardFinished(true);
            }
        }
        else
        {
            block.SetActive(false);
            isBlock = false;
        }
    }

    /// <summary>
    /// Two-second fallback that unblocks and refreshes the panel. The checks on the manager and on
    /// this object keep it from touching a panel that has already been torn down.
    /// </summary>
    IEnumerator DelayHandlerBlock()
    {
        yield return new WaitForSeconds(2);
        if (PopupPanelManager.Current != null && this != null)
        {
            block.SetActive(false);
            isBlock = false;
            UpdateView();
        }
    }

    void OnRewardVideoAdClicked(string placeId, string msg)
    {
    }

    void OnRewardVideoAdDisplayed(string placeId, string msg)
    {
    }

    /// <summary>
    /// Closing the video only lifts the block flag. Granting the reward waits for the separate
    /// reward or abandon event.
    /// </summary>
    void OnRewardVideoAdClosed(string placeId, string msg)
    {
        isBlock = false;
    }

    void OnRewardVideoAdReward(string placeId, string msg)
    {
        OnRewardFinished(true);
    }

    void OnRewardVideoAdDontReward(string placeId, string msg)
    {
        OnRewardFinished(false);
    }

    /// <summary>
    /// Shared end point for the ad flow, reached from the SDK's reward or abandon events or from a
    /// failed show. It resumes music, clears the away-in-ad flag and, on success, records the
    /// rewarded tries and the ad play.
    /// </summary>
    void OnRewardFinished(bool success)
    {
        isBlock = false;
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, success ? TrackAdsAction.RewardBonus : TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_WeekRace_GetChance, 0, 1);
        if (Singleton<GameManager>.Instance.User.MusicEnabled)
        {
            SoundManager.Instance.ResumeBGMusic();
        }
        InstanceWeekRaceActivityHelper.isGoToWatchAd = false;
        InstanceWeekRaceActivityHelper helper = Singleton<InstanceWeekRaceActivityHelper>.Instance;
        if (success)
        {
            // The number of tries granted comes from the week-race ad config, not a fixed count.
            Singleton<GameManager>.Instance.User.WeekRaceData.AddPlayTime(Singleton<InstanceWeekRaceActivityHelper>.Instance.adConfig.RewardTry);
            helper.weekRaceStatus.ChanceCountOfWatchAd += 1;

            AdDataElementModel ad = Singleton<GameManager>.Instance.User.AdData.GetAdElementData(AdSlot.weekCompetition);
            // The play count and the last-show time stored here feed the "played/max" ad label and
            // later ad availability checks.
            ad.AdPlayTimes += 1;
            ad.LastShowTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.RewardBonus, AdEntry.rewardVideoAd_WeekRace_GetChance, 0, 1);
            Tracker.Instance.TrackGotWeekChallenge(1, 3, Singleton<GameManager>.Instance.User.WeekRaceStatus.ID, Singleton<GameManager>.Instance.User.WeekRaceStatus.CycleIndex);
        }
        // An SDK event can arrive after the popup has been destroyed, so the panel is hidden only
        // if it still exists.
        if (PopupPanelManager.Current != null && this != null)
        {
            PopupPanelManager.Current.HideWeekRaceGetChanceBox(this, PopupPanelCloseType.Close);
            block.SetActive(false);
            isBlock = false;
        }
    }

    public void OnUseDiamondButtonClick()
    {
        int buyCount = Singleton<GameManager>.Instance.User.WeekRaceData.BuyTimes;
        // The first price is only a starting value, because both branches below replace it using
        // the same clamped lookup as UpdateView.
        int price = CommonConfig.lemonStandChancePrice[0];
        if (buyCount < CommonConfig.lemonStandChancePrice.Count)
        {
            price = CommonConfig.lemonStandChancePrice[buyCount];
        }
        else
        {
            price = CommonConfig.lemonStandChancePrice[CommonConfig.lemonStandChancePrice.Count - 1];
        }

        // The popup is hidden before the cash check, so on a shortfall the diamond shop opens in
        // its place.
        PopupPanelManager.Current.HideWeekRaceGetChanceBox(this, PopupPanelCloseType.Close);

        // When cash covers the price, it is deducted, one play and one purchase are recorded, and
        // the purchase count raises the next price. Otherwise nothing is charged.
        if (Singleton<GameManager>.Instance.User.Cash >= price)
        {
            Singleton<GameManager>.Instance.User.ReduceCash(price, true, UseCashType.BuyWeekTimes);
            Singleton<GameManager>.Instance.User.WeekRaceData.AddPlayTime(1);
            Singleton<GameManager>.Instance.User.WeekRaceData.AddBuyTime(1);
            Tracker.Instance.TrackGotWeekChallenge(1, 4, Singleton<GameManager>.Instance.User.WeekRaceStatus.ID, Singleton<GameManager>.Instance.User.WeekRaceStatus.CycleIndex);
            Singleton<GameManager>.Instance.EvtelorHelper.UseDiamond(3, 1, 0, price);
        }
        else
        {
            PopupPanelManager.Current.ShowDiamondShopBox(new DiamondShopBoxInfo(PaySourceVia.WeekRaceAddChance));
        }
    }
}
