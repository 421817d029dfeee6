using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

/// <summary>
/// Shown on the map after a lost circus level: the consolation rewards for the level index that was
/// lost (from the circus "levelLoseGet" sheet) are granted when the box shows.
/// </summary>
public class CircusLevelFailBox : PopupPanel
{
    public Text title;
    public Text desc;
    public GameObject item;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        title.text = LangConfig.Current.GetLangByKey("tastyCircus.losePage.title");
        desc.text = LangConfig.Current.GetLangByKey("tastyCircus.losePage.desc");

        // The data is the 0-based level index; the sheet is keyed from 1.
        int levelIndex = (int)_popupPanelAnimInfo.data;
        CircusLevelLoseGetItem lose;
        List<SystemAwardItem> awards = CircusLevelLoseGetConfig.data.TryGetValue(levelIndex + 1, out lose) ? lose.awards : new List<SystemAwardItem>();
        for (int i = 0; i < awards.Count; i++)
        {
            Singleton<GameManager>.Instance.User.GetAward(awards[i], GotPropSourceType.TastyCircusLevelFail);
        }
        InitItemsPanel(awards, item);
    }

    /// <summary>
    /// Lays out one copy of the item template per award, beside the template, each with the award's
    /// icon and count; the template itself stays hidden.
    /// </summary>
    public static void InitItemsPanel(List<SystemAwardItem> awards, GameObject item)
    {
        item.SetActive(false);
        for (int i = 0; i < awards.Count; i++)
        {
            GameObject go = Instantiate(item);
            go.transform.SetParent(item.transform.parent, false);
            go.SetActive(true);
            Image icon = go.GetComponentInChildren<Image>();
            if (icon != null) icon.sprite = AssetUtility.GetSystemAwardSprite(awards[i]);
            Text num = go.GetComponentInChildren<Text>();
            if (num != null) num.text = "x" + awards[i].num;
        }
    }

    public void OnClaim()
    {
        EventManager.ExecuteEvent(TTEvent.OnTastyCircusEnergyChange.ToString());
        EventManager.ExecuteEvent(TTEvent.OnTastyCircusCoinChange.ToString());
        ModelBinder.OnPropChanged("UserCash", Singleton<GameManager>.Instance.User.Cash);
        ModelBinder.OnPropChanged("UserEnergy", Singleton<GameManager>.Instance.User.EnergyStatus.Energy);
        PopupPanelManager.Current.HideCircusLevelFailBox(this, PopupPanelCloseType.OK);
    }
}
