/*
 * Shows a timed sale offer as a popup and runs its purchase. When the popup opens,
 * OnShowEffectStart takes the OnlineSaleBoxInfo passed in as popup data and looks up the
 * purchasable item it points to, and InitPanel fills in text, prices and reward slots from both.
 * While the panel is enabled, a repeating call copies the manager's countdown text into the panel
 * once per second. OnBuy locks the buttons and starts the purchase with this panel as listener.
 * The two listener callbacks record progress in the shared OnlineSaleDataModel, unlock the buttons
 * and close the box on success.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using QuabeRex.Utils;
using QuabeRex.Purchase;

public class OnlineSaleBox : PopupPanel, SolreTraManagerPurchaseListener
{
    [SerializeField]
    private Text title;
    [SerializeField]
    private Text desc;
    [SerializeField]
    private Text countdown;
    [SerializeField]
    private Text originalPrice;
    [SerializeField]
    private Text discountPrice;
    [SerializeField]
    private Image priceLine;
    [SerializeField]
    private Text discount;
    [SerializeField]
    private Text off;
    [SerializeField]
    private GameObject rewards_firstRow;
    [SerializeField]
    private GameObject rewards_secondRow;
    [SerializeField]
    private RectTransform posOfFirstRow_OneLine;
    [SerializeField]
    private RectTransform posOfFirstRow_TwoLine;
    [SerializeField]
    private RectTransform posOfOKButton_OneLine;
    [SerializeField]
    private RectTransform posOfOKButton_TwoLine;
    [SerializeField]
    private RectTransform payButton;
    [SerializeField]
    private RectTransform iconContentBack;
    [SerializeField]
    private Button okButton;
    [SerializeField]
    private Color okButtonEnableColor;
    [SerializeField]
    private Color okButtonDisableColor;
    [SerializeField]
    private Button closeButton;

    /// <summary>
    /// Set in OnShowEffectStart before InitPanel runs; OnClose and OnBuy read it too, so neither
    /// works before the panel has been shown.
    /// </summary>
    private OnlineSaleBoxInfo info;
    private List<SystemAwardItem> awardItems = new List<SystemAwardItem>();

    private void OnEnable()
    {
        // The first update fires at once (delay 0), then every second, so the label never shows
        // stale text when the panel reappears.
        InvokeRepeating("UpdateCountdown", 0, 1);
    }

    private void OnDisable()
    {
        // Stops the repeating update whenever the panel is disabled; OnEnable restarts it.
        CancelInvoke("UpdateCountdown");
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        info = (OnlineSaleBoxInfo)_popupPanelAnimInfo.data;
        // The reward list comes from the purchasable item named by the sale's content key, not
        // from the sale entry itself.
        awardItems = IAPConfig.Current.GetIAPItemByKey(info.item.content).awardItems;
        InitPanel();
    }

    private void InitPanel()
    {
        var langCfg = LangConfig.Current;
        if (title != null)
        {
            title.text = langCfg.GetLangByKey(info.item.title);
        }
        if (desc != null)
        {
            desc.text = langCfg.GetLangByKey(info.item.intro);
        }
        if (discount != null)
        {
            discount.text = string.Format("{0}%", info.item.discount);
        }
        if (off != null)
        {
            off.text = langCfg.GetLangByKey("limitedTimeSale.OFF");
        }
        var iapItem = IAPConfig.Current.GetIAPItemByKey(info.item.content);
        if (iapItem != null)
        {
            // Collects every character of the store price string before its first digit. For
            // "$4.99" this gives "$". The same prefix is reused below so the computed original
            // price looks like the store price.
            var currency = string.Empty;
            var priceString = SolreTraManager.Instance.PriceStringOfItem(iapItem.iapKey);
            if (discountPrice != null)
            {
                discountPrice.text = priceString;
            }
            for (var i = 0; i < priceString.Length; i++)
            {
                if ('0' <= priceString[i] && priceString[i] <= '9')
                {
                    break;
                }
                currency += priceString[i];
            }
            int priceCents;
            string _currency;
            SolreTraManager.Instance.PriceCentsAndCurrencyOfItem(iapItem.iapKey, out priceCents, out _currency);
            // Rebuilds the pre-discount price from the price in cents. For 499 cents and a
            // discount of 50: 4.99 / (1 - 0.5) = 9.98, shown as "$9.98". With "#.00", a value
            // below 1 has no leading zero, e.g. ".50".
            double price7Eleven = priceCents / 100f;
            var priceOk = price7Eleven / (1 - info.item.discount * 0.01f);
            if (originalPrice != null)
            {
                originalPrice.text = currency + string.Format("{0:#.00}", priceOk);
            }
        }

        // Hides every child in both rows first; the loop further down re-enables only the slots
        // and separators that the current reward count needs.
        if (rewards_firstRow != null)
        {
            for (var i = 0; i < rewards_firstRow.transform.childCount; i++)
            {
                rewards_firstRow.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        if (rewards_secondRow != null)
        {
            for (var i = 0; i < rewards_secondRow.transform.childCount; i++)
            {
                rewards_secondRow.transform.GetChild(i).gameObject.SetActive(false);
            }
        }
        // The layout below needs all these references; without them the panel keeps only its text
        // and price setup.
        if (rewards_firstRow == null || rewards_secondRow == null ||
            posOfFirstRow_OneLine == null || posOfFirstRow_TwoLine == null ||
            posOfOKButton_OneLine == null || posOfOKButton_TwoLine == null)
        {
            Debug.LogErrorFormat("[{0}] InitPanel : NullReference", this);
            return;
        }
        // Up to three rewards fit on one row. Four or more show the second row, move the pay
        // button and rows to the two-line anchors, and make the background taller (585 versus 659
        // units).
        if (awardItems.Count <= 3)
        {
            rewards_secondRow.SetActive(false);
            payButton.position = posOfOKButton_OneLine.position;
            iconContentBack.sizeDelta = new Vector2(iconContentBack.sizeDelta.x, 585f);
            rewards_firstRow.GetComponent<RectTransform>().position = posOfFirstRow_OneLine.position;
        }
        else
        {
            rewards_secondRow.SetActive(true);
            payButton.position = posOfOKButton_TwoLine.position;
            iconContentBack.sizeDelta = new Vector2(iconContentBack.sizeDelta.x, 659f);
            rewards_firstRow.GetComponent<RectTransform>().position = posOfFirstRow_TwoLine.position;
        }
        SystemAwardItem item;
        int row = 0;
        GameObject go;
        // Child indices alternate between slot and separator: reward n of a row goes to child 2n,
        // and child 2n-1 is the separator before it. For reward 2 of the first row, child 4 is
        // filled and child 3 is shown. Rewards past the sixth are ignored.
        for (var i = 0; i < awardItems.Count; i++)
        {
            if (i >= 6)
            {
                break;
            }
            item = awardItems[i];
            if (i < 3)
            {
                row = i;
                go = rewards_firstRow.transform.GetChild(row * 2).gameObject;
                if (row != 0)
                {
                    rewards_firstRow.transform.GetChild(row * 2 - 1).gameObject.SetActive(true);
                }
            }
            else
            {
                row = i - 3;
                go = rewards_secondRow.transform.GetChild(row * 2).gameObject;
                if (row != 0)
                {
                    rewards_secondRow.transform.GetChild(row * 2 - 1).gameObject.SetActive(true);
                }
            }
            // Reuses a reward display already in the slot if there is one; otherwise it creates
            // one under the slot.
            var adi = go.GetComponentInChildren<AwardItemDisplay>();
            if (adi == null)
            {
                AssetUtility.CreateAwardItem(item, go.transform, 1f);
            }
            else
            {
                adi.UpdateData(item, 1f);
            }
            go.SetActive(true);
        }
    }

    private void UpdateCountdown()
    {
        countdown.text = OnlineSaleManager.Instance.CountdownText;
    }

    /// <summary>
    /// Back/escape closes the box through the same path as the close button, but only when the base
    /// panel allows escaping.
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

    public void OnClose()
    {
        // Passes the same id string, empty value and skin-based prefab path that
        // OnlineSaleManager.ShowBox used to open the box.
        PopupPanelManager.Current.HideGeneralBox<OnlineSaleBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close, false,
            info.item.id.ToString(), string.Empty, "OnlineSale/skin_" + info.item.skin + "/OnlineSaleBox");
    }

    public void OnBuy()
    {
        var key = IAPConfig.Current.GetIAPItemByKey(info.item.content).iapKey;
        // Locks the buttons before the purchase starts; OnPurchaseFinished unlocks them again.
        SwitchButtonEnable(false);
        SolreTraManager.Instance.PurchaseItem(key, PaySourceVia.OnlineSale.ToString(), this);
    }

    /// <summary>
    /// Switches both the buy and close buttons, so the box can't be closed while a purchase is
    /// pending. The outline of both price labels and the strike line get the matching enabled or
    /// disabled color.
    /// </summary>
    private void SwitchButtonEnable(bool enable)
    {
        okButton.interactable = enable;
        var color = new Color();
        color = enable ? okButtonEnableColor : okButtonDisableColor;
        originalPrice.GetComponent<Outline>().effectColor = color;
        discountPrice.GetComponent<Outline>().effectColor = color;
        priceLine.color = color;
        closeButton.interactable = enable;
    }

    #region SolreTraManagerPurchaseListener impl

    public void OnPurchaseStarted(string key)
    {
        // Records that a purchase is running and which store key it used; both values are saved
        // with the user data.
        var model = OnlineSaleManager.Instance.dataModel;
        if (model != null)
        {
            model.InBuyProgress = true;
            model.LastBuyItemKey = key;
        }
    }

    public void OnPurchaseFinished(string key, SolreTraResult result)
    {
        SwitchButtonEnable(true);
        var model = OnlineSaleManager.Instance.dataModel;
        // On a check timeout the in-progress flag and key are left set in the data model. Every
        // other result clears them.
        if (result != SolreTraResult.CheckTimeOut && model != null)
        {
            model.InBuyProgress = false;
            model.LastBuyItemKey = string.Empty;
        }
        // A successful purchase sets HasBuy, which makes the manager report the sale as closed and
        // the entry icon hide.
        if (result == SolreTraResult.Succ)
        {
            if (model != null)
            {
                model.HasBuy = true;
            }
            OnClose();
        }
        // Shows a prompt for every result, success or not, with the item found by its store key.
        PopupPanelManager.Current.ShowPurchasePromptBox(new PurchasePromptBoxInfo(result, IAPConfig.Current.GetIAPItemByIAPKey(key)));
    }

    #endregion
}

/// <summary>
/// Carries the chosen sale entry from OnlineSaleManager.ShowBox to the popup as its data object.
/// </summary>
public class OnlineSaleBoxInfo
{
    public OnlineSaleItem item;
}
