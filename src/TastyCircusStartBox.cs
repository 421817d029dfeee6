/*
 * Shows the circus event's remaining time in a popup. The time is drawn when the box opens and
 * then about once a second from TastyCircusManager's Countdown. Escape, an overlay tap, the close
 * button, the OK button and a countdown that reaches zero all mark the box as shown today, then
 * ask PopupPanelManager to hide it. OK first turns the circus UI on in the map.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The circus event's daily start box: the time left, and a button into the circus screen.
/// </summary>
public class TastyCircusStartBox : PopupPanel
{
    [SerializeField]
    private Text _coldDownText;
    [SerializeField]
    private Text _descText;
    [SerializeField]
    private Text _btnText;

    /// <summary>
    /// Starting at a full second makes the first Update redraw at once. Resetting to 0 after each
    /// redraw drops any overshoot, so a long frame gives a single redraw.
    /// </summary>
    private float _lastTime = 1f;

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        // Escape counts as closing, so the shown-today flag is still set.
        OnClose();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("tastyCircus.startPage.desc");
        _btnText.text = LangConfig.Current.GetLangByKey("tastyCircus.openPage.button");
        UpdateView();
    }

    void Update()
    {
        _lastTime += Time.deltaTime;
        if (_lastTime >= 1f)
        {
            _lastTime = 0f;
            UpdateView();
        }
    }

    void UpdateView()
    {
        int countdown = QuabeRex.Singleton<TastyCircusManager>.Instance.Countdown;
        // The box closes itself once the event has ended.
        if (countdown <= 0)
        {
            OnClose();
            return;
        }
        _coldDownText.text = QuabeRex.Utils.TimeUtil.FormatTime(countdown);
    }

    public void OnClose()
    {
        QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.HasShowStartBoxToday = true;
        PopupPanelManager.Current.HideTastyCircusStartBox(this, PopupPanelCloseType.Close);
    }

    public void OnClickOK()
    {
        QuabeRex.Singleton<GameManager>.Instance.User.TastyCircus.HasShowStartBoxToday = true;
        MapController.current.SetTastyCircusUIActive(true, false);
        PopupPanelManager.Current.HideTastyCircusStartBox(this, PopupPanelCloseType.OK);
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClose();
    }
}
