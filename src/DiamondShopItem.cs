/*
 * Fills one diamond-shop row from a DiamondPayItem and its IAP config entry, then drives that
 * row's purchase. UpdateDiamondPayItem must run first, because it stores the owning
 * DiamondShopBox, the pay source and the IAP item that OnBuy and OnPurchaseFinished read later.
 * OnBuy tells the box a purchase began, logs it, and passes this row to SolreTraManager as the
 * listener. The result comes back through OnPurchaseFinished, which ends the box's buy state and
 * opens the purchase prompt.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using QuabeRex.Purchase;


/// <summary>
/// 钻石商店项目单元
/// </summary>
public class DiamondShopItem : MonoBehaviour,SolreTraManagerPurchaseListener
{
	/// <summary>
	/// Each shop entry below is filled in by UpdateDiamondPayItem and reports purchase results back
	/// through SolreTraManagerPurchaseListener.
	/// </summary>
	public GameObject hotIcon;
	public GameObject bestValueIcon;
	public GameObject hotButtonBg;
	public GameObject defaultButtonBg;
	public RectTransform bkRectTransform;
	public GameObject left;
	public GameObject leftDis;

	public GameObject icon;
	public Text[] nums;
	public Text disNum;

	public Text price;
	public Text greyPrice;
	
	public Outline priceOutline;
	
	public Text[] unlimitEnergyNums;
	public GameObject[] unlimitedEnergys;
	
	/// <summary>
	/// The box is notified before the store call. The same key and pay-source string go to both the
	/// tracker and SolreTraManager.
	/// </summary>
	public void OnBuy()
	{
		_diamondShopBox.StartBuy(this);
		GameManager.Instance.EvtelorHelper.PurchaseStartBuy(_paySourceVia.ToString(), _iapItem.iapKey);
		SolreTraManager.Instance.PurchaseItem(_iapItem.iapKey, _paySourceVia.ToString(),this);	
	}
	
	
	#region  支付接口
	
	public void OnPurchaseStarted(string key)
	{
		
	}
	/// <summary>
	/// Runs for success and failure alike; the result is passed unchanged to the prompt.
	/// </summary>
	public void OnPurchaseFinished(string key, SolreTraResult result)
	{
		_diamondShopBox.FinishedBuy();
		PopupPanelManager.Current.ShowPurchasePromptBox(new PurchasePromptBoxInfo(result, _iapItem, null, null, true));
	}
	#endregion

	private DiamondShopBox _diamondShopBox;
	private DiamondPayItem _diamondPayItem;
	private PaySourceVia _paySourceVia;
	private IAPItem _iapItem;
	
	public void UpdateDiamondPayItem(DiamondShopBox diamondShopBox, DiamondPayItem item, PaySourceVia paySourceVia)
	{
		_diamondShopBox = diamondShopBox;
		_diamondPayItem = item;
		_paySourceVia = paySourceVia;
		_iapItem = IAPConfig.Current.GetIAPItemByKey(_diamondPayItem.iapKey);
        
		gameObject.SetActive(true);
		
		// A special value of 1 marks a hot row, with the hot icon and hot button background. A
		// value of 2 marks a best-value row. Any other value shows neither icon and uses the
		// default background.
		hotIcon.SetActive(_diamondPayItem.special == 1);
		bestValueIcon.SetActive(false);
		bestValueIcon.SetActive(_diamondPayItem.special==2);
		
		hotButtonBg.SetActive(_diamondPayItem.special == 1);
		defaultButtonBg.SetActive(_diamondPayItem.special != 1);

		left.SetActive(!item.isDis);
		leftDis.SetActive(item.isDis);
		// For a discounted row, the first award count of _iapItem becomes disNum, so the prompt
		// built from _iapItem in OnPurchaseFinished shows the discounted amount; awardItems must
		// not be empty.
		if (item.isDis)
		    _iapItem.awardItems[0].num = _diamondPayItem.disNum;
		
		icon.GetComponent<Image>().sprite = AssetUtility.CreateShopItemImage(_diamondPayItem.icon);
		for (int i = 0; i < nums.Length; i++)
		{
			nums[i].text = string.Format("{0}", _diamondPayItem.num);
		}
		disNum.text = _diamondPayItem.disNum.ToString();

		
		price.text = SolreTraManager.Instance.PriceStringOfItem(_iapItem.iapKey);
		greyPrice.text = SolreTraManager.Instance.PriceStringOfItem(_iapItem.iapKey);
		
		
		// The unlimited-energy badges show only when the activity helper allows it and this IAP
		// entry has hasBuyDiamondGet; otherwise every badge is hidden.
		bool canGet = false;
		if (InstanceBuyDiamondGetActivityHelper.Instance.canGetInfiniteEnergyIfCanSeeActivityUI)
		{
			if (IAPConfig.Current.GetIAPItemByIAPKey(_iapItem.iapKey).hasBuyDiamondGet)
			{
				  canGet = true;   
			}
				
		}

		if (canGet)
		{
			for (int i = 0; i < unlimitedEnergys.Length; i++)
			{
				unlimitedEnergys[i].SetActive(true);
			}

			for (int i = 0; i < unlimitEnergyNums.Length; i++)
			{
				// infiniteEnergyTime is divided by 60 and given an h suffix, so 180 shows 3h.
				unlimitEnergyNums[i].text =  (InstanceBuyDiamondGetActivityHelper.Instance.infiniteEnergyTime/60).ToString() + "h";
			}
			
		}
		else
		{
			for (int i = 0; i < unlimitedEnergys.Length; i++)
			{
				unlimitedEnergys[i].SetActive(false);
			}
		}
		
		
		
		
		// 没动画之前原始尺寸logo不放大
		bkRectTransform.offsetMin = new Vector2(30f,5);
		bkRectTransform.offsetMax = new Vector2(30f,5);	
		bkRectTransform.anchoredPosition = new Vector2(0f,5);
		bkRectTransform.sizeDelta = new Vector2(-60f,159f);
	}
}
