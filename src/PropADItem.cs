/*
 * A purchase row that gives the prop for watching a rewarded video instead of paying cash. It
 * reuses the base row setup, then shows FREE without a discount and hands clicks to the box's ad
 * flow.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 广告道具购买项
/// </summary>
public class PropADItem : PropBuyItem
{
    public override void UpdatePropPayItem(PropBuyBox propBuyBox, PropPayItem item, PropPayItem baseItem)
    {
        base.UpdatePropPayItem(propBuyBox, item, baseItem);


        discount.SetActive(false);
        priceText.text = "FREE";


        SwitchBtn(true);
    }

    public override void SwitchBtn(bool active)
    {
        // Stays disabled, even when the box enables buttons, unless the AdManager reports that
        // this ad entry can play.
        buyBtn.interactable = active && QuabeRex.Singleton<AdManager>.Instance.CanPlay(AdEntry.rewardVideoAd_AddEquipment);
    }

    public override void OnBuy()
    {
        if (this._item == null)
        {
            Debug.LogError("[StartPropBuyItem] OnBuy _item = null");
            return;
        }

        this._propBuyBox.OnWatchAD(this, this._item);
    }
}
