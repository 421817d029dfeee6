/*
 * Prompt offering a newer app build. The link comes from the popup's data as the show effect
 * starts, so that data must be non-null.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpdateTipsBox : PopupPanel
{
    public Text title;
    public Text desc;
    public Text confirm;
    string url;

    protected override void OnShowEffectStart()
    {    
        base.OnShowEffectStart();
        url =  _popupPanelAnimInfo.data.ToString();
        title.text = LangConfig.Current.GetLangByKey("newversion.notice.title");
        desc.text = LangConfig.Current.GetLangByKey("newversion.notice.desc");
        confirm.text = LangConfig.Current.GetLangByKey("newversion.notice.button");
    }

    /// <summary>
    /// Opens the stored link and closes with OK. OnClose closes with Close without opening
    /// anything.
    /// </summary>
    public void OnConfirm()
    {
        Application.OpenURL(url);
        PopupPanelManager.Current.HideUpdateTipsBox(this, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideUpdateTipsBox(this, PopupPanelCloseType.Close);
    }

}
