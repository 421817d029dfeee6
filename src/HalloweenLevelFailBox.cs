/*
 * Shows the Halloween level-lost panel and grants its consolation awards as soon as it appears,
 * then builds their item views with CircusLevelFailBox.InitItemsPanel. Claiming only broadcasts
 * the energy, coin, cash and energy-value change events before hiding the panel.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections.Generic;
using QuabeRex;

/// <summary>
/// halloween 输掉游戏面板
/// </summary>
public class HalloweenLevelFailBox : PopupPanel {
	public Text title;
	public Text desc;
    public GameObject item;

    private CircusLevelLoseGetItem loseItem;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        this.title.text = LangConfig.Current.GetLangByKey("halloween.losePage.title");
        this.desc.text = LangConfig.Current.GetLangByKey("halloween.losePage.desc");

        // 发奖励
        int awardGroupIndex = (int)_popupPanelAnimInfo.data;
        // The panel data must be a boxed int. Config keys are one greater than that value, so
        // group 0 reads entry 1.
        List<SystemAwardItem> awardItems = HalloweenLevelLoseGetConfig.data[awardGroupIndex + 1].awards;
        for (int i = 0; i < awardItems.Count; i++)
        {
        	// Awards are granted at show time, so closing the panel without claiming still keeps
        	// them.
        	Singleton<GameManager>.Instance.User.GetAward(awardItems[i], GotPropSourceType.TastyCircusLevelFail);
    	}

        // 创建奖励项目
        CircusLevelFailBox.InitItemsPanel(awardItems, this.item);
    }

    /// <summary>
    /// Nothing is granted here. These events only let listeners refresh the values changed when the
    /// panel was shown.
    /// </summary>
    public void OnClaim()
    {
        // 刷新事件
        QuabeRex.EventManager.ExecuteEvent(TTEvent.OnHalloweenEnergyChange.ToString());
        QuabeRex.EventManager.ExecuteEvent(TTEvent.OnHalloweenCoinChange.ToString());

        QuabeRex.ModelBinder.OnPropChanged("UserCash", QuabeRex.Singleton<GameManager>.Instance.User.Cash);
        QuabeRex.ModelBinder.OnPropChanged("UserEnergy", QuabeRex.Singleton<GameManager>.Instance.User.EnergyStatus.Energy);

        PopupPanelManager.Current.HideHalloweenLevelFailBox(this, PopupPanelCloseType.OK);
    }
}
