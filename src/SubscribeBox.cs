/*
 * Popup that either sells the subscription or plays the claim sequence that hands out its rewards.
 * The caller passes a SubscribeParam as popup data, and on show the subscription IAP item fills in
 * price and diamond counts. Sub mode shows the offer, while Claim mode plays the gift animation
 * and grants the rewards. Buying passes this box as listener to SolreTraManager and locks closing
 * until OnPurchaseFinished. On success that callback switches to Claim and grants rewards; on
 * check timeout it records a cooldown and closes; otherwise it unlocks and shows a prompt.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Spine.Unity;
using DG.Tweening;
using QuabeRex.Purchase;

/// <summary>
/// Popup data that tells SubscribeBox which mode to open in and which pay source to report.
/// </summary>
public class SubscribeParam
{
    public SubscribeType subcribeType;
    public PaySourceVia paySourceVia;
    public SubscribeParam(SubscribeType type, PaySourceVia sourceVia)
    {
        subcribeType = type;
        paySourceVia = sourceVia;
    }
}

public class SubscribeBox : PopupPanel, SolreTraManagerPurchaseListener
{
    public GameObject subAwardObj;
    public Text onlyText;
    public Text priceText;
    public Text perMonthText;
    public Text midDesc;
    public Text leftDesc;
    public Text doubleText;
    public Text rightDesc;
    public Text diamondNumText;
    public Text subBtnText;
    public Text subDisbaleBtnText;
    public Text tips;
    public GameObject disableCloseBtn;
    public UIButtonStatusHandle _subButton;

    public GameObject giftObj;
    public GameObject award;
    public Text claimBtnText;
    public Text awardNumText;
    public Text awardMiddleDesc;
    public GameObject cliamBtn;
    public SkeletonAnimation giftBoxAnim;
    public AnimationCurve awardPopUpCurve;
    public AnimationCurve awardPopScaleCurve;

    /// <summary>
    /// Timings in seconds: the gift-box open animation, the pause before the award pops, and the
    /// award's move and scale tween.
    /// </summary>
    private float _giftBoxOpenTime = 1.7f;
    private float _awardPopUpDelayTime = 0.1f;
    private float _awardFlyTime = 0.5f;

    private SubscribeType _subscribeType;
    private PaySourceVia _paySourceVia;
    private IAPItem _iapItem;
    /// <summary>
    /// True from a subscribe click until a purchase result arrives. While it is set, OnClickClose
    /// does nothing, including when reached through escape.
    /// </summary>
    private bool isWaitingPurchaseResult;


	protected override void Awake()
	{
     	base.Awake();
     }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        OnClickClose();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        SubscribeParam param = _popupPanelAnimInfo.data as SubscribeParam;
        // Without a SubscribeParam, no fields or texts are updated.
        if (param == null)
        {
            return;
        }
        _subscribeType = param.subcribeType;
        _paySourceVia = param.paySourceVia;
        // The offer always uses the config's subscription item rather than a key from the caller.
        _iapItem = IAPConfig.Current.GetIAPItemByType(MTIPurchasePlatformItemType.Subscription);
        onlyText.text = LangConfig.Current.GetLangByKey("subscribe.tag1.desc");
        priceText.text = SolreTraManager.Instance.PriceStringOfItem(_iapItem.iapKey);
        perMonthText.text = LangConfig.Current.GetLangByKey("subscribe.tag2.desc");
        leftDesc.text = LangConfig.Current.GetLangByKey("subscribe.award1.desc");
        doubleText.text = LangConfig.Current.GetLangByKey("subscribe.tag.desc");
        rightDesc.text = LangConfig.Current.GetLangByKey("subscribe.award2.desc");
        diamondNumText.text = _iapItem.GetAwardNum(SysteItemType.Diamond, 1).ToString();

        awardNumText.text = _iapItem.GetAwardNum(SysteItemType.Diamond, 1).ToString();
        UpdateView();
        // In Claim mode the rewards are granted as soon as the box opens, while the gift animation
        // started by UpdateView is still playing.
        if (_subscribeType == SubscribeType.Claim)
        {
            GainAward();
        }

        if (_subscribeType == SubscribeType.Sub)
        {
            Tracker.Instance.TrackSubscribe(1, _paySourceVia);
        }
    }

    /// <summary>
    /// Besides choosing the view, this re-enables the subscribe button and clears the purchase
    /// lock. OnPurchaseFinished relies on that when it switches to Claim.
    /// </summary>
    private void UpdateView()
    {
        switch (_subscribeType)
        {
            case SubscribeType.Claim:
                UpdateGiftView();
                break;
            case SubscribeType.Sub:
                UpdateSubView();
                break;
        }
        _subButton.SetStatus(UIButtonStatus.enable);
        disableCloseBtn.SetActive(false);
        isWaitingPurchaseResult = false;

    }

    private void UpdateSubView()
    {
        subAwardObj.SetActive(true);
        giftObj.SetActive(false);
        midDesc.text = LangConfig.Current.GetLangByKey("store.subscribe.button");
        subBtnText.text = LangConfig.Current.GetLangByKey("subscribe.button");
        subDisbaleBtnText.text = LangConfig.Current.GetLangByKey("subscribe.button");
        tips.text = string.Empty;
    }

    private void UpdateGiftView()
    {
        subAwardObj.SetActive(false);
        giftObj.SetActive(true);
        cliamBtn.SetActive(false);
        awardMiddleDesc.text = LangConfig.Current.GetLangByKey("subscribeGet.title");
        claimBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
        tips.text = string.Empty;
        award.SetActive(false);
        // The award starts hidden at zero scale at the local origin, so FlyAward can grow it and
        // lift it.
        award.transform.localScale = Vector3.zero;
        award.transform.localPosition = Vector3.zero;
        StartCoroutine(FlyAward());
    }

    /// <summary>
    /// Plays the box-open animation, waits, plays the pop animation, waits again, then tweens the
    /// award upward and to full scale together. The claim button appears only when the scale tween
    /// completes. With the set timings, the award appears 1.8 s after start and the button about
    /// 0.5 s later, in scaled time.
    /// </summary>
    private IEnumerator FlyAward()
    {
        giftBoxAnim.state.SetAnimation(0, "dingyuehedakai", false);
        yield return new WaitForSeconds(_giftBoxOpenTime);
        giftBoxAnim.state.SetAnimation(0, "dingyuetanchu", false);
        yield return new WaitForSeconds(_awardPopUpDelayTime);
        award.SetActive(true);
        award.transform.DOLocalMoveY(482, _awardFlyTime).SetEase(awardPopUpCurve);
        award.transform.DOScale(Vector3.one, _awardFlyTime).SetEase(awardPopScaleCurve).OnComplete(() =>
            {
                cliamBtn.SetActive(true);
            });
    }

    public void OnClickClose()
    {
        if (isWaitingPurchaseResult)
        {
            return;
        }

        PopupPanelManager.Current.HidePurchaseSubscribeBox(this, PopupPanelCloseType.Close);
    }

    /// <summary>
    /// Locks the button and closing until OnPurchaseFinished. The purchase-start event is reported
    /// before the purchase request is sent.
    /// </summary>
    public void OnClickSuscribe()
    {
        _subButton.SetStatus(UIButtonStatus.loading);
        disableCloseBtn.SetActive(true);
        isWaitingPurchaseResult = true;
        GameManager.Instance.EvtelorHelper.PurchaseStartBuy(_paySourceVia.ToString(), _iapItem.iapKey);
        SolreTraManager.Instance.PurchaseItem(_iapItem.iapKey, _paySourceVia.ToString(), this);
        Tracker.Instance.TrackSubscribe(2, _paySourceVia);

    }

    public void OnClickClaim()
    {
        PopupPanelManager.Current.HidePurchaseSubscribeBox(this, PopupPanelCloseType.Close);
    }

    public void OnPurchaseStarted(string key)
    {

    }

    public void OnPurchaseFinished(string key, SolreTraResult result)
    {
        if (result == SolreTraResult.Succ)
        {
            _subscribeType = SubscribeType.Claim;
            UpdateView();
            GainAward();
        }
        else if(result == SolreTraResult.CheckTimeOut)
        {
            // Stores the current time in seconds as the user's subscribe cooldown stamp, then
            // closes the box.
            GameManager.Instance.User.SubScribeCD = QuabeRex.Utils.TimeUtil.GetTimeStamp(QuabeRex.Utils.TimeUtil.TimeUnit.Seconds);
            PopupPanelManager.Current.HidePurchaseSubscribeBox(this, PopupPanelCloseType.Close);
        }
        else
        {
            // Any other result unlocks the box and shows a prompt built from the result and the
            // item for the returned key.
            _subButton.SetStatus(UIButtonStatus.enable);
            disableCloseBtn.SetActive(false);
            isWaitingPurchaseResult = false;
            PurchasePromptBoxInfo promptBoxInfo = new PurchasePromptBoxInfo(result, IAPConfig.Current.GetIAPItemByIAPKey(key));
            PopupPanelManager.Current.ShowPurchasePromptBox(promptBoxInfo);
        }
        // The subscribe-buy event fires for every result, including failures.
        QuabeRex.EventManager.ExecuteEvent(TTEvent.OnSubscribeBuy.ToString());
    }

    /// <summary>
    /// Reports the first-purchase check, then grants each award item with a source tag chosen by
    /// its type, using the untagged overload for other types. It then refreshes the subscription
    /// expiry and tracks the claim.
    /// </summary>
    public void GainAward()
    {
        PurchaseBillingHelper billingHelper = PurchaseBillingHelper.Instance;
        billingHelper.GetFristPurchaseResult(_iapItem.iapKey, 0);
        for (int i = 0; i < _iapItem.awardItems.Count; i++)
        {
            SystemAwardItem item = _iapItem.awardItems[i];
            if (item.type ==  SysteItemType.Prop || item.type == SysteItemType.StartProp)
            {
                GameManager.Instance.User.GetAward(item, GotPropSourceType.Subscribe);
            }
            else if (item.type == SysteItemType.Energy)
            {
                GameManager.Instance.User.GetAward(item, EnergyGainType.Subscribe);
            }
            else if (item.type == SysteItemType.Diamond)
            {
                GameManager.Instance.User.GetAward(item, GotCashSourceType.Subscribe);
            }
            else if (item.type == SysteItemType.UnlimitEnergy)
            {
                GameManager.Instance.User.GetAward(item, UnLimitEnergyGainType.Subscribe);
            }
            else
            {
                GameManager.Instance.User.GetAward(item);
            }
        }
        SubscribeMgr.FreshSubscripteExTime();
        Tracker.Instance.TrackSubscribe(3, _paySourceVia);
    }
}
