/*
 * The daily start popup shows the time left in the event and refreshes it about once a second from
 * Update. When the countdown reaches zero, the box closes itself. Every way out marks
 * TodayFirstEnter false; ChristmasManager sets it back to true at the start of each new day. OK
 * also opens the Christmas screen.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Christmas event's daily start box: the time left, and a button into the Christmas screen.
/// </summary>
public class ChristmasStartBox : PopupPanel
{
    [SerializeField] private Text _coldDownText;
    [SerializeField] private Text _descText;
    [SerializeField] private Text _btnText;

    /// <summary>
    /// Starts at 1 so the first Update refreshes at once; after each refresh it counts up from 0
    /// again.
    /// </summary>
    private float _lastTime = 1f;

    public override bool CanEscape()
    {
        if (!base.CanEscape()) return false;
        OnClose();
        return true;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _descText.text = LangConfig.Current.GetLangByKey("christmas.startPage.desc");
        _btnText.text = LangConfig.Current.GetLangByKey("christmas.startPage.button");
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
        int countdown = QuabeRex.Singleton<ChristmasManager>.Instance.Countdown;
        // An ended event closes the box instead of showing a zero time.
        if (countdown <= 0)
        {
            OnClose();
            return;
        }
        _coldDownText.text = QuabeRex.Utils.TimeUtil.FormatTime(countdown);
    }

    private void Seen()
    {
        QuabeRex.Singleton<GameManager>.Instance.User.GetDataModel<ChristmasDataModel>().TodayFirstEnter = false;
    }

    public void OnClose()
    {
        Seen();
        PopupPanelManager.Current.HideChristmasStartBox(this, PopupPanelCloseType.Close);
    }

    public void OnClickOK()
    {
        Seen();
        // The Christmas screen is opened before the box hides.
        MapController.current.SetChristmasUIActive(true);
        PopupPanelManager.Current.HideChristmasStartBox(this, PopupPanelCloseType.OK);
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClose();
    }
}
