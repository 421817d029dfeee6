/*
 * Ad entry that grants diamonds. It is open only while the ad manager can play its reward-video
 * entry. Its award is one diamond item, with the amount taken from the map ad slot's config.
 */
using UnityEngine;
using QuabeRex;

public class SideDiamondADEntry : SideADEntryBase
{
    public override bool IsOpen
    {
        get {
            if (!Singleton<AdManager>.Instance.CanPlay(adEntry()))
            {
                return false;
            }
            return true;
        }
    }

    public override AdEntry adEntry()
    {
        return AdEntry.rewardVideoAd_FreeGift_Icon_Watch;
    }

    public override AwardGainType awardGainType
    {
        get { return AwardGainType.mapADDiamond; }
    }

	protected override void InitAward ()
	{
		base.InitAward ();
		AdConfig config = Singleton<AdManager>.Instance.GetAdConfig(AdSlot.map);
		// Without a map ad config, the award keeps whatever base.InitAward set.
		if(config == null)
			return;
		awardId = UserModel.GetSystemId(SysteItemType.Diamond, 1);
		awardNum = config.Diamonds;
	}

    protected override void Awake()
    {
        base.Awake();
	}
}
