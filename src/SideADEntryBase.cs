/*
 * Base component for a side button that plays a rewarded video ad and grants an award. Subclasses
 * supply the ad entry, award gain type and fly start position, and fill awardId and awardNum in
 * InitAward. Awake calls InitAward after subscribing to the AdSDK reward callbacks, and OnDestroy
 * unsubscribes them. OnClick shows a mask box, and PlayAD asks AdManager to show the ad; if the ad
 * can't be shown, the reward is granted at once. The callbacks act only when the object is active
 * and the placement id matches this entry's slot. Reward updates play counters and timestamps,
 * tracks the event, grants the award and flies reward icons.
 */
using UnityEngine;

public class SideADEntryBase : MonoBehaviour
{
    protected int awardId;
    protected int awardNum;

    public virtual bool IsOpen { get { return true; } }

    public virtual AdEntry adEntry()
    {
        return AdEntry.rewardVideoAd_FreeGift_Level;
    }

    public virtual AwardGainType awardGainType
    {
        get { return AwardGainType.mapADDiamond; }
    }

    protected virtual Vector3 awardFlyStartPos
    {
        get { return Vector3.zero; }
    }
    protected virtual void InitAward()
    {

    }
    protected virtual void Awake()
    {
        // The callbacks are static events shared by every entry. That is why each handler checks
        // the active state and the placement id before acting.
        AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;
        // Runs after subscribing, so subclasses can set awardId and awardNum before any callback
        // uses them.
        InitAward();
    }
    protected virtual void OnDestroy()
    {
        AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
    }

    private void OnRewardVideoAdClicked(string placeId, string msg)
    {
    }

    private void OnRewardVideoAdDisplayed(string placeId, string msg)
    {
    }

    private void OnRewardVideoAdClosed(string placeId, string msg="")
    {
        // Hidden entries ignore ad callbacks meant for other buttons.
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!AdManager.CheckPlaceIdMatch(placeId, AdManager.Instance.AdEntry2AdSlot(adEntry())))
        {
            return;
        }

        if (GameManager.Instance.User.MusicEnabled)
        {
            // Resumes the music stopped in PlayAD, but only if music is enabled.
            SoundManager.Instance.ResumeBGMusic();
        }

        // Closes the mask opened by OnClick and raises the event that makes SideBar place its
        // entries again.
        QuabeRex.EventManager.ExecuteEvent(TTEvent.CloseADMaskBox.ToString());
        QuabeRex.EventManager.ExecuteEvent(TTEvent.OnMapSideADEntryChange.ToString());
    }

    protected virtual void OnRewardVideoAdReward(string placeId, string msg)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!AdManager.CheckPlaceIdMatch(placeId, AdManager.Instance.AdEntry2AdSlot(adEntry())))
        {
            return;
        }

        // Tracks that the video played to the end before the reward is granted.
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, adEntry(),awardId,awardNum);

        Reward(TrackAdsAction.RewardBonus);
        OnRewardVideoAdClosed(string.Empty);
    }

    protected virtual void OnRewardVideoAdDontReward(string placeId, string msg)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!AdManager.CheckPlaceIdMatch(placeId, AdManager.Instance.AdEntry2AdSlot(adEntry())))
        {
            return;
        }

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed, adEntry(), awardId, awardNum);
        OnRewardVideoAdClosed(string.Empty);
    }

    public virtual void OnClick()
    {
        PopupPanelManager.Current.ShowADMaskBox();
        PlayAD();   

    }

    public void PlayAD()
    {
        // When the ad can't be shown, the reward is still granted, marked PlayFailedWithReward.
        // The mask is then closed right away, since no close callback will arrive.
        if (!AdManager.Instance.ShowAd(adEntry()))
        {
            Reward(TrackAdsAction.PlayFailedWithReward);
            QuabeRex.EventManager.ExecuteEvent(TTEvent.OnMapSideADEntryChange.ToString());
            QuabeRex.EventManager.ExecuteEvent(TTEvent.CloseADMaskBox.ToString());
        }
        else if (GameManager.Instance.User.MusicEnabled)
        {
            // Music is stopped only for an ad that actually starts, matching the resume in the
            // close handler.
            SoundManager.Instance.StopBGMusic();
        }
    }

    public virtual void Reward(TrackAdsAction action)
    {
        var user = GameManager.Instance.User;
        // 增加播放總數
        user.RewardVideoPlayTimes ++;

        //增加单项播放数量次数
        AdDataElementModel adData = GameManager.Instance.User.AdData.GetAdElementData(AdManager.Instance.AdEntry2AdSlot(adEntry()));
        // The element returned for this entry's slot is changed in place. Its play count and last
        // show time (Unix seconds) belong to that slot.
        adData.AdPlayTimes++;

        adData.LastShowTime = QuabeRex.Utils.TimeUtil.GetTimeStamp(QuabeRex.Utils.TimeUtil.TimeUnit.Seconds);
        AdManager.ResetLevelInterval(AdManager.Instance.AdEntry2AdSlot(adEntry()));

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.RewardBonus, adEntry(), awardId, awardNum);
        var awards = new System.Collections.Generic.List<SystemAwardItem>
        {
            new SystemAwardItem(awardId,awardNum)
        };

        var type = SysteItemType.Diamond;
        int subType = 1;
        // The out parameters overwrite the Diamond/1 defaults with the item type and subtype for
        // awardId.
        UserModel.GetTypeBySystemId(awardId, out type, out subType);
        // Unlimited energy is granted without a fly animation and instead raises the
        // NeedShowUnlimitTip change. Every other type flies its icons from awardFlyStartPos.
        if (type == SysteItemType.UnlimitEnergy)
        {
            GameManager.Instance.User.GainAwards(awards, awardGainType, false);
            QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.NeedShowUnlimitTip.ToString(), 0, 0);
        }
        else
        {
            GameManager.Instance.User.GainAwards(awards, awardGainType, false);
            FlyReward(type, subType, awardNum);
        }
    }

    void FlyReward(SysteItemType type, int subType, int num)
    {
        // When the flight ends, OnFlyPropsFinish runs.
        FlyPropsManager.current.FlyProps(type, subType, awardFlyStartPos, num, 3, OnFlyPropsFinish);
    }

    void OnFlyPropsFinish()
    {
        // Pushes the current cash and energy so bound displays refresh after the icons land.
        QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.UserCash.ToString(), GameManager.Instance.User.Cash, 0);
        QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.UserEnergy.ToString(), GameManager.Instance.User.EnergyStatus.Energy, 0);
    }
}
