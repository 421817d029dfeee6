/*
 * Diamond shop popup that lays out an optional starter-pack or unlimited-energy promotion, a list
 * of normal diamond packs, a more/less toggle and an optional subscription entry, and drives
 * in-app purchases. OnShowEffectStart reads the DiamondShopBoxInfo from the popup data and builds
 * the display. UpdateDisplay recomputes every position and runs again on purchase success, on a
 * subscription purchase and on each toggle. Purchases lock the box's buttons, and the listener
 * callback or FinishedBuy unlocks them. A static instance exists between Awake and OnDestroy, and
 * the diamond count follows the bound user cash property.
 */
using System;
using System.Collections;
using DG.Tweening;
using QuabeRex;
using QuabeRex.Purchase;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Arguments for opening the shop: where the purchase started, optional data and a panel type to
/// return to on close, and an optional close callback. The constructor does not set
/// autoShowFirstPay.
/// </summary>
public class DiamondShopBoxInfo
{
	public PaySourceVia paySourceVia;

	public object data;

	public Type backType;

	public bool autoShowFirstPay;

	public Action callBack;

	public DiamondShopBoxInfo(PaySourceVia paySourceVia_, object data_ = null, Type backType_ = null, Action callBack_ = null)
	{
		this.paySourceVia = paySourceVia_;
		this.data = data_;
		this.backType = backType_;
		this.callBack = callBack_;
	}
}

public class DiamondShopBox : PopupPanel, SolreTraManagerPurchaseListener
{
	public Text title;

	public DiamondShopItem[] items;

	[SerializeField]
	private GameObject shopItem;

	public GameObject firstPayItem;

	public GameObject unLimitPayItem;

	public GameObject moreBtn;

	public GameObject adsItem;

	public UIButtonStatusHandle firstPayBtn;

	public RectTransform firstPayBkTrans;

	public RectTransform unLimitPayBkTrans;

	public RectTransform adsPayBkTans;

	public RectTransform moreBtnBkTrans;

	private DiamondShopBoxInfo _info;

	public GameObject scrollView;

	private float scrollViewButtomWithoutActivity;

	private float scrollViewButtomWithActivity = 528f;

	/// <summary>
	/// Vertical sizes used to stack the promotion item, the pack rows and the more button in
	/// UpdateDisplay.
	/// </summary>
	private float _firstPayItemHeight = 502f;

	private float _unlimitItemHeight = 480f;

	private float _smallItemHeght = 170f;

	private float _reduceBtnHeight = 115f;

	private float _adsItemHeight = 100f;

	public Text bottomBoardText;

	public RectTransform contentRect;

	public ScrollRect scrollRect;

	private bool showAll;

	[SerializeField]
	private Text firstPayTitle;

	[SerializeField]
	private Text firstPayDesc;

	[SerializeField]
	private Text firstPayCountdown;

	[SerializeField]
	private Text originalPrice;

	[SerializeField]
	private Text discountedPrice;

	[SerializeField]
	private Text discountedDisablePrice;

	[SerializeField]
	private Text discountedValue;

	[SerializeField]
	private GameObject itemPrototype;

	[SerializeField]
	private GameObject subscribeEntry;

	[SerializeField]
	private Text substribeBtnText;

	[SerializeField]
	private Text disableSubstribeBtnText;

	[SerializeField]
	private Text moreBtnText;

	[SerializeField]
	private Text moreBtnTextDisable;

	[SerializeField]
	private GameObject upBtn;

	[SerializeField]
	private GameObject downBtn;

	[SerializeField]
	private GameObject upBtnDisable;

	[SerializeField]
	private GameObject downBtnDisable;

	[SerializeField]
	private Text currentDiamondText;

	[SerializeField]
	private Text noAdsTexet;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Instance is null whenever no shop box exists.
	/// </summary>
	public static DiamondShopBox _instance = null;

	public static DiamondShopBox Instance
	{
		get
		{
			return DiamondShopBox._instance;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		// The event and property listeners registered here are removed in OnDestroy with matching
		// delegates.
		EventManager.RegisterEvent(TTEvent.OnPurchaseSucc.ToString(), new Action(this.OnPurchaseSucc));
		EventManager.RegisterEvent(TTEvent.OnSubscribeBuy.ToString(), new Action(this.UpdateDisplay));
		ModelBinder.BindProp(ModelPropKey.UserCash.ToString(), new ModelBinder.PropChangedListener(this.UpdateCurrentDiamond));
		DiamondShopBox._instance = this;
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		EventManager.UnregisterEvent(TTEvent.OnPurchaseSucc.ToString(), new Action(this.OnPurchaseSucc));
		EventManager.UnregisterEvent(TTEvent.OnSubscribeBuy.ToString(), new Action(this.UpdateDisplay));
		ModelBinder.UnbindProp(ModelPropKey.UserCash.ToString(), new ModelBinder.PropChangedListener(this.UpdateCurrentDiamond));
		DiamondShopBox._instance = null;
	}

	private void Update()
	{
		// Refreshes the starter-pack countdown every frame while that offer is active and its
		// countdown is non-negative.
		bool needShow = FirstPayMgr.NeedShow;
		if (needShow)
		{
			ActivityModel activityModel = ActivityMgr.Get(FunctionType.FirstPay);
			bool flag = activityModel.Countdown >= 0;
			if (flag)
			{
				this.firstPayCountdown.text = TimeUtil.Format(activityModel.Countdown);
			}
		}
	}

	private void OnPurchaseSucc()
	{
		this.UpdateDisplay();
	}

	/// <summary>
	/// Disables every status button in the box, then switches the chosen item's buttons to loading.
	/// The second loop runs last, so the chosen item's buttons end up loading even if the first
	/// loop disabled them.
	/// </summary>
	public void StartBuy(DiamondShopItem buyItem)
	{
		UIButtonStatusHandle[] componentsInChildren = base.GetComponentsInChildren<UIButtonStatusHandle>();
		bool flag = componentsInChildren != null;
		if (flag)
		{
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].SetStatus(UIButtonStatus.disenable);
			}
		}
		UIButtonStatusHandle[] componentsInChildren2 = buyItem.gameObject.GetComponentsInChildren<UIButtonStatusHandle>();
		bool flag2 = componentsInChildren2 != null;
		if (flag2)
		{
			for (int j = 0; j < componentsInChildren2.Length; j++)
			{
				componentsInChildren2[j].SetStatus(UIButtonStatus.loading);
			}
		}
	}

	/// <summary>
	/// Re-enables every status button in the box, undoing StartBuy.
	/// </summary>
	public void FinishedBuy()
	{
		UIButtonStatusHandle[] componentsInChildren = base.GetComponentsInChildren<UIButtonStatusHandle>();
		bool flag = componentsInChildren != null;
		if (flag)
		{
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				componentsInChildren[i].SetStatus(UIButtonStatus.enable);
			}
		}
	}

	/// <summary>
	/// Buys the starter-pack IAP key. It tracks the click, locks the buttons and reports the start,
	/// then passes this box as the purchase listener so OnPurchaseFinished can unlock them.
	/// </summary>
	public void FirstBuy()
	{
		PaySourceVia paySourceVia = this._info.paySourceVia;
		string newIAPKey = FirstPayMgr.newIAPKey;
		Tracker.Instance.TrackFirstPay(FirstPayMgr.newIAPKey, TrackFirstPayPanelType.Shop, TrackFirstPayAction.Buy, TrackFirstPayOpenType.None);
		this.SwitchButtonInteractivity(false);
		QuabeRex.Singleton<GameManager>.Instance.EvtelorHelper.PurchaseStartBuy(paySourceVia.ToString(), newIAPKey);
		SolreTraManager.Instance.PurchaseItem(newIAPKey, paySourceVia.ToString(), this);
	}

	/// <summary>
	/// False disables every status button and marks the starter-pack button as loading; true
	/// enables them all again.
	/// </summary>
	private void SwitchButtonInteractivity(bool value)
	{
		bool flag = !value;
		if (flag)
		{
			UIButtonStatusHandle[] componentsInChildren = base.GetComponentsInChildren<UIButtonStatusHandle>();
			bool flag2 = componentsInChildren != null;
			if (flag2)
			{
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					componentsInChildren[i].SetStatus(UIButtonStatus.disenable);
				}
			}
			this.firstPayBtn.SetStatus(UIButtonStatus.loading);
		}
		else
		{
			UIButtonStatusHandle[] componentsInChildren2 = base.GetComponentsInChildren<UIButtonStatusHandle>();
			bool flag3 = componentsInChildren2 != null;
			if (flag3)
			{
				for (int j = 0; j < componentsInChildren2.Length; j++)
				{
					componentsInChildren2[j].SetStatus(UIButtonStatus.enable);
				}
			}
		}
	}

	public void OnPurchaseStarted(string key)
	{
	}

	/// <summary>
	/// Runs for any finished purchase that used this box as its listener, whatever the result. The
	/// prompt box then shows the outcome for the item found by its IAP key.
	/// </summary>
	public void OnPurchaseFinished(string key, SolreTraResult result)
	{
		this.SwitchButtonInteractivity(true);
		PopupPanelManager.Current.ShowPurchasePromptBox(new PurchasePromptBoxInfo(result, IAPConfig.Current.GetIAPItemByIAPKey(key), null, null, true));
	}

	protected override void OnShowEffectStart()
	{
		base.OnShowEffectStart();
		QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.GetBuyDiamondGetActivityInfo();
		// Sets the activity helper's flag from whether the buy-diamond activity is open.
		bool flag = QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.IsOpen();
		if (flag)
		{
			QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.canGetInfiniteEnergyIfCanSeeActivityUI = true;
		}
		else
		{
			QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.canGetInfiniteEnergyIfCanSeeActivityUI = false;
		}
		string text = "some";
		// Formats the infinite energy time divided by 60, with no decimals when it divides evenly
		// and one decimal otherwise, so 120 gives 2 and 90 gives 1.5.
		float num = QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.infiniteEnergyTime % 60f;
		bool flag2 = num == 0f;
		if (flag2)
		{
			text = (QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.infiniteEnergyTime / 60f).ToString();
		}
		else
		{
			text = (QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.infiniteEnergyTime / 60f).ToString("0.0");
		}
		this.bottomBoardText.text = LangConfig.Current.GetLangByKeyFormat("shop.bottom.desc", text);
		// _info must be read before UpdateFirstPay and UpdateDisplay, because both use its pay
		// source.
		this._info = (this._popupPanelAnimInfo.data as DiamondShopBoxInfo);
		QuabeRex.Singleton<GameManager>.Instance.EvtelorHelper.PurchaseBoxOpen(this._info.paySourceVia.ToString());
		this.title.text = LangConfig.Current.GetLangByKey("store.title", null);
		this.noAdsTexet.text = LangConfig.Current.GetLangByKey("store.noAds.desc", null);
		this.substribeBtnText.text = LangConfig.Current.GetLangByKey("store.subscribe.button", null);
		this.disableSubstribeBtnText.text = LangConfig.Current.GetLangByKey("store.subscribe.button", null);
		this.UpdateFirstPay();
		this.UpdateDisplay();
		// Called with null because the handler ignores its argument and reads the cash from the
		// user directly.
		this.UpdateCurrentDiamond(null);
	}

	private void UpdateFirstPay()
	{
		bool needShow = FirstPayMgr.NeedShow;
		if (needShow)
		{
			this.firstPayItem.SetActive(true);
			this.firstPayTitle.text = LangConfig.Current.GetLangByKey("starterPack.title", null);
			this.firstPayDesc.text = LangConfig.Current.GetLangByKey("starterPack.desc", null);
			this.discountedValue.text = string.Format("{0}%", FirstPayMgr.discount);
			this.discountedPrice.text = SolreTraManager.Instance.PriceStringOfItem(FirstPayMgr.newIAPKey);
			this.discountedDisablePrice.text = SolreTraManager.Instance.PriceStringOfItem(FirstPayMgr.newIAPKey);
			this.originalPrice.text = SolreTraManager.Instance.PriceStringOfItem(FirstPayMgr.oldIAPKey);
			LimitedTimeSaleBox.InitItemsPanel(FirstPayMgr.rewards, this.itemPrototype, null);
			// The opening is tracked as automatic when the shop was auto-shown, and as a click
			// otherwise.
			bool flag = this._info.paySourceVia == PaySourceVia.AutoShow;
			if (flag)
			{
				Tracker.Instance.TrackFirstPay(FirstPayMgr.newIAPKey, TrackFirstPayPanelType.Shop, TrackFirstPayAction.Open, TrackFirstPayOpenType.Auto);
			}
			else
			{
				Tracker.Instance.TrackFirstPay(FirstPayMgr.newIAPKey, TrackFirstPayPanelType.Shop, TrackFirstPayAction.Open, TrackFirstPayOpenType.Click);
			}
		}
		else
		{
			this.firstPayItem.SetActive(false);
		}
	}

	/// <summary>
	/// Fills item slots by index from the pay config without filtering by type, and hides any slots
	/// beyond the config's count.
	/// </summary>
	private void UpdateList()
	{
		DiamondPayConfig current = DiamondPayConfig.Current;
		bool flag = current == null || current.diamondPayItems == null;
		if (flag)
		{
			Debug.LogError("[DiamondShopBox] diamondPayConfig == null || diamondPayConfig.diamondPayItems == null");
		}
		else
		{
			for (int i = 0; i < this.items.Length; i++)
			{
				bool flag2 = i < current.diamondPayItems.Count;
				if (flag2)
				{
					this.items[i].UpdateDiamondPayItem(this, current.diamondPayItems[i], this._info.paySourceVia);
				}
				else
				{
					this.items[i].gameObject.SetActive(false);
				}
			}
		}
	}

	private void UpdateDisplay()
	{
		// Number of rows shown while collapsed: 6, or 5 when subscriptions can show. A promotion
		// item takes 2 of these rows.
		int num = (!SubscribeMgr.CanShow) ? 6 : 5;
		int num2 = 0;
		// num3 is the running y offset from the top where the next element goes; num4 stays 0.
		float num3 = 0f;
		float num4 = 0f;
		bool needShow = FirstPayMgr.NeedShow;
		if (needShow)
		{
			this.firstPayItem.SetActive(true);
			this.firstPayItem.transform.localPosition = new Vector3(0f, -num3 + num4);
			num3 += this._firstPayItemHeight;
			num2 += 2;
			this.unLimitPayItem.SetActive(false);
		}
		else
		{
			this.firstPayItem.SetActive(false);
			bool flag = QuabeRex.Singleton<InstanceBuyDiamondGetActivityHelper>.Instance.IsOpen();
			if (flag)
			{
				this.unLimitPayItem.SetActive(true);
				this.unLimitPayItem.transform.localPosition = new Vector3(0f, -num3 + num4);
				num3 += this._unlimitItemHeight;
				num2 += 2;
			}
			else
			{
				this.unLimitPayItem.SetActive(false);
			}
		}
		DiamondPayConfig current = DiamondPayConfig.Current;
		bool flag2 = current == null || current.diamondPayItems == null;
		if (flag2)
		{
			Debug.LogError("[DiamondShopBox] diamondPayConfig == null || diamondPayConfig.diamondPayItems == null");
		}
		else
		{
			// While collapsed, at most num minus the promotion rows of normal packs are shown. For
			// example, subscriptions showing plus the starter pack gives 5 - 2 = 3. While
			// expanded, the cap of 999 lets every normal pack show that fits in the items array.
			int num5 = (!this.showAll) ? (num - num2) : 999;
			int num6 = 0;
			for (int i = 0; i < current.diamondPayItems.Count; i++)
			{
				// Once the limit or the array size is reached, the remaining config entries only
				// hide the slot at the current index. Non-normal entries are skipped without using
				// a slot.
				bool flag3 = num6 >= this.items.Length || num6 >= num5;
				if (flag3)
				{
					if (num6 < this.items.Length)
					{
						this.items[num6].gameObject.SetActive(false);
					}
				}
				else
				{
					bool flag4 = current.diamondPayItems[i].type == DiamondIApType.NormalDiamond;
					if (flag4)
					{
						this.items[num6].UpdateDiamondPayItem(this, current.diamondPayItems[i], this._info.paySourceVia);
						this.items[num6].transform.localPosition = new Vector3(0f, -num3 + num4);
						num3 += this._smallItemHeght;
						num6++;
					}
				}
			}
			// Slots not filled by a normal pack are hidden.
			for (int j = num6; j < this.items.Length; j++)
			{
				this.items[j].gameObject.SetActive(false);
			}
			this.adsItem.SetActive(false);
			this.moreBtn.SetActive(true);
			// The more button sits below the last pack, and its height completes the content
			// height. For example, the starter pack plus 3 packs gives 502 + 3 × 170 + 115 = 1127.
			this.moreBtn.transform.localPosition = new Vector3(0f, -num3 + num4);
			num3 += this._reduceBtnHeight;
			this.contentRect.sizeDelta = new Vector2(this.contentRect.sizeDelta.x, num3 + num4);
			this.UpdateSubscribeEntry(num3);
			this.UpdateMoreBtn(!this.showAll);
			base.StartCoroutine(this.DelaySetPos());
		}
	}

	/// <summary>
	/// Waits one fixed update, then sets the scroll movement type: Clamped while collapsed and
	/// Elastic while expanded.
	/// </summary>
	private IEnumerator DelaySetPos()
	{
		yield return new WaitForFixedUpdate();
		this.scrollRect.movementType = ((!this.showAll) ? ScrollRect.MovementType.Clamped : ScrollRect.MovementType.Elastic);
		yield break;
	}

	private void SetItemsBkSize()
	{
	}

	/// <summary>
	/// Shows the subscription entry only while the list is collapsed and subscriptions can show. In
	/// that case the scroll view's bottom offset is raised so the view ends at the content height,
	/// for example 1920 - 174 - 1127 = 619. Otherwise the offset is reset to 0.
	/// </summary>
	private void UpdateSubscribeEntry(float scrollViewHeight)
	{
		this.subscribeEntry.SetActive(SubscribeMgr.CanShow && !this.showAll);
		float num = 1920f;
		float num2 = 174f;
		bool flag = SubscribeMgr.CanShow && !this.showAll;
		bool flag2 = flag;
		if (flag2)
		{
			RectTransform component = this.scrollView.GetComponent<RectTransform>();
			bool flag3 = component != null;
			if (flag3)
			{
				component.offsetMin = new Vector2(component.offsetMin.x, num - num2 - scrollViewHeight);
			}
		}
		else
		{
			RectTransform component2 = this.scrollView.GetComponent<RectTransform>();
			bool flag4 = component2 != null;
			if (flag4)
			{
				component2.offsetMin = new Vector2(component2.offsetMin.x, 0f);
			}
		}
	}

	private void UpdateCurrentDiamond(object data)
	{
		this.currentDiamondText.text = QuabeRex.Singleton<GameManager>.Instance.User.Cash.ToString();
	}

	/// <summary>
	/// When isMore is true, the button gets the more text and a down arrow; when false, it gets the
	/// close text and an up arrow. Both the enabled and the disabled variants are set.
	/// </summary>
	private void UpdateMoreBtn(bool isMore)
	{
		this.moreBtnText.text = LangConfig.Current.GetLangByKey((!isMore) ? "store.cloce.button" : "store.more.button", null);
		this.upBtn.SetActive(!isMore);
		this.downBtn.SetActive(isMore);
		this.moreBtnTextDisable.text = LangConfig.Current.GetLangByKey((!isMore) ? "store.cloce.button" : "store.more.button", null);
		this.upBtnDisable.SetActive(!isMore);
		this.downBtnDisable.SetActive(isMore);
	}

	/// <summary>
	/// Toggles between the collapsed and the full list and rebuilds the layout.
	/// </summary>
	public void OnClickMoreBtn()
	{
		this.showAll = !this.showAll;
		this.UpdateDisplay();
	}

	public void OnClickSubscribe()
	{
		PopupPanelManager.Current.ShowPurchaseSubscribeBox(new SubscribeParam(SubscribeType.Sub, this._info.paySourceVia));
	}

	/// <summary>
	/// When the base allows it, escape closes the shop the same way the close button does.
	/// </summary>
	public override bool CanEscape()
	{
		bool flag = !base.CanEscape();
		bool result;
		if (flag)
		{
			result = false;
		}
		else
		{
			this.OnClose();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// When backType names EnergyBox or PropBuyBox, that panel is reopened in recover mode with the
	/// data cast to its info type. The shop is then hidden and the callback runs; any other
	/// backType just closes the shop.
	/// </summary>
	public void OnClose()
	{
		bool flag = this._info.backType == typeof(EnergyBox);
		if (flag)
		{
			PopupPanelManager.Current.ShowEnergyBox((EnergyBoxInfo)this._info.data, PopupPanelWayType.Recover);
		}
		else
		{
			bool flag2 = this._info.backType == typeof(PropBuyBox);
			if (flag2)
			{
				PopupPanelManager.Current.ShowPropBuyBox((PropBuyInfo)this._info.data, PopupPanelWayType.Recover);
			}
		}
		PopupPanelManager.Current.HideDiamondShopBox(this);
		bool flag3 = this._info.callBack != null;
		if (flag3)
		{
			this._info.callBack();
		}
	}
}
