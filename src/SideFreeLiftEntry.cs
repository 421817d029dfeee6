/*
 * Ad entry for energy. It takes its open state, award id and award amount from the shared
 * EnergyAdModel singleton.
 */
using UnityEngine;
using QuabeRex;

public class SideFreeLiftEntry : SideADEntryBase
{
    public override bool IsOpen
    {
        get {
            return TTSingleton<EnergyAdModel>.Instance.IsOpen();
        }
    }

    public override AdEntry adEntry()
    {
        return AdEntry.rewardVideoAd_GetEnergy;
    }

    public override AwardGainType awardGainType
    {
        get { return AwardGainType.mapADEnergy; }
    }

    /// <summary>
    /// Clicking clears EnergyAdModel.currentEnergyBoxIsOpen. Reward pays out only while that flag
    /// is false, so no reward is given if the flag is set again before the reward arrives.
    /// </summary>
    public override void OnClick()
    {
        base.OnClick();
        EnergyAdModel.currentEnergyBoxIsOpen = false;
    }

    public override void Reward(TrackAdsAction action)
    {
        if(!EnergyAdModel.currentEnergyBoxIsOpen)
            base.Reward(action);
    }

    protected override void InitAward()
    {
        base.InitAward();
        // InitReward runs first so that awardId and awardNum are read after the model refreshes
        // them.
        TTSingleton<EnergyAdModel>.Instance.InitReward();
        awardId = TTSingleton<EnergyAdModel>.Instance.awardId;
        awardNum = TTSingleton<EnergyAdModel>.Instance.awardNum;
    }
}
