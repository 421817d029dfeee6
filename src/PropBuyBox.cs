/*
 * A popup for buying one start prop or in-game prop, either with cash through paid rows or with a
 * rewarded video through an ad row. OnShowEffectStart reads a PropBuyInfo from the panel data and
 * fills the rows from PropPayConfig; rows call back into OnBuyItem or OnWatchAD. Both paths grant
 * the prop, show the success prompt and close the box, while OnClose returns to the screen named
 * by backType. Ad results arrive through static AdSDK events, and _adItem marks that an ad was
 * started from this box.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Describes what the box sells. id is read as a StartPropType when type is 1 and as a PropsType
/// when it is 2, and backType selects the screen reopened on close.
/// </summary>
public class PropBuyInfo
{
    public int id;
    public int type;            // 1 = 开局道具， 2 = 游戏内道具
    public System.Type backType;
    public PropBuyInfo(int id_, int type_, System.Type backType_)
    {
        id = id_;
        type = type_;
        backType = backType_;
    }

    public string DebugLog()
    {
        return string.Format("[PropBuyInfo][{0},{1},{2}]", id, type, backType);
    }
}

/// <summary>
/// 道具购买框，用于购买开局道具和游戏中道具，同时也包括开局道具广告提示框
/// </summary>
public class PropBuyBox : PopupPanel
{

    private PropBuyInfo _info;
    public PropBuyItem[] items;
    public Text title;
    public GameObject icon;
    public Text des;
    public List<Button> switchBtns;

    private PropADItem _adItem;
    private PropPayItem _payItem;
    private bool isBlock;

	protected override void Awake()
	{
		base.Awake();

		// The AdSDK events are static, so every live box receives every rewarded-video result.
		// OnDestroy removes these handlers, and the reward handler checks _adItem before granting
		// anything.
		AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
		AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
		AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;

	}

	protected override void OnDestroy()
	{
		AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
		AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
		AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;

		base.OnDestroy();
	}

	private void OnRewardVideoAdClosed(string placeId, string msg = "")
	{
		if (QuabeRex.Singleton<GameManager>.Instance.User.MusicEnabled)
		{
			SoundManager.Instance.ResumeBGMusic();
		}

		// 打开按钮
		SwitchButtons(true);
	}

    /// <summary>
    /// 开关按钮
    /// </summary>
    /// <param name="active"></param>
    private void SwitchButtons(bool active)
    {
        // Item rows go through SwitchBtn, so the ad row also checks ad availability. The extra
        // buttons in switchBtns are toggled directly.
        for (int i = 0; i < this.items.Length; i++)
        {
            this.items[i].SwitchBtn(active);
        }

        for (int i = 0; i < this.switchBtns.Count; i++)
        {
            this.switchBtns[i].interactable = active;
        }
    }

    /// <summary>
    /// 可回退到游戏界面
    /// </summary>
    /// <returns></returns>
    public override bool CanEscape()
    {
        // When escape is allowed, it closes the box the same way the close button does, including
        // returning to backType's screen.
        if (!base.CanEscape())
        {
            return false;
        }

        this.OnClose();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // The view builders and the reward and close handlers all rely on the _info set here.
        this._info = this._popupPanelAnimInfo.data as PropBuyInfo;

        if (this._info.type == 1) // 开始道具购买界面
        {
            this.UpdateViewWithStartProp();
        }
        else if (this._info.type == 2) // 游戏中道具购买界面
        {
            this.UpdateViewWithGameProp();
        }
        else
        {
            Debug.LogError("[PropBuyBox] init info = " + _info.DebugLog());
            return;
        }
    }

    /// <summary>
    /// 更新界面使用开局道具数据
    /// </summary>
    private void UpdateViewWithStartProp()
    {
        var prop = (StartPropType)this._info.id;
        var payConf = PropPayConfig.Current;
        var langConf = LangConfig.Current;

        // 设置界面
        this.icon.GetComponent<Image>().sprite = AssetUtility.CreateStartPropImage(prop);
        this.title.text = langConf.GetLangByKey("startProp.name." + prop);
        this.des.text = langConf.GetLangByKey("startProp.des." + prop);

        // 从小到大排序，获取该道具购买列表数
        var payConfigs = payConf.GetPropPayItem((int)prop, this._info.type, true);
        // With three configs the base index is 1, so each row's discount is measured against the
        // second config. With one config the index is 0, and that row shows no discount because it
        // holds the base config itself.
        if (payConfigs.Count > 0)
        {
            // Discounts are measured against the second entry, or the only entry when there is
            // just one.
            var baseConfig = payConfigs[Mathf.Min(1, payConfigs.Count - 1)];    // 取第二个作为比较衡量标准

            // 设置每个购买项内容
            for (int i = 0; i < this.items.Length; i++)
            {
                // Rows beyond the number of configs are hidden, e.g. two configs and three rows
                // leave the third row off.
                if (i < payConfigs.Count)
                {
                    this.items[i].gameObject.SetActive(true);
                    var item = this.items[i];
                    if (item != null) {
                        // 取购买列表最后一个作为最高值
                        var index = Mathf.Clamp(i, 0, payConfigs.Count - 1);
                        item.UpdatePropPayItem(this, payConfigs[index], baseConfig);
                    } else {
                        Debug.LogError("[StartPropBuyBox] i = " + i + " item have't PropBuyItem script");
                    }
                }
                else
                {
                    this.items[i].gameObject.SetActive(false);
                }
            }
        }
        else
        {
            Debug.LogError("[StartPropBuyBox] type = " + prop + " start prop payConfig is 0");
        }
    }

    /// <summary>
    /// 更新界面使用游戏道具数据
    /// </summary>
    private void UpdateViewWithGameProp()
    {
        var prop = (PropsType)this._info.id;
        var payConf = PropPayConfig.Current;
        var langConf = LangConfig.Current;

        // 设置界面
        this.icon.GetComponent<Image>().sprite = AssetUtility.CreateGamePropImage(prop);
        this.title.text = langConf.GetLangByKey("gameProp.name." + prop);
        this.des.text = langConf.GetLangByKey("gameProp.des." + prop);

        // 获取该道具购买列表数
        var payConfigs = payConf.GetPropPayItem(this._info.id, this._info.type, true);
        if (payConfigs.Count > 0)
        {
            var baseConfig = payConfigs[Mathf.Min(1, payConfigs.Count - 1)];    // 取第二个作为比较衡量标准

            // 设置每个购买项内容
            for (int i = 0; i < this.items.Length; i++)
            {
                {
                    // Unlike the start-prop view, every row is shown. Rows past the config count
                    // repeat the last config through the Clamp below, e.g. two configs and three
                    // rows show config 1 twice.
                    this.items[i].gameObject.SetActive(true);
                    var item = this.items[i];
                    if (item != null) {
                        // 取购买列表最后一个作为最高值
                        var index = Mathf.Clamp(i, 0, payConfigs.Count - 1);
                        item.UpdatePropPayItem(this, payConfigs[index], baseConfig);
                    } else {
                        Debug.LogError("[GamePropBuyBox] i = " + i + " item have't PropBuyItem script");
                    }
                }
            }
        }
        else
        {
            Debug.LogError("[GamePropBuyBox] type = " + prop + " start prop payConfig is 0");
        }
    }

    /// <summary>
    /// 按广告道具购买项播放广告
    /// </summary>
    /// <param name="adItem"></param>
    /// <param name="payItem"></param>
    public void OnWatchAD(PropADItem adItem, PropPayItem payItem)
    {
        // 记录当前广告项和要变形的购买项
        this._adItem = adItem;
        this._payItem = payItem;

        // 关闭按键
        this.SwitchButtons(false);
        // Buttons stay disabled until an ad callback or HandleBlock re-enables them, which keeps
        // rows from being pressed while the ad starts.
        this.StartCoroutine(this.HandleBlock());

        // 播放广告
        QuabeRex.Singleton<AdManager>.Instance.ShowAd(AdEntry.rewardVideoAd_AddEquipment);
    }

    /// <summary>
    /// 处理播放广告过程中可能出现的阻塞现象
    /// </summary>
    /// <returns></returns>
    private IEnumerator HandleBlock()
    {
        // Waits two real-time seconds, unaffected by Time.timeScale, then re-enables the buttons
        // whether or not the ad has shown or finished.
        yield return new WaitForSecondsRealtime(2);

        //如果不显示广告 自动打开按键
        this.SwitchButtons(true);
    }

    /// <summary>
    /// 广告视频获得回调反馈
    /// </summary>
    private void OnRewardVideoAdReward(string placeId, string msg)
    {
        // Only an ad started from this box grants its prop.
        if (this._adItem == null)
        {
            return;
        }
        // Cleared before granting, so a second reward event for the same ad grants nothing.
        this._adItem = null;

        // Counts the play and stamps the time, in seconds, on the addEquipment slot of the user's
        // ad data.
        AdDataElementModel videoData = QuabeRex.Singleton<GameManager>.Instance.User.AdData.GetAdElementData(AdSlot.addEquipment);
        videoData.AdPlayTimes++;
        videoData.LastShowTime = QuabeRex.Utils.TimeUtil.GetTimeStamp(QuabeRex.Utils.TimeUtil.TimeUnit.Seconds);

		// Resumes music and re-enables the buttons, as on a normal close.
		OnRewardVideoAdClosed(string.Empty, string.Empty);
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_AddEquipment, UserModel.GetSystemId(SysteItemType.Energy), 1, TrackAdsLoseCause.None);

        // 给予奖励
        var user = QuabeRex.Singleton<GameManager>.Instance.User;
        // Grants one unit of the box's own prop, chosen by _info rather than by _payItem.
        if (this._info.type == 1)
        {
            user.AddStartProp((StartPropType)_info.id, 1, true, GotPropSourceType.PropBuyBox);
        }
        else
        {
            user.AddProp((PropsType)this._info.id, 1, true, GotPropSourceType.PropBuyBox);
        }

        // The prompt takes _payItem for its text and the box's id as its systemId; the box then
        // closes with an OK result.
        PopupPanelManager.Current.ShowPropBuyPromptBox(new PropBuyPromptInfo(this._payItem, this._info.backType, this._info.id));
        PopupPanelManager.Current.HidePropBuyBox(this, this._info, PopupPanelWayType.Normal, PopupPanelCloseType.OK);
    }

    /// <summary>
    /// 广告视频获得未获得回调反馈
    /// </summary>
    private void OnRewardVideoAdDontReward(string placeId, string msg)
    {
		// A video closed without a reward only restores music and buttons. Nothing is granted and
		// _adItem stays set.
		OnRewardVideoAdClosed(string.Empty, string.Empty);
    }

    /// <summary>
    /// 通过购买项购买道具
    /// </summary>
    /// <param name="item"></param>
    public void OnBuyItem(PropPayItem item)
    {
        UserModel user = QuabeRex.Singleton<GameManager>.Instance.User;

        // 检查金币是否充足
        if (item.price > user.Cash)
        {
            // Not enough cash: opens the diamond shop carrying this box's info and type, and hides
            // this box with Recover and Goto, so nothing is spent. A price exactly equal to Cash
            // passes the check.
            PopupPanelManager.Current.ShowDiamondShopBox(new DiamondShopBoxInfo(PaySourceVia.BuyPropItem, this._info, typeof(PropBuyBox)));
            PopupPanelManager.Current.HidePropBuyBox(this, this._info, PopupPanelWayType.Recover, PopupPanelCloseType.Goto);
            return;
        }

        // 合成systemId
        int systemId = UserModel.GetSystemId((SysteItemType)item.type, item.id);

        // Cash is taken before the prop is added. systemId combines the item type and id and is
        // passed to the spend, the tracking calls and the prompt.
        user.ReduceCash(item.price, true, UseCashType.BuyProp, systemId);

        //获得道具
        if (item.type == 1)//开始时的道具
        {
            user.AddStartProp((StartPropType)item.id, item.num, true, GotPropSourceType.PropBuyBox);
			// The last tracking argument is 0 on the map scene and 1 elsewhere.
			Tracker.Instance.TrackBuyProp(systemId, item.num, item.price,QuabeRex.Singleton<GameManager>.Instance.isMapScene() ? 0 : 1);
    	    QuabeRex.Singleton<GameManager>.Instance.EvtelorHelper.UseDiamond(0, systemId, item.num, item.price);
        }
        else //游戏中使用的道具
        {
            user.AddProp((PropsType)item.id, item.num, true, GotPropSourceType.PropBuyBox);
			Tracker.Instance.TrackBuyProp(systemId, item.num, item.price,QuabeRex.Singleton<GameManager>.Instance.isMapScene() ? 0 : 1);
    	    QuabeRex.Singleton<GameManager>.Instance.EvtelorHelper.UseDiamond(0, systemId, item.num, item.price);
        }

        PopupPanelManager.Current.ShowPropBuyPromptBox(new PropBuyPromptInfo(item, this._info.backType, systemId));
        PopupPanelManager.Current.HidePropBuyBox(this, this._info, PopupPanelWayType.Normal, PopupPanelCloseType.OK);
    }

    /// <summary>
    /// 关闭
    /// </summary>
    public void OnClose()
    {
        // Each listed backType reopens its own screen with Recover before this box hides.
        // AddStartPropBox and any other type only hide the box.
        if (this._info.backType == typeof(LevelStart))
        {
            PopupPanelManager.Current.ShowStartBox(LevelStart.LevelId, PopupPanelWayType.Recover);
        }
        else if (this._info.backType == typeof(AddStartPropBox))
        {
        }
        else if (this._info.backType == typeof(InstanceLevelStartBox)) // 限时活动
        {
            // The instance start box opens at the config level for the level after the user's
            // highest reached one.
            int confLevel = QuabeRex.Singleton<InstanceZoneActivityHelper>.Instance.GetConfLevel(QuabeRex.Singleton<GameManager>.Instance.User.LpaStatus.CurMaxLevel + 1);
            PopupPanelManager.Current.ShowInstanceStartBox(confLevel, PopupPanelWayType.Recover);
        }
        else if (this._info.backType == typeof(LevelFail))
        {
            // 回到失败详细界面（可能开局道具补充）
            PopupPanelManager.Current.ShowEndBox(StartPropType.None);
        }
        // Hidden with a Close result, unlike the OK result used after a purchase or a reward.
        PopupPanelManager.Current.HidePropBuyBox(this, this._info, PopupPanelWayType.Normal, PopupPanelCloseType.Close);
    }

}
