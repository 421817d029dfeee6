using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the player to turn on notifications; closing runs the info's exit event (the map's next
/// auto box).
/// </summary>
public class NoticeBox : PopupPanel
{
    [SerializeField] private Text _descText;

    private NoticeBoxInfo info
    {
        get { return _popupPanelAnimInfo == null ? null : _popupPanelAnimInfo.data as NoticeBoxInfo; }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("notification.remind.desc");
    }

    public void OnOK()
    {
        QuabeRex.Singleton<NotificationManager>.Instance.RemindNotification();
        PopupPanelManager.Current.HideNotiPromptBox(this, info, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideNotiPromptBox(this, info, PopupPanelCloseType.Close);
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape()) return false;
        OnClose();
        return true;
    }
}
