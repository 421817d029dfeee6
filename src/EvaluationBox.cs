/*
 * A rating prompt that fills its texts when shown and logs a tracking event for each outcome.
 * Closing or Escape hides it; confirming hides it and opens an external page through
 * Application.OpenURL. ShouldAutoShowEvaluationBox decides from the level number alone whether the
 * prompt appears automatically.
 */
using UnityEngine;
using UnityEngine.UI;

public class EvaluationBox : PopupPanel
{
    [SerializeField]
    private Text header;
    [SerializeField]
    private Text content;

    public Button okButton;

    private const int LEVEL_INTERVAL = 30;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LangConfig _lang = LangConfig.Current;
        okButton.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("common.ok");

        header.text = _lang.GetLangByKey("evaluation.header");
        content.text = _lang.GetLangByKey("evaluation.content");
        Tracker.Instance.TrackEvaluation(TrackEvaluationModule.FinishFourLevels);
    }


    /// <summary>
    /// From level 121 upward, it fires every 30 levels on levels with remainder 1, such as 121, 151
    /// and 181. Below 121, only levels 24 and 76 qualify.
    /// </summary>
    public static bool ShouldAutoShowEvaluationBox(int level)
    {
        if (level >= 121)
        {
            if (level % LEVEL_INTERVAL == 1)
            {
                return true;
            }
        }
        else if (level == 24|| level == 76)
        {
            return true;
        }

        return false;
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;

        OnClose();
        return true;
    }

    public void OnClose()
    {
        Tracker.Instance.TrackEvaluation(TrackEvaluationModule.NoOrLaterEvaluate);
        PopupPanelManager.Current.HideEvaluationBox(this);
    }

    public void OnConfirm()
    {
        Tracker.Instance.TrackEvaluation(TrackEvaluationModule.EvaluateClick);
        PopupPanelManager.Current.HideEvaluationBox(this);
        GoToEvaluationPage();
    }

    private void GoToEvaluationPage()
    {
        Application.OpenURL("http://download.puzzle-game.example/game/update");
    }
}
