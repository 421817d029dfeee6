/*
 * Offers a retry after failing an instance zone level, showing the progress bar at the failed
 * level with an X mark. Retry sets the level to show automatically, while close just hides the
 * panel.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class InstanceLevelFailPanel : PopupPanel
{
    public Text title;
    public Text desc;

    public GameObject playButton;
    public InstanceUIProgressBar progressBar;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LangConfig lang = LangConfig.Current;

        playButton.GetComponentInChildren<Text>().text = lang.GetLangByKey("common.tryagain");
        title.text = lang.GetLangByKey("FiveLevelTryAgain.title");
        desc.text = lang.GetLangByKey("FiveLevelTryAgain.desc");

        UpdateProgress();
    }

    void UpdateProgress()
    {
        // Converts the game's current level number into the zone's own level index before driving
        // the bar.
        int logicLevel = Singleton<InstanceZoneActivityHelper>.Instance.GetLogicLevel(Singleton<GameManager>.Instance.currLevel);
        progressBar.UpdateBar(logicLevel);
        progressBar.UpdateButtonDisplay(logicLevel);
        progressBar.MarkX(logicLevel);
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        OnClose();
        return true;
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideInstanceTryAgainBox(this, PopupPanelCloseType.Close);
    }

    public void OnConfirm()
    {
        // For example, CurMaxLevel 2 sets AutoShowLevel to 3 before the panel hides with OK.
        Singleton<InstanceZoneActivityHelper>.Instance.AutoShowLevel = Singleton<GameManager>.Instance.User.LpaStatus.CurMaxLevel + 1;
        PopupPanelManager.Current.HideInstanceTryAgainBox(this, PopupPanelCloseType.OK);
    }
}
