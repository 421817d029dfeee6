/*
 * Fills the panel with one button per owned balloon skin and one per owned house skin. Picking a
 * button writes the picked id through BalloonModel's properties, which save the change and raise
 * the skin change event. Escape and a click on the overlay both close the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Picks the map balloon's and house's skins among the ones owned. Each template is a button with a
/// Text child; one copy is laid out per owned skin.
/// </summary>
public class BalloonSkinChangeBox : PopupPanel
{
    [SerializeField] private GameObject _balloonItem;
    [SerializeField] private GameObject _houseItem;

    private BalloonModel balloon
    {
        get { return QuabeRex.Singleton<GameManager>.Instance.User.Balloon; }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        Fill(_balloonItem, balloon.Balloons, true);
        Fill(_houseItem, balloon.Houses, false);
    }

    private void Fill(GameObject template, List<string> skins, bool isBalloon)
    {
        // The template itself stays hidden; only its copies, put beside it under the same parent,
        // are shown.
        template.SetActive(false);
        for (int i = 0; i < skins.Count; i++)
        {
            // Each pass copies the skin into its own local, so each button's listener keeps its
            // own skin.
            string skin = skins[i];
            GameObject go = Instantiate(template);
            go.transform.SetParent(template.transform.parent, false);
            go.SetActive(true);
            Text text = go.GetComponentInChildren<Text>();
            if (text != null) text.text = skin;
            Button button = go.GetComponent<Button>();
            if (button != null) button.onClick.AddListener(() => OnSelect(skin, isBalloon));
        }
    }

    public void OnSelect(string skin, bool isBalloon)
    {
        if (isBalloon) balloon.BalloonId = skin;
        else balloon.HouseId = skin;
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideBalloonSkinChangeBox(this, PopupPanelCloseType.Close);
    }

    public override bool CanEscape()
    {
        // If the base refuses the escape, the panel stays open; otherwise it closes and the escape
        // counts as handled.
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
