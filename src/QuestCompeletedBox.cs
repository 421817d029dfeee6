/*
 * Popup shown when quests are completed. On show it stores a whole-day stamp and fills its
 * localized texts. Claim closes it and switches the side bar to the quest view, and the escape key
 * closes it.
 */
using QuabeRex;
using System;
using UnityEngine;
using UnityEngine.UI;

//任务完成
public class QuestCompeletedBox : PopupPanel
{
    public Button close;
    public Text title;
    public Text coreText;
    public Text buttonText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // Ticks from DateTime.Now turned into a TimeSpan gives local days since year 1. The int
        // cast truncates it, so the stored stamp only changes at local midnight.
        GameManager.Instance.User.Quest.lastCompletedBoxShowDayTime = (int)new TimeSpan(System.DateTime.Now.Ticks).TotalDays;
        LangConfig local = LangConfig.Current;
        title.text = local.GetLangByKey("quest.DialogCompletedTitle");
        coreText.text = local.GetLangByKey("quest.DailogCompletedContent");
        buttonText.text = local.GetLangByKey("common.claim");
    }

    //点击立即领奖
    public void Claim()
    {
        // The box is handed back to the popup manager before the side bar changes view.
        OnClose();
        SideBar sideBar = FindObjectOfType<SideBar>();
        sideBar.SetSideBarStatus(SideBarStatus.Quest);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideQuestCompletedBox(this, PopupPanelCloseType.Close);
    }
    //escape返回键的处理
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        OnClose();
        return true;
    }
}
