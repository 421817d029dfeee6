using UnityEngine.UI;

/// <summary>
/// The shared alert box ("Popup/Alert_Ok"): shows the AlertInfo's content; its ensure, cancel
/// and close buttons (and the back key, through escapeEvent) close it and call the matching
/// action.
/// </summary>
public class Alert : PopupPanel
{
    public Text contentText;
    public Button ensureButton;
    public Button cancelButton;
    public Button closeButton;

    private AlertInfo _info;

    protected override void Awake()
    {
        base.Awake();
        if (ensureButton != null)
        {
            ensureButton.onClick.AddListener(OnEnsureClick);
        }
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(OnCancelClick);
        }
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(OnCloseClick);
        }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _info = _popupPanelAnimInfo != null ? _popupPanelAnimInfo.data as AlertInfo : null;
        if (contentText != null)
        {
            contentText.text = _info != null ? _info.content : string.Empty;
        }
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        Close(PopupPanelCloseType.Close, _info != null ? _info.escapeEvent : null);
        return true;
    }

    public void OnEnsureClick()
    {
        Close(PopupPanelCloseType.OK, _info != null ? _info.onEnsure : null);
    }

    public void OnCancelClick()
    {
        Close(PopupPanelCloseType.Close, _info != null ? _info.onCancel : null);
    }

    public void OnCloseClick()
    {
        Close(PopupPanelCloseType.Close, _info != null ? _info.onClose : null);
    }

    /// <summary>Hides the box first, so an action that opens another alert finds this one closed.</summary>
    private void Close(PopupPanelCloseType closeType, System.Action action)
    {
        PopupPanelManager.Current.HideAlert(this, _popupPanelAnimInfo.trackV1, closeType);
        if (action != null)
        {
            action();
        }
    }
}
