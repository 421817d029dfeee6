/*
 * Fills the start dialog from the user's monopoly model as it appears, recording its popup time;
 * OK hides it and then turns on the map's monopoly UI, while close, escape and overlay clicks only
 * hide it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The monopoly event's daily box: the dice left and a button onto the board.
/// </summary>
public class MonopolyStartBox : PopupPanel
{
    [SerializeField] private Text _descText;
    [SerializeField] private Text _diceText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        MonopolyDataModel model = QuabeRex.Singleton<GameManager>.Instance.User.monopolyModel;
        // Shown at most once a day.
        model.UpdatePopupBoxTime();
        _descText.text = LangConfig.Current.GetLangByKey("monopoly.startPage.desc");
        _diceText.text = model.GetHP().ToString();
    }

    public void OnClickOK()
    {
        PopupPanelManager.Current.HideMonopolyStartBox(this, PopupPanelCloseType.OK);
        MapController.current.SetMonopolyUIActive(true, true);
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideMonopolyStartBox(this, PopupPanelCloseType.Close);
    }

    public override bool CanEscape()
    {
        // Escape closes the box only when the base panel allows escaping; returning true reports
        // that the escape was handled.
        if (!base.CanEscape()) return false;
        OnClose();
        return true;
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClose();
    }
}
