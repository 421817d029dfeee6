/*
 * Runs a Facebook popup with three views, one for each FacebookConnectAwardBoxType carried in
 * FacebookConnectAwardBoxInfo: connect, award and got. The info arrives as
 * _popupPanelAnimInfo.data when the show effect starts and is stored in _info, so the button
 * handlers depend on OnShowEffectStart having run first. The connect button starts a Facebook
 * login and hides the box with OK. Closing the award view grants the diamond award before hiding
 * with OK. The other views hide with Close, and escape goes through the same OnClose path.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Payload handed to the popup manager when the box is shown; type picks the view, and the whole
/// object, exit callback and parameter included, is passed back to HideFacebookConnectAwardBox.
/// </summary>
public class FacebookConnectAwardBoxInfo
{
    public object parameter;
    public OnExitEvent exitEvent;
    public FacebookConnectAwardBoxType type;

    /// <summary>
    /// Only the type is required; the exit callback and its parameter default to null.
    /// </summary>
    public FacebookConnectAwardBoxInfo(FacebookConnectAwardBoxType type_, OnExitEvent eEvent = null, object parameter_ = null)
    {
        type = type_;
        parameter = parameter_;
        exitEvent = eEvent;
    }

    /// <summary>
    /// Callback type for exitEvent; it receives the stored parameter and returns a bool.
    /// </summary>
    public delegate bool OnExitEvent(object parameter);
}

public class FacebookConnectAwardBox : PopupPanel
{
    public Text title;

    public GameObject connectView;
    public GameObject awardView;
    public GameObject gotView;

    public Text connectAwardText;
    public Text connectText;
    public Text awardText;
    public Text gotText;
    public Text gotOKText;
    public Text fbConnectText;
    public Text fbClaimText;

    #region PopupPanel
    private FacebookConnectAwardBoxInfo _info;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // A payload of any other class throws InvalidCastException here, and a null payload leaves
        // _info null so the next line throws.
        _info = (FacebookConnectAwardBoxInfo)_popupPanelAnimInfo.data;

        // Each SetActive compares against a different type value, so for any defined type exactly
        // one view is active.
        connectView.SetActive(_info.type == FacebookConnectAwardBoxType.connect);
        awardView.SetActive(_info.type == FacebookConnectAwardBoxType.award);
        gotView.SetActive(_info.type == FacebookConnectAwardBoxType.got);

        var langConfig = LangConfig.Current;
        if (_info.type == FacebookConnectAwardBoxType.connect)
        {
            title.text = langConfig.GetLangByKey("facebook.title.connect");
            // Shows the configured diamond amount with a leading plus; a config value of 50 gives
            // "+50".
            connectAwardText.text = string.Format("+{0}", CommonConfig.facebookConnectBoxDiamondAward);
            connectText.text = langConfig.GetLangByKey("facebook.text.connect");
        }
        else if (_info.type == FacebookConnectAwardBoxType.award)
        {
            title.text = langConfig.GetLangByKey("facebook.title.award");
            awardText.text = langConfig.GetLangByKey("facebook.text.award");
        }
        else if (_info.type == FacebookConnectAwardBoxType.got)
        {
            title.text = langConfig.GetLangByKey("facebook.title.got");
            gotText.text = langConfig.GetLangByKey("facebook.text.got");
        }
		// These button labels are filled for every type, including the views that are hidden.
		gotOKText.text = langConfig.GetLangByKey("common.ok");
        fbClaimText.text = LangConfig.Current.GetLangByKey("common.claim");
        fbConnectText.text = LangConfig.Current.GetLangByKey("social.facebook.connect");
    }

    //---------------------------------------------------
    //OnEscape
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        // Escape behaves like the close button, so pressing it on the award view still grants the
        // award.
        OnClose();
        return true;
    }

    #endregion

    public void OnFacebook()
    {
        // The login request is sent first and the box hides with OK right away, without waiting
        // for the login result.
        FacebookHelper.Instance.LogIn(FacebookLoginSourceType.FacebookConnectAwardBox);
        PopupPanelManager.Current.HideFacebookConnectAwardBox(this, _info, PopupPanelCloseType.OK);
    }

    public void OnClose()
    {
        // Only the award type pays out. It marks the first connect gift as taken, adds the same
        // diamond amount the connect view advertises, plays a diamond fly effect from the box
        // position and hides with OK.
        if (_info.type == FacebookConnectAwardBoxType.award)  //if it was showed,then get the award
        {
            var user = QuabeRex.Singleton<GameManager>.Instance.User;
            user.Got1stFbConnGift = true;
            user.AddCash(CommonConfig.facebookConnectBoxDiamondAward, true, GotCashSourceType.FacebookConnect, true);
            FlyPropsManager.current.FlyProps(SysteItemType.Diamond, 0, transform.position, 10, 3f);
            PopupPanelManager.Current.HideFacebookConnectAwardBox(this, _info, PopupPanelCloseType.OK);
        }
        else
        {
            // The connect and got views hide with Close, unlike the OK used by the login and award
            // paths.
            PopupPanelManager.Current.HideFacebookConnectAwardBox(this, _info, PopupPanelCloseType.Close);
        }
    }
}
