/*
 * Confirmation popup for skipping a quest. The caller sets the static sureSkip callback before
 * showing the box, and OnYes invokes it with true. Every close path clears the callback, so a
 * later box cannot call a stale handler. Declining, escaping or destroying the box never invokes
 * it.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class SkipQuestBox : PopupPanel {

    /// <summary>
    /// Static, so it is shared by all instances. It is cleared on close and on destroy, so it must
    /// be set again for each showing.
    /// </summary>
    public static Action<bool> sureSkip = null;
    public Text title;
    public Button yesButton;
    public Button noButton;
    public Text yesText;
    public Text noText;
    public Text coreText;
	protected override void Awake () 
    {
        base.Awake();
	}

    protected override void OnDestroy()
    {
        sureSkip = null;
        base.OnDestroy();
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        skip = false;
        LangConfig lang = LangConfig.Current;
        title.text = lang.GetLangByKey("quest.DialogSkipTitle");
        yesText.text = lang.GetLangByKey("common.ok");
        noText.text = lang.GetLangByKey("common.notNow");
        coreText.text = lang.GetLangByKey("quest.DialogSkipContent");
    }

    private bool skip = false;
    public void OnYes()
    {
        skip = true;
        if (sureSkip != null)
        {
            sureSkip(true); 
        }
        OnClose();
    }

    public void OnClose()
    {
        sureSkip = null;
        PopupPanelManager.Current.HideSkipQuestBox(this, PopupPanelCloseType.Close);
    }

    /// <summary>
    /// Escape closes the box the same way as declining, but only when the base allows escaping.
    /// </summary>
    public override bool CanEscape()
    {
        if(!base.CanEscape())
        {
            return false;
        }

        OnClose();
        return true;
    }
}
