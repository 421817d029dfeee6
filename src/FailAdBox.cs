/*
 * Popup shown after a level failure that offers a rewarded video in exchange for a starting prop
 * picked by LevelFailAdMgr. It listens to the ad SDK reward callbacks from Awake until OnDestroy.
 * A granted reward records the play and continues with the prop, an abandoned video continues with
 * no prop, and a closed video restores music and buttons. Every exit goes through GotoEndBox,
 * which hides this box and shows the end box, first inserting a free gift box when one is pending.
 * startProp is the value handed to the end box, so setting it to None is what withholds the prop.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;

public class FailAdBox : PopupPanel
{
    /// <summary>
    /// Set when the box is shown and set to None on the paths that give no prop; the end box
    /// receives whatever value it holds at the end.
    /// </summary>
    private StartPropType startProp;

    public List<Button> switchBtns;
    public List<GameObject> props;
    public Text title;
    public Text desc;
    public Text play;

    protected override void Awake()
    {
        base.Awake();
        // Handlers are added here and removed in OnDestroy, so they stay attached for the whole
        // life of this object.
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

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        startProp = LevelFailAdMgr.GetProp();
        // Only the icon for the picked prop is activated; None or any other value activates none,
        // and other icons keep their current state.
        switch (startProp)
        {
            case StartPropType.Stripe:
                props[0].SetActive(true);
                break;
            case StartPropType.Square:
                props[1].SetActive(true);
                break;
            case StartPropType.ColorBomb:
                props[2].SetActive(true);
                break;
        }

        LangConfig lang = LangConfig.Current;
        title.text = lang.GetLangByKey("adLoseShow.title");
        // The prop name key is the prefix plus the enum name; Stripe gives
        // "startProp.name.Stripe".
        desc.text = lang.GetLangByKeyFormat("adLoseShow.desc", lang.GetLangByKey("startProp.name." + startProp));
        play.text = lang.GetLangByKey("adLoseShow.button");

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_LevelFail_GetStartProp, UserModel.GetSystemId(SysteItemType.StartProp, (int)startProp), 1, TrackAdsLoseCause.None);
    }

    void OnRewardVideoAdClicked(string placeId, string msg)
    {

    }

    void OnRewardVideoAdDisplayed(string placeId, string msg)
    {

    }

    void OnRewardVideoAdClosed(string placeId, string msg)
    {
        if (GameManager.Instance.User.MusicEnabled)
        {
            SoundManager.Instance.ResumeBGMusic();
        }

        // Buttons come back on any close, whether or not the reward was granted.
        SwitchButtons(true);
    }

    void OnRewardVideoAdReward(string placeId, string msg)
    {
        DebugEx.Log("FailAdBox", "观看视频成功发奖", Color.red);

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_LevelFail_GetStartProp, 0, 0, TrackAdsLoseCause.None);

        Reward();
        GotoEndBox();
    }

    void OnRewardVideoAdDontReward(string placeId, string msg)
    {
        DebugEx.Log("FailAdBox", "观看视频不发奖", Color.red);

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_LevelFail_GetStartProp, 0, 0, TrackAdsLoseCause.None);
        // Set to None before GotoEndBox, so the end box gets no prop.
        startProp = StartPropType.None;
        GotoEndBox();
    }

    /// <summary>
    /// Defaults to Goto for the ad paths; OnClose passes Close instead.
    /// </summary>
    void GotoEndBox(PopupPanelCloseType closeType = PopupPanelCloseType.Goto)
    {
        PopupPanelManager.Current.HideFailAdBox(this, PopupPanelWayType.Normal, closeType);
        // When a level free gift is pending, the flag is cleared first so it is offered only once.
        // The end box is then opened from the gift box callback instead of right away, and that
        // callback reads startProp when it runs.
        if (GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift)
        {
            GameManager.Instance.User.freeGiftDataStatus.CouldGainLevelFreeGift = false;
            PopupPanelManager.Current.ShowFreeGiftBox(new FreeGiftBoxParam(FreeGiftGainType.LevelFailedGift, () =>
            {
                PopupPanelManager.Current.ShowEndBox(startProp);
            }));
        }
        else
        {
            PopupPanelManager.Current.ShowEndBox(startProp);
        }
    }

    /// <summary>
    /// Records one ad play: a timestamp plus the level-fail and reward video counters on the user,
    /// and a play count and last show time for the level_fail ad slot. It then tracks the given
    /// action with the prop's system id.
    /// </summary>
    void Reward(TrackAdsAction action = TrackAdsAction.RewardBonus)
    {
        var user = GameManager.Instance.User;
        user.LevelFailAdPlayStamp = TimeUtil.GetTimeStamp();
        user.LevelFailAdPlayTimes++;
        user.RewardVideoPlayTimes++;  // 奖励视频广告 播放次数

        AdDataElementModel elemenetData = user.AdData.GetAdElementData(AdSlot.level_fail);
        elemenetData.AdPlayTimes++;
        elemenetData.LastShowTime = TimeUtil.GetTimeStamp();

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, action, AdEntry.rewardVideoAd_LevelFail_GetStartProp, UserModel.GetSystemId(SysteItemType.StartProp, (int)startProp), 1, TrackAdsLoseCause.None);
    }

    void SwitchButtons(bool state)
    {
        for (int i = 0; i < switchBtns.Count; i++)
        {
            Button btn = switchBtns[i];
            // Unity's null test skips list entries that are missing or destroyed.
            if (btn)
            {
                var callState = state ? UnityEngine.Events.UnityEventCallState.RuntimeOnly : UnityEngine.Events.UnityEventCallState.Off;
                // Three switches change together: the first persistent onClick listener (index 0),
                // the component's enabled flag and interactable.
                btn.onClick.SetPersistentListenerState(0, callState);   // 只有编辑器方式有效
                btn.enabled = state;
                btn.interactable = state;
            }
        }
    }

    public void OnClose()
    {
        // Closing without watching gives no prop.
        startProp = StartPropType.None;
        GotoEndBox(PopupPanelCloseType.Close);
    }

    public void OnPlay()
    {
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_LevelFail_GetStartProp, 0, 0, TrackAdsLoseCause.None);
        GameManager.Instance.EvtelorHelper.AdTrack(7);
        // Started before ShowAd, so the buttons are switched back on after 2 unscaled seconds
        // whether or not an ad callback arrives.
        StartCoroutine(HandleBlock());
        if (AdManager.Instance.ShowAd(AdEntry.rewardVideoAd_LevelFail_GetStartProp))
        {
            SwitchButtons(false);

            if (GameManager.Instance.User.MusicEnabled)
            {
                SoundManager.Instance.StopBGMusic();
            }

            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_LevelFail_GetStartProp, 0, 0, TrackAdsLoseCause.None);
        }
        else
        {
            // When the ad cannot be shown the player still gets the prop: the play is recorded as
            // PlayFailedWithReward and the flow continues with startProp unchanged.
            Reward(TrackAdsAction.PlayFailedWithReward);
            GotoEndBox();
        }
    }

    System.Collections.IEnumerator HandleBlock()
    {
        // WaitForSecondsRealtime ignores Time.timeScale, so the delay runs even while the game is
        // paused.
        yield return new WaitForSecondsRealtime(2f);
        SwitchButtons(true);
    }
}
