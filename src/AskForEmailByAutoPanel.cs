using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the player to send a prepared e-mail with the game id.
/// </summary>
public class AskForEmailByAutoPanel : PopupPanel
{
    [SerializeField] private Text _descText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("askForEmail.auto.desc");
    }

    public void OnOK()
    {
        EmailManager.Instance.AskForMailAuto();
        PopupPanelManager.Current.HideAskForEmailAuto(this, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideAskForEmailAuto(this, PopupPanelCloseType.Close);
    }
}
