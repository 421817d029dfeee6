

/// <summary>
/// Decides whether the watch-an-ad-for-energy entry is available and works out which item, and how
/// much of it, the ad rewards, storing the result in awardId and awardNum.
/// </summary>
public class EnergyAdModel : TTSingleton<EnergyAdModel> {
    public int awardId;
    public int awardNum;
    public static bool currentEnergyBoxIsOpen = false;
    public EnergyAdModel() : base() {

    }

    public bool IsOpen() {
        if (QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.IsFull) {
            //满了就不看了
            DebugEx.Log("KWT", "体力已满，不显示看视频获取体力的入口", AdManager.COLOR);
            return false;
        }

        if (!QuabeRex.Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_GetEnergy)) {
            return false;
        }
        return true;
    }

    public void InitReward() {
        var adConfig = QuabeRex.Singleton<AdManager>.Instance.GetAdConfig(AdSlot.storeReward);

        // With no ad config, the previous award values stay as they were.
        if (adConfig == null) {
            return;
        }

        ///Type：（1：固定）（2：转满）(3:无限体力(分钟))
        if (adConfig.AddType == 1) {
            awardId = UserModel.GetSystemId(SysteItemType.Energy, 1);
            awardNum = (int)adConfig.Lives;
        }
        else if (adConfig.AddType == 2) {
            awardId = UserModel.GetSystemId(SysteItemType.Energy, 1);
            // Fill-up mode grants exactly the missing energy; with a maximum of 5 and 2 held, the
            // award is 3.
            awardNum = (int)QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.MaxEnergy - QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.Energy;
        }
        else if (adConfig.AddType == 3) {
            awardId = UserModel.GetSystemId(SysteItemType.UnlimitEnergy, 1);
            // Converts seconds to whole minutes with integer division, so 90 seconds gives 1.
            awardNum = (int)adConfig.UnlimitedLifeValidSeconds / 60;
        }
    }
}
