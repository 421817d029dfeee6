/*
 * Drives a limited-time sale popup. When it opens, it reads the current sale item and the price of
 * its linked in-app product, fills in the titles, prices and discount badge, and lays out up to
 * six reward slots. It then updates the countdown each frame until the sale ends. A purchase
 * disables every button, hands the buy to the store manager with this box as the listener, and
 * either closes the box on success or re-enables the buttons on failure; the store's result prompt
 * is shown in every case.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex.Purchase;

/// <summary>
/// Payload passed to the popup as its animation data; when present, its type and iapItem override
/// the sale item's own values inside Init.
/// </summary>
public class LimitedTimeSaleBoxInfo
{
    public int type;
    public IAPItem iapItem;
}

public class LimitedTimeSaleBox : PopupPanel, SolreTraManagerPurchaseListener
{
    [SerializeField]
    private Transform boxPanelTrans;

    [SerializeField]
    GameObject panel_Normal;

    [SerializeField]
    GameObject panel_Activity;

    [SerializeField]
    Text title_Normal;

    [SerializeField]
    Text title_Activity;

    [SerializeField]
    Text description;

    [SerializeField]
    Text countDown;

    [SerializeField]
    Text originalPrice;

    [SerializeField]
    Text discountedPrice;

    [SerializeField]
    Text discountedValue;

    [SerializeField]
    Button payButton;

    [SerializeField]
    private Image discountedImage;

    LimitedTimeSaleBoxInfo info;
    [SerializeField]
    private RectTransform countDownTrans, countDownPos1, countDownPos2;
    [SerializeField]
    private RectTransform buttonPos1, buttonPos2;
    [SerializeField]
    private GameObject firstRowOfReward, secondRowOfReward;
    [SerializeField]
    private RectTransform iconContent;
    [SerializeField]
    private Image iconBackImage;
    public Sprite iconBackSprite_Normal;
    public Sprite iconBackSprite_Activity;
    [SerializeField]
    private RectTransform firstRowPos1, firstRowPos2;

    LimitedTimeSaleHelper helper
    {
        get {
            return LimitedTimeSaleHelper.Instance;
        }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // A plain cast, so a null payload yields null info, but data of any other type throws.
        info = (LimitedTimeSaleBoxInfo)_popupPanelAnimInfo.data;

        var entryIns = UILimitedTimeSaleEntry.Current;
        if (entryIns != null)
        {
            // Keeps the sale entry from closing itself while this box is showing;
            // OnHideEffectStart turns it back on.
            entryIns.autoClose = false;
        }

        Init();

        var userIns = QuabeRex.Singleton<GameManager>.Instance.User;
        var paySourceVia = GetPaySourceVia(userIns.LtsStatus.TriggerSource);
        QuabeRex.Singleton<GameManager>.Instance.EvtelorHelper.PurchaseBoxOpen(paySourceVia.ToString());
    }

    void Init()
    {
        LTSItem curLtsItem = helper.CurrentLtsItem;
        // 作弊专用代码
        if (QuabeRex.Singleton<GameManager>.Instance.IsCheat) {
            if (curLtsItem == null) {
                curLtsItem = new LTSItem();
            }

            if (info != null) {
                curLtsItem.type = info.type;
            }
            
            Debug.Log("[MTPayManager] LimitedTimeSaleBox Init  curLtsItem==" + curLtsItem);
        }
        // Type 1 selects the activity layout; every other value falls to the normal layout.
        if (curLtsItem.type == 1) {
            title_Activity.text = LangConfig.Current.GetLangByKey(curLtsItem.titleLangKey);
            iconBackImage.sprite = iconBackSprite_Activity;

            panel_Normal.SetActive(false);
            panel_Activity.SetActive(true);
        }
        else{
            if (boxPanelTrans != null)
            {
                var pos = boxPanelTrans.GetComponent<RectTransform>().anchoredPosition;
                // Only the normal layout resets the panel's vertical anchored offset to zero; the
                // activity layout keeps its prefab offset.
                pos.y = 0;
                boxPanelTrans.GetComponent<RectTransform>().anchoredPosition = pos;
            }
            
            title_Normal.text = LangConfig.Current.GetLangByKey(curLtsItem.titleLangKey);
            iconBackImage.sprite = iconBackSprite_Normal;

            panel_Activity.SetActive(false);
            panel_Normal.SetActive(true);
        }

        description.text = LangConfig.Current.GetLangByKey(curLtsItem.descLangKey);
        // For example, a discount of 50 renders as "50%" with the localized OFF text on the next
        // line.
        discountedValue.text = string.Format("{0}%\n{1}", curLtsItem.discount, LangConfig.Current.GetLangByKey("limitedTimeSale.OFF"));

        IAPItem iapItem = IAPConfig.Current.GetIAPItemByKey(curLtsItem.iapKey);
        // 作弊专用代码
        if (info != null) {
            iapItem = info.iapItem;
        }

        if (iapItem != null)
        {
            string s=string.Empty;
            // discountedPrice
            string strPrice = QuabeRex.Purchase.SolreTraManager.Instance.PriceStringOfItem(iapItem.iapKey);
            discountedPrice.text = strPrice;

            // Collects every leading non-digit character as the currency prefix, e.g. "$4.99"
            // gives "$". A price that starts with a digit gives an empty prefix.
            for (int i = 0; i < strPrice.Length; i++){
                if(strPrice[i]>='0' && strPrice[i]<='9'){
                    break;
                }
                s+=strPrice[i];
            }
            
            // orginalPrice
            int centsPrice;
            string currency;
            QuabeRex.Purchase.SolreTraManager.Instance.PriceCentsAndCurrencyOfItem(iapItem.iapKey, out centsPrice, out currency);
            double price = centsPrice/100f;
            // Recovers the pre-discount price from the sale price. For example, 499 cents at a
            // discount of 50 gives 4.99 / 0.5 = 9.98, which is shown as the prefix plus "9.98".
            double orgPrice = price / (1 - (curLtsItem.discount * 0.01f));
            originalPrice.text = s+String.Format("{0:#.00}",orgPrice);

            InitItemsPanelEx(iapItem.awardItems);
        }
    }
    /// <summary>
    /// Lays out the rewards in two rows. In each row, child slots at even indices hold items and
    /// slots at odd indices are the separators drawn between them. At most six items are shown.
    /// </summary>
    public void InitItemsPanelEx(List<SystemAwardItem> awardItems)
    {

        // Returns without changing anything if any required layout reference is unassigned.
        if (firstRowOfReward == null || secondRowOfReward == null || countDownPos1 == null || countDownPos2 == null || buttonPos1 == null || buttonPos2 == null)
            return;
        // firstly
        for (int i = 0; i < firstRowOfReward.transform.childCount; i++)
            firstRowOfReward.transform.GetChild(i).gameObject.SetActive(false);

        for (int i = 0; i < secondRowOfReward.transform.childCount; i++)
            secondRowOfReward.transform.GetChild(i).gameObject.SetActive(false);

        //if num <= 3,only firstRowOfReward shows, all of secondRowOfReward have to hide
        if (awardItems.Count <= 3)
        {
            secondRowOfReward.SetActive(false);
            // Three or fewer items use the one-row layout: countdown, button and first row move to
            // their first anchors and the icon area is 390 tall. More items use the second anchors
            // and a height of 548.
            countDownTrans.position = countDownPos1.position;
            payButton.transform.position = buttonPos1.position;
            iconContent.sizeDelta = new Vector2(iconContent.sizeDelta.x, 390f);
            firstRowOfReward.GetComponent<RectTransform>().position = firstRowPos1.position;
        }
        else
        {
            secondRowOfReward.SetActive(true);
            countDownTrans.position = countDownPos2.position;
            payButton.transform.position = buttonPos2.position;
            iconContent.sizeDelta = new Vector2(iconContent.sizeDelta.x, 548f);
            firstRowOfReward.GetComponent<RectTransform>().position = firstRowPos2.position;
        }

        SystemAwardItem item;
        GameObject layoutObject;
        int rowNum = 0;
        for (int i = 0; i < awardItems.Count; i++)
        {
            if (i >= 6) //容纳6种长类型
                break;

            item = awardItems[i];
            if (i < 3)
            {
                rowNum = i;
                // Item index i maps to child rowNum*2 of its row, with the separator before it at
                // rowNum*2-1. For example, the fifth item (i=4) uses child 2 of the second row and
                // turns on separator child 1.
                layoutObject = firstRowOfReward.transform.GetChild(rowNum * 2).gameObject;
                if (rowNum != 0)
                    firstRowOfReward.transform.GetChild(rowNum * 2 - 1).gameObject.SetActive(true);
            }  
            else
            {
                rowNum = i - 3;
                layoutObject = secondRowOfReward.transform.GetChild(rowNum * 2).gameObject;
                if (rowNum != 0)
                    secondRowOfReward.transform.GetChild(rowNum * 2 - 1).gameObject.SetActive(true);
            }

            AwardItemDisplay _display=layoutObject.GetComponentInChildren<AwardItemDisplay>();
            // Reuses an existing award display in the slot if there is one; otherwise creates one
            // under the slot.
            if (_display == null)
                AssetUtility.CreateAwardItem(item, layoutObject.transform,1);
            else
            {
                _display.UpdateData(item,1);
            }
            layoutObject.SetActive(true);

        }

    }
    /// <summary>
    /// Clones the prototypes instead of using fixed slots. Items are placed alternately left and
    /// right of centre, with plus signs between neighbours, and the prototypes are hidden
    /// afterwards.
    /// </summary>
    public static void InitItemsPanel(List<SystemAwardItem> awardItems, GameObject itemPrototype, GameObject plusPrototype = null)
    {
        int num = awardItems.Count;
        int[] spacingMap = { 0, 0, 280, 230, 180 };
        // The spacing depends on how many items there are: 280 for two, 230 for three, 180 for
        // four.
        int spacing = spacingMap[num];
        // An even count starts half a spacing left of centre so the group stays centred. For
        // example, two items land at -140 and 140.
        int offsetX = num % 2 == 0 ? spacing / 2 * -1 : 0;
        for(int i = 0; i < num; ++i) {
            var itemObject = UnityEngine.Object.Instantiate(itemPrototype) as GameObject;
            itemObject.transform.SetParent(itemPrototype.transform.parent);
            itemObject.transform.localScale = Vector3.one;

            Text coin = itemObject.GetComponentInChildren<Text>();
            if(awardItems[i].type == SysteItemType.UnlimitEnergy) {
                // Unlimited energy is stored in minutes and shown in hours, e.g. 90 becomes
                // "1.5h".
                coin.text = (awardItems[i].num/60.0f).ToString() + "h";
            }
            else {
                coin.text = awardItems[i].num.ToString();
            }
            if(awardItems[i].type == SysteItemType.Prop || awardItems[i].type == SysteItemType.StartProp || awardItems[i].type == SysteItemType.Energy) {
                coin.text = "x" + coin.text;
            }

            Image image = itemObject.transform.Find("itemImage").GetComponent<Image>();
            image.sprite = AssetUtility.GetSystemAwardSprite(awardItems[i]);

            int flag = i % 2 == 0 ? -1 : 1;
            // Each position builds on the previous one, flipping side each step. For three items
            // with spacing 230: i=0 gives 0, i=1 gives 230, i=2 gives -460+230 = -230.
            int posx = i * flag * spacing + offsetX;
            offsetX = posx;
            itemObject.transform.localPosition = new Vector3(posx, itemPrototype.transform.localPosition.y, 0);
            if(i > 0 && null != plusPrototype) {
                var plus = UnityEngine.Object.Instantiate(plusPrototype) as GameObject;
                plus.transform.SetParent(plusPrototype.transform.parent);
                plus.transform.localScale = Vector3.one;
                // Places the plus sign half a spacing back toward the previous item. For example,
                // with two items it lands at 140-140 = 0, midway between them.
                int offset_ = flag * -1 * spacing / 2;
                plus.transform.localPosition = new Vector3(itemObject.transform.localPosition.x + offset_, plusPrototype.transform.localPosition.y, 0);
            }
        }

        itemPrototype.SetActive(false);
        if (null != plusPrototype) {
            plusPrototype.SetActive(false);
        }
    }
    void Update()
    {
        // Once the sale item is gone, the button is still interactable only on the first such
        // frame, so OnDisableSale runs once and later frames just return.
        if (helper.CurrentLtsItem == null) {
            // 未被销毁的礼包进行销毁操作
            if (payButton.IsInteractable()) {
                OnDisableSale();
            }
            return;
        }

        CheckCountDown();
    }

    private void CheckCountDown()
    {
        var remainTime = Mathf.Max(0, helper.Timer.GetRemainingTime());
        TimeSpan t = new TimeSpan(0, 0, remainTime);
        // Days are folded into the hours so the hours can go past 24. For example, 90061 seconds
        // shows as "25:01:01".
        int hours = t.Hours + t.Days * 24;
        countDown.text = string.Format ("{0:00}:{1:00}:{2:00}", hours, t.Minutes, t.Seconds);
    }

    void OnDisableSale()
    {
        countDown.text = LangConfig.Current.GetLangByKey("limitedTimeSale.countDownOver");
        SwitchButton(false);
    }

    void SwitchButton(bool value)
    {
        payButton.interactable = value;

        // The pay button's effect component is optional. When the button is enabled it gets a
        // breathing idle effect and a click scale; when disabled, its effect is stopped and
        // cleared.
        var uiEff = payButton.GetComponent<UIElementEffect>();
        if (value)
        {
            if (uiEff != null)
            {
                uiEff.effectInfo = new UIElementEffectInfo(UIElementInEffectType.None, UIElementNormalEffectType.Breath, UIElementClickEffectType.Scale);
                uiEff.ShowNormalAnim();
            }
        }
        else if (uiEff != null)
        {
            uiEff.StopEffect();
            uiEff.effectInfo = new UIElementEffectInfo(UIElementInEffectType.None, UIElementNormalEffectType.None, UIElementClickEffectType.None);
        }
    }

    void SwitchButtonInteractivity(bool value)
    {
        // Covers every button under this box, including close, so nothing else can be pressed
        // while a purchase is in progress.
        var buttons = gameObject.GetComponentsInChildren<Button>();
        for (int i = 0; i < buttons.Length; ++i)
        {
            buttons[i].interactable = value;
        }
        if(value){
            discountedImage.color=new Color(48f / 255f, 106f / 255f, 0f);
        }else{
            discountedImage.color=new Color(97f / 255f, 102f / 255f, 105f / 255f);
        }
        SwitchButton(value);
        
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;

        // Escape closes the box itself and reports that it was handled.
        OnClose();
        return true;
    }

    public void OnClose()
    {
        // The current sale's key is passed to the close call; if there is no current sale item, an
        // empty string is passed.
        string iapKey = string.Empty;
        var lts = LimitedTimeSaleHelper.Instance.CurrentLtsItem;
        if (lts != null)
        {
            iapKey = lts.iapKey;
        }

        PopupPanelManager.Current.HideLtsBox(this, PopupPanelCloseType.Close, iapKey);
    }
    
    public void OnBuy()
    {
        var userIns = QuabeRex.Singleton<GameManager>.Instance.User;
        var paySourceVia = GetPaySourceVia(userIns.LtsStatus.TriggerSource);
        var itemInfo = IAPConfig.Current.GetIAPItemByKey(helper.CurrentLtsItem.iapKey);
        var iapKey = itemInfo.iapKey;
        // The purchase-start event is logged before the buttons are disabled and the purchase is
        // handed to the store. This box is passed as the listener, so the result comes back
        // through OnPurchaseFinished.
        QuabeRex.Singleton<GameManager>.Instance.EvtelorHelper.PurchaseStartBuy(paySourceVia.ToString(), iapKey);

        SwitchButtonInteractivity(false);

        SolreTraManager.Instance.PurchaseItem(iapKey, paySourceVia.ToString(), this);
    }

    public void OnPurchaseStarted(String key)
    {

    }

    public void OnPurchaseFinished(String key, SolreTraResult result)
    {
        // A check timeout is handled the same as success: the sale item is unregistered and the
        // box closes with the OK close type.
        if (result == SolreTraResult.Succ || result == SolreTraResult.CheckTimeOut) {
            helper.UnregisterLtsItem(true);
            string iapKey = string.Empty;
            var lts = LimitedTimeSaleHelper.Instance.CurrentLtsItem;
            if (lts != null)
            {
                iapKey = lts.iapKey;
            }
            
            PopupPanelManager.Current.HideLtsBox(this, PopupPanelCloseType.OK, iapKey);
        } else {
            // Any other result re-enables the buttons so the user can retry or close.
            SwitchButtonInteractivity(true);
        }
        // 结果提示框
        PopupPanelManager.Current.ShowPurchasePromptBox(
            new PurchasePromptBoxInfo(result, IAPConfig.Current.GetIAPItemByIAPKey(key),
            null,
            null,
            true));
    }
    
    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();

        var entryIns = UILimitedTimeSaleEntry.Current;
        if (entryIns != null)
        {
            entryIns.autoClose = true;
        }
    }

    private PaySourceVia GetPaySourceVia(int source){
        LimitedTimeSaleSource lst = (LimitedTimeSaleSource)source;
        // Maps the sale source to the pay source with the same member name. Enum.Parse throws if
        // PaySourceVia has no member with that name.
        PaySourceVia psv=(PaySourceVia)Enum.Parse(typeof(PaySourceVia), lst.ToString());
        return psv;
    }
}
