using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks a Facebook player for the e-mail address through Facebook's e-mail permission.
/// </summary>
public class AskForEmailByFaceBookPanel : PopupPanel
{
    [SerializeField] private Text _descText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("askForEmail.facebook.desc");
    }

    public void OnOK()
    {
        EmailManager.Instance.AskForMailFB();
        PopupPanelManager.Current.HideAskForEmailFB(this, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideAskForEmailFB(this, PopupPanelCloseType.Close);
    }
}
