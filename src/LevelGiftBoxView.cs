/*
 * Provides a map side entry that awards diamonds, where the award type and the click path depend
 * on whether freeGiftDataStatus requires a video ad. A click first refreshes the award to the
 * diamond item and the current status amount. It then either defers to the base ad flow or rewards
 * at once and hides itself. The OnMapSideADEntryChange event hides it the same way.
 */
using QuabeRex;
using UnityEngine;


public class LevelGiftBoxView : SideADEntryBase
{
    public EventTriggerListener _listener = null;

    private void Start()
    {
        if (null != _listener)
        {
        }
    }
    public override AwardGainType awardGainType { 
        get
        {
            if (GameManager.Instance.User.freeGiftDataStatus.NeedPlayVideoAd)
            {
                return AwardGainType.levelADDiamond;
            }
            else
            {
                return AwardGainType.levelFreeDiamond;
            }
        }
    }

    public override AdEntry adEntry() {
        return AdEntry.rewardVideoAd_FreeGift_Level_Watch;
    }

    protected override Vector3 awardFlyStartPos {
        get { return transform.position; }
    }

    protected override void Awake() {
        base.Awake();
        EventManager.RegisterEvent(TTEvent.OnMapSideADEntryChange.ToString(), OnAdEntryChange);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        EventManager.UnregisterEvent(TTEvent.OnMapSideADEntryChange.ToString(), OnAdEntryChange);
    }

    protected override void InitAward() {
        base.InitAward();
        // Refreshed on every click so the amount follows the current free-gift status.
        awardId = UserModel.GetSystemId(SysteItemType.Diamond);
        awardNum =GameManager.Instance.User.freeGiftDataStatus.Diamond;
    }

    public override void OnClick() {
        InitAward();
        if (GameManager.Instance.User.freeGiftDataStatus.NeedPlayVideoAd)
        {
            base.OnClick(); 
            return;
        }
        Reward(TrackAdsAction.RewardBonus);
        OnAdEntryChange();
    }

    void OnFlyPropsFinish()
    {
    }

    void OnAdEntryChange( )
    {
        // Only an active entry is hidden, so repeated change events call HideFreeGiftBox once per
        // activation.
        if (gameObject.activeInHierarchy)
        {
            gameObject.SetActive(false);
            LevelController.Current.HideFreeGiftBox();
        }
    }
}
