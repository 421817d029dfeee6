using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks the player to type an e-mail address; an invalid one keeps the panel open with a tip.
/// </summary>
public class AskForEmailByInputPanel : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private InputField _input;
    [SerializeField] private Text _tipText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("askForEmail.input.desc");
        _tipText.gameObject.SetActive(false);
    }

    public void OnOK()
    {
        if (EmailManager.Instance.AskForMailInput(_input.text))
        {
            PopupPanelManager.Current.HideAskForEmailInput(this, PopupPanelCloseType.OK);
        }
        else
        {
            _tipText.text = LangConfig.Current.GetLangByKey("askForEmail.input.invalid");
            _tipText.gameObject.SetActive(true);
        }
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideAskForEmailInput(this, PopupPanelCloseType.Close);
    }
}
