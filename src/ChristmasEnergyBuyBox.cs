/*
 * A popup that sells a full set of bells for diamonds. On show it fills in the bell cap and the
 * price and hides the tip line. A buy is refused with a tip when the bells are already full or the
 * player lacks the diamonds, and the box then stays open. Otherwise the buy takes the diamonds,
 * fills the bells, tracks the gain and closes with OK.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Refills the Christmas bells to full for diamonds (christmasDiamondPriceOfFullBells).
/// </summary>
public class ChristmasEnergyBuyBox : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private Text _priceText;
    [SerializeField] private Text _tipText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKeyFormat("christmas.buyBells.desc", ChristmasConfig.christmasBellsMax);
        _priceText.text = ChristmasConfig.christmasDiamondPriceOfFullBells.ToString();
        _tipText.gameObject.SetActive(false);
    }

    public void OnBuy()
    {
        UserModel user = QuabeRex.Singleton<GameManager>.Instance.User;
        EnergyModel bells = QuabeRex.Singleton<ChristmasManager>.Instance.ChristmasEnergyModel;
        int price = ChristmasConfig.christmasDiamondPriceOfFullBells;
        // Without a running event's bell model the click does nothing and the box stays open.
        if (bells == null) return;
        // Full bells: nothing to sell.
        string tip = bells.IsFull ? "fullHeart.full.num" : user.Cash < price ? "christmas.buyBells.noDiamond" : null;
        // Full bells are checked before cash, so a player with full bells and no diamonds gets the
        // full tip. Example: with a price of 100, Cash 80 and 2 of 5 bells, the no-diamond key is
        // shown.
        if (tip != null)
        {
            _tipText.text = LangConfig.Current.GetLangByKey(tip);
            _tipText.gameObject.SetActive(true);
            return;
        }
        user.ReduceCash(price, true, UseCashType.BuyChristmasEnergy);
        // Max keeps any bells already above the cap: 2 of 5 becomes 5, while 7 stays 7.
        bells.CurEnergy = Mathf.Max(bells.CurEnergy, ChristmasConfig.christmasBellsMax);
        Tracker.Instance.TrackGotChBell(ChristmasConfig.christmasBellsMax, 1);
        PopupPanelManager.Current.HideChristmasEnergyBuyBox(this, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideChristmasEnergyBuyBox(this, PopupPanelCloseType.Close);
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClose();
    }
}
