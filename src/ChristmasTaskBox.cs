/*
 * A popup for the next Christmas level. MaxLevel serves as the 0-based index into the level sheet.
 * Once every level is passed, Get returns null: the story then shows the all-passed text, the play
 * button is hidden and the reward row is empty. Play hides the box and hands over to
 * ChristmasManager.PlayLevel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The next Christmas level: its number, story and reward, and a button that plays it for a bell.
/// </summary>
public class ChristmasTaskBox : PopupPanel
{
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _storyText;
    [SerializeField] private Text _playText;
    [SerializeField] private Button _playButton;
    [SerializeField] private GameObject _awardItem;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        int index = QuabeRex.Singleton<GameManager>.Instance.User.GetDataModel<ChristmasDataModel>().MaxLevel;
        ChristmasLevelConfigItem item = ChristmasLevelConfig.Instance.Get(index);
        // Example: MaxLevel 2 shows level 3 and uses the third sheet row.
        _titleText.text = LangConfig.Current.GetLangByKeyFormat("christmas.task.title", index + 1);
        _storyText.text = item == null ? LangConfig.Current.GetLangByKey("christmas.task.allPassed") : LangConfig.Current.GetLangByKey(item.story);
        _playText.text = LangConfig.Current.GetLangByKey("christmas.task.play");
        _playButton.gameObject.SetActive(item != null);
        CircusLevelFailBox.InitItemsPanel(item == null ? new List<SystemAwardItem>() : item.reward, _awardItem);
    }

    public void OnPlay()
    {
        // The box hides first. PlayLevel may then open the bell shop when no bell is left, or do
        // nothing when the event is closed.
        PopupPanelManager.Current.HideChristmasTaskBox(this, PopupPanelCloseType.OK);
        QuabeRex.Singleton<ChristmasManager>.Instance.PlayLevel();
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideChristmasTaskBox(this, PopupPanelCloseType.Close);
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClose();
    }
}
