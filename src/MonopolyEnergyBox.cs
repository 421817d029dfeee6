/*
 * Popup that sells dice for diamonds or grants them for a rewarded video. It subscribes to the ad
 * SDK's reward callback while shown and unsubscribes on hide, so the handler only acts while the
 * box is open. The handler checks the place id, counts the watched video, adds the ad config's
 * RewardDice and closes the box. Buying checks cash first and shows a tip instead of closing when
 * cash is short.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// More monopoly dice: buy monopolyBuyDice of them for diamonds, or watch a reward video for the
/// ad slot's RewardDice while videos are allowed.
/// </summary>
public class MonopolyEnergyBox : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private Text _buyNumText;
    [SerializeField] private Text _priceText;
    [SerializeField] private Button _videoButton;
    [SerializeField] private Text _tipText;

    private MonopolyDataModel model
    {
        get { return Singleton<GameManager>.Instance.User.monopolyModel; }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // This is paired with the removal in OnHideEffectStart. Without that removal, the static
        // event would keep calling this box after it is hidden.
        AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
        _descText.text = LangConfig.Current.GetLangByKey("monopoly.buyDice.desc");
        _buyNumText.text = "x" + MonopolyCommonConfig.monopolyBuyDice;
        _priceText.text = MonopolyCommonConfig.monopolyDiamondPriceOfBuyDice.ToString();
        _videoButton.gameObject.SetActive(model.CanPlayVideo());
        _tipText.gameObject.SetActive(false);
    }

    protected override void OnHideEffectStart()
    {
        AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
        base.OnHideEffectStart();
    }

    public void OnBuy()
    {
        UserModel user = Singleton<GameManager>.Instance.User;
        int price = MonopolyCommonConfig.monopolyDiamondPriceOfBuyDice;
        // With a price of 10 and 9 diamonds, the tip appears and nothing is spent; with exactly 10
        // diamonds, the purchase goes through.
        if (user.Cash < price)
        {
            _tipText.text = LangConfig.Current.GetLangByKey("monopoly.buyDice.noDiamond");
            _tipText.gameObject.SetActive(true);
            return;
        }
        user.ReduceCash(price, true, UseCashType.MonopolyEnergy);
        model.AddHP(MonopolyCommonConfig.monopolyBuyDice, TrackMonopolyDiceGainSource.Buy);
        EventManager.ExecuteEvent<int>(TTEvent.OnDiceBuySucceed.ToString(), MonopolyCommonConfig.monopolyBuyDice);
        PopupPanelManager.Current.HideMonopolyEnergyBox(this, PopupPanelCloseType.OK);
    }

    public void OnWatchVideo()
    {
        if (model.CanPlayVideo()) AdManager.Instance.ShowAdEx(AdEntry.rewardVideoAd_Monopoly_Energy);
    }

    private void OnRewardVideoAdReward(string placeId, string msg)
    {
        // Rewards for other ad slots also arrive here and are ignored.
        if (!AdManager.CheckPlaceIdMatch(placeId, AdSlot.rewardVideoGetDice)) return;
        model.HasPlayVideoTime++;
        model.AddHP(MonopolyController.adConfig.RewardDice, TrackMonopolyDiceGainSource.Video);
        PopupPanelManager.Current.HideMonopolyEnergyBox(this, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideMonopolyEnergyBox(this, PopupPanelCloseType.Close);
    }

    public override void BoxOverlayClick()
    {
        // Clicking outside the box closes it the same way the close button does.
        base.BoxOverlayClick();
        OnClose();
    }
}
