/*
 * Shows the outcome of an in-app purchase and settles it. UpdateInfo selects the view for the
 * result type, fills in title, icon and count, then calls UpdatePurchaseResult. On success that
 * removes the first stored billing result, grants every award item, reports the price and may add
 * unlimited energy; otherwise it removes one failed result. OnContinue then either flies the award
 * icons and hides the box when they land, or hides it at once, and isBlock keeps it from running
 * twice per showing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Purchase;


/// <summary>
/// Carries the purchase result and item into the box. sendEnergy lets a caller turn off the
/// unlimited-energy bonus.
/// </summary>
public class PurchasePromptBoxInfo
{
	public delegate bool OnExitEvent(object parameter);
	public object parameter;
	public OnExitEvent exitEvent;
	public SolreTraResult type;
	public IAPItem item;
	public bool sendEnergy;

	public PurchasePromptBoxInfo(SolreTraResult type_, IAPItem item_, OnExitEvent eEvent = null, object parameter_ = null, bool sendEnergy_ = true)
	{
		this.type = type_;
		this.item = item_;
		this.parameter = parameter_;
		this.exitEvent = eEvent;
		this.sendEnergy = sendEnergy_;
	}

}

[System.Serializable]
public class PurchasePromptTypeView
{
    public SolreTraResult type;
    public GameObject view;
    public Text des;

    public void UpdateActiveType(SolreTraResult activeType)
    {
        if (view != null)
        {
            // Only the view whose type matches the active result is shown; all others are hidden.
            view.SetActive(type == activeType);
        }
        if (des)
        {
            // The key is built from the lower-cased type name, e.g. Succ gives
            // "purchase.prompt.succ". Every view's text is set, whether or not that view is shown.
            des.text = LangConfig.Current.GetLangByKey("purchase.prompt." + type.ToString().ToLower());
        }
    }
}

/// <summary>
/// 购买提示框
/// </summary>
public class PurchasePromptBox : PopupPanel
{
    public Text title;
    public PurchasePromptTypeView[] typeViews;
    public Text succPromptInfo;
    public Text cancelPromptInfo;
    public Text failedPromptInfo;
    public GameObject icon;
    public Text des;
    public Button continueButton;
    public Transform shopDiamondPos;

    private PurchasePromptBoxInfo _info;
    private bool isBlock;

    /// <summary>
    /// 更新购买提示框内容显示
    /// </summary>
    public void UpdateInfo(PurchasePromptBoxInfo info)
    {
        this._info = info;

        // A check timeout is turned into Failed on the caller's info object before any view is
        // chosen, so it displays and settles as a failure.
        if (_info.type == SolreTraResult.CheckTimeOut)
        {
            _info.type = SolreTraResult.Failed;
        }

        for (int i = 0; i < this.typeViews.Length; i++)
        {
            this.typeViews[i].UpdateActiveType(info.type);
        }

        this.title.text = LangConfig.Current.GetLangByKey("purchase.title." + info.type);

        this.icon.GetComponent<Image>().sprite = AssetUtility.CreateShopItemImage(info.item.icon);

        // 道具说明有则显示，无则置空 配置当中占位null
        if (string.IsNullOrEmpty(this._info.item.desKey) || (this._info.item.desKey == "null"))
        {
            // With no description, the icon is raised to y 90 in place of the text.
            this.des.text = string.Empty;
            this.icon.transform.localPosition = new Vector3(this.icon.transform.localPosition.x, 90, this.icon.transform.localPosition.z);
        }
        else
        {
            // The description field shows the first award's count rather than the text behind
            // desKey; with no awards it stays blank.
            this.des.text = string.Empty;

            // 道具数量
            if (info.item.awardItems.Count > 0)
            {
                var aItem = info.item.awardItems[0];
                this.des.text = aItem.num.ToString();
            }
        }

        // Awards are granted here, when the box is filled, not when Continue is pressed.
        UpdatePurchaseResult();
    }

    /// <summary>
    /// 可回退到游戏界面
    /// </summary>
    /// <returns></returns>
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        // Escape runs Continue, so it also flies the awards or hides the box.
        this.OnContinue();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // Reset on each showing, so Continue works once per opening.
        this.isBlock = false;

        // 更新显示类型
        {
        	LangConfig langCfg = LangConfig.Current;

			continueButton.GetComponentInChildren<Text>().text = langCfg.GetLangByKey("common.continue");
			succPromptInfo.text = langCfg.GetLangByKey("purchase.prompt.succ");
			cancelPromptInfo.text = langCfg.GetLangByKey("purchase.prompt.cancel");
			failedPromptInfo.text = langCfg.GetLangByKey("purchase.prompt.failed");
        }

        this.UpdateInfo(this._popupPanelAnimInfo.data as PurchasePromptBoxInfo);

    }

    /// <summary>
    /// 继续按键
    /// </summary>
    public void OnContinue()
    {
        if (this.isBlock)
        {
			return;
        }

        this.isBlock = true;
        // On success the box closes from OnFlyPropsFinish after the flight; other results close it
        // right away.
        if (this._info.type == SolreTraResult.Succ)
        {
            for (int i = 0; i < _info.item.awardItems.Count; i++)
            {
                var item = _info.item.awardItems[i];
                int targetNum = 0;
                if (item.type == SysteItemType.Diamond)
                {
                    // Diamond counts are divided by 100 with integer division before being passed
                    // to the flight, e.g. 550 becomes 5; other types pass their count unchanged.
                    targetNum = item.num/100;
                }
                else
                {
                    targetNum = item.num;
                }
                if (DiamondShopBox.Instance != null && item.type == SysteItemType.Diamond)
                {
                    // With the diamond shop open, diamonds fly to its diamond position; everything
                    // else uses the overload without a target position.
                    FlyPropsManager.current.FlyProps((SysteItemType)item.type, item.subType, this.transform.position, shopDiamondPos.position, targetNum, 3, OnFlyPropsFinish);
                }
                else
                {
                    FlyPropsManager.current.FlyProps((SysteItemType)item.type, item.subType, this.transform.position, targetNum, 3, OnFlyPropsFinish);
                }
            }
        }
        else
        {
            PopupPanelManager.Current.HidePurchasePromptBox(this, this._info);
        }
        // Sent with 0 after every accepted Continue, whatever the result.
        QuabeRex.ModelBinder.OnPropChanged(ModelPropKey.NeedShowUnlimitTip.ToString(), 0);
    }

    /// <summary>
    /// 道具飞行结束
    /// </summary>
    private void OnFlyPropsFinish()
    {
        PopupPanelManager.Current.HidePurchasePromptBox(this, this._info);
        // Pushes the user's current cash to listeners once the flight ends.
        ModelBinder.OnPropChanged(ModelPropKey.UserCash.ToString(), QuabeRex.Singleton<GameManager>.Instance.User.Cash);
    }

    /// <summary>
    /// 更新购买结果记录
    /// </summary>
    private void UpdatePurchaseResult()
    {
        DebugEx.Log("UpdatePurchaseResult", "_info.type==" + _info.type, ColorEx.DarkGreen, true);
        PurchaseBillingHelper billHelper = PurchaseBillingHelper.Instance;
        if (this._info.type == SolreTraResult.Succ)
        {
            // 移除购买结果
            billHelper.GetFristPurchaseResult(this._info.item.iapKey);

            // Each award type is granted with its matching IAP source type; unknown types use the
            // call without a source.
            for (int i = 0; i < this._info.item.awardItems.Count; i++)
            {
                SystemAwardItem awardItem = this._info.item.awardItems[i];
                if (awardItem.type == SysteItemType.Prop || awardItem.type == SysteItemType.StartProp)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(awardItem, GotPropSourceType.IAP);
                }
                else if (awardItem.type == SysteItemType.Energy)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(awardItem, EnergyGainType.IAP);
                }
                else if (awardItem.type == SysteItemType.Diamond)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(awardItem, GotCashSourceType.IAP);
                }
                else if (awardItem.type == SysteItemType.UnlimitEnergy)
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(awardItem, UnLimitEnergyGainType.IAP);
                }
                else
                {
                    QuabeRex.Singleton<GameManager>.Instance.User.GetAward(awardItem);
                }
            }

            //facebook 支付统计
            int priceCents; string currencyCode;
            // The price comes back in cents and is divided by 100 before being reported with its
            // currency code, e.g. 499 becomes 4.99.
            SolreTraManager.Instance.PriceCentsAndCurrencyOfItem(this._info.item.iapKey, out priceCents, out currencyCode);
            FacebookHelper.Instance.TrackPay((float)priceCents / 100f, currencyCode);

            // The bonus needs all three conditions: the activity allows it, the caller left
            // sendEnergy on, and the IAP item's config is marked hasBuyDiamondGet.
            if (QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.canGetInfiniteEnergyIfCanSeeActivityUI 
                && _info.sendEnergy	//临时方案
                && IAPConfig.Current.GetIAPItemByIAPKey(this._info.item.iapKey).hasBuyDiamondGet)
            {
                int timeM = QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.infiniteEnergyTime;
                if (QuabeRex.Singleton<GameManager>.Instance.IsCheat
                    && QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.isOpenForCheat)
                {
                    // In cheat mode with the activity's cheat switch on, the bonus is cut to one
                    // minute.
                    timeM = 1;
                }
                // A configured time of 0 grants nothing. The last argument is true while a
                // LevelController is current.
                if (timeM != 0)
                {
                    Debug.Log("获取无限体力：" + timeM + "分钟");
                    QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.AddUnLimitTime(timeM, UnLimitEnergyGainType.BuyDiamondGet,
                        LevelController.Current != null);
                }
            }
        }
        else
        {
            // 移除购买结果
            List<PurchaseResult> results = billHelper.GetPurchaseResults(this._info.item.iapKey);
            // Removes only the first result with a nonzero code, then stops; results with code 0
            // are kept.
            foreach (PurchaseResult result in results)
            {
                if (result.code != 0)
                {
                    billHelper.RemovePurchaseResult(result);
                    break;
                }
            }
        }
    }
}
