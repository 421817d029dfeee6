/*
 * Fills its text from the language config when the show effect starts; the close button, Escape
 * and a click on the overlay all hide it through the popup manager as an OK close.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tells the player, once, that holding the map balloon changes its skins.
/// </summary>
public class BallSkinChangeGuideBox : PopupPanel
{
    [SerializeField] private Text _descText;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("balloonSkin.guide.desc");
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideSkinChangeGuideBox(this, PopupPanelCloseType.OK);
    }

    public override bool CanEscape()
    {
        // When the base refuses Escape the panel stays open; otherwise it closes and true reports
        // the key as handled.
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
