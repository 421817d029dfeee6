/*
 * Side-bar tab for the message panel that counts accept results from message-item clicks and
 * reports them to the tracker each time the panel is updated.
 */
using QuabeRex.Utils;

public class UIMessageEntry : SideBarTab
{
    private int _acceptCount = 0;
    private bool _isAcceptFail = false;

    private void Awake ()
    {
        base.Awake ();
        // The tab is hidden when social features are off, but it still registers for click events.
        gameObject.SetActive(CommonConfig.socialAble);
        QuabeRex.EventManager.RegisterEvent<bool>(TTEvent.OnClickMsgItem.ToString(), OnClickMsgItem);
    }

    private void OnDestroy()
    {
        QuabeRex.EventManager.UnregisterEvent<bool>(TTEvent.OnClickMsgItem.ToString(), OnClickMsgItem);
    }

    private void OnClickMsgItem(bool acceptSucc)
    {
        if (acceptSucc)
        {
            _acceptCount++;
        }
        else
        {
            _isAcceptFail = true;
        }
    }

    /// <summary>
    /// Selecting reports "0" and the notice count. Deselecting reports "1", the count, the accepts
    /// since the last update, and "1" if any accept failed, else "2". Both counters reset after
    /// either report.
    /// </summary>
    protected override void UpdatePanel(bool selected)
    {
        base.UpdatePanel(selected);
        if (selected)
        {
            Tracker.Instance.TrackMessageCenter(new string[] { "0", panelView.NoticeCount().ToString() });
        }
        else
        {
            Tracker.Instance.TrackMessageCenter(new string[] { "1", panelView.NoticeCount().ToString(), _acceptCount.ToString(), _isAcceptFail ? "1" : "2" });
        }
        _acceptCount = 0;
        _isAcceptFail = false;
    }
}
