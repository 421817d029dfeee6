/*
 * Left-side icon entry that opens the Facebook like box, reachable through the static Current that
 * Awake sets. NeedShow combines every condition for showing it, and both Awake and UpdateView
 * toggle the content from that value. TryAutoShowLikePanel opens the box at most once per user by
 * storing a flag on the user, while OnClick opens it on demand. Each path sends a different
 * tracking value.
 */
using UnityEngine;
using UnityEngine.UI;

public class FacebookLikeEntry : LeftIconEntry
{
    #region Static
    private static FacebookLikeEntry _current = null;
    public static FacebookLikeEntry Current
    {
        get
        {
            return _current;
        }
    }
    #endregion

    [SerializeField]
    private GameObject _content;

    [SerializeField]
    private Text _iconText;

    /// <summary>
    /// Static, so the first-visible tracking event is sent once per app run rather than once per
    /// instance.
    /// </summary>
    private static bool _isShown = false; //显示过，第二次不显示

    private void Awake()
    {
        _current = this;

        _content.SetActive(NeedShow);

        _iconText.text = LangConfig.Current.GetLangByKey("facebookLikeIcon.title");
    }

    private void OnDestory()
    {
        _current = null;
    }

    public bool NeedShow
    {
        get
        {
            // Every condition must hold: social features on, server sync done, network reachable,
            // the function open for the user, not yet liked, the Facebook helper active, and the
            // user's highest level at or above the configured enable level.
            if (CommonConfig.socialAble &&
                GameServerHelper.HadSyncByServer &&
                UnityEngine.Application.internetReachability != NetworkReachability.NotReachable &&
                QuabeRex.Singleton<GameManager>.Instance.User.FunctionStatus.IsOpen(FunctionType.FacekBookLike) &&
                !QuabeRex.Singleton<GameManager>.Instance.User.IsFacebookLiked &&
                FacebookHelper.Instance.Active &&
                QuabeRex.Singleton<GameManager>.Instance.User.CurrMaxLevel >= CommonConfig.facebookLikeEnableLevel)
            {
                return true;
            }

            return false;
        }
    }

    private void ShowLikePanel()
    {
        PopupPanelManager.Current.ShowFacebookLikeBox(FacebookLikeBoxType.like);
    }

    #region Public
    public bool TryAutoShowLikePanel()
    {
        // The flag is set before the box is shown, so each user gets at most one automatic show
        // and later calls return false.
        if (NeedShow && !QuabeRex.Singleton<GameManager>.Instance.User.IsAutoShownFacebookLikeBox)
        {
            QuabeRex.Singleton<GameManager>.Instance.User.IsAutoShownFacebookLikeBox = true;
            ShowLikePanel();

            Tracker.Instance.FacebookLike("2", 1);

            return true;
        }

        return false;
    }
    #endregion

    public void Show(bool isShow)
    {
        _content.gameObject.SetActive(isShow);
    }

    public void OnClick()
    {
        ShowLikePanel();

        Tracker.Instance.FacebookLike("2", 2);
    }

    public void UpdateView(int visibleNum)
    {
        var needShow = NeedShow;

        _content.SetActive(needShow);

        // Tracks only the first time the entry becomes visible in this run; calls while it is
        // hidden do not use up the one event.
        if (!_isShown && needShow)//检查是否满足条件
        {
            _isShown = true;
            Tracker.Instance.FacebookLike("1", null);
        }
    }
}
