/*
 * Shows the result of a Facebook login, or asks how to log out, based on the
 * FacebookLoginLogoutType passed as popup data. Login types share one view with a success or
 * failure sub-view, and the logout type uses a second view. The logout view offers two choices:
 * one only logs out, and the other also queues the current user for offline server sync and resets
 * the user. Each choice tells the manager which one was made by passing a FacebookLogoutType name
 * as a string.
 */
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;

public class FacebookLoginLogoutBox : PopupPanel
{
    public GameObject loginView;

    public GameObject logoutView;

    #region LoginView
    public Text title;
    public GameObject loginSuccView;
    public GameObject loginFailedView;
    public Text loginText;

    #endregion

    #region LogoutView

    public Text logoutText;

    #endregion

    public Text okText;
    public Text yesText;

    private FacebookLoginLogoutType _type;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _type = (FacebookLoginLogoutType)_popupPanelAnimInfo.data;
        // Any type other than logout is treated as a login result, and any login type other than
        // loginSucc shows the failure view.
        if (_type == FacebookLoginLogoutType.logout)
        {
            loginView.SetActive(false);
            logoutView.SetActive(true);

            title.text = LangConfig.Current.GetLangByKey("facebookLoginLogout.title.logout");
            logoutText.text =LangConfig.Current.GetLangByKey("facebookLoginLogout.text.logout");
        }
        else
        {
            loginView.SetActive(true);
            logoutView.SetActive(false);

            title.text = LangConfig.Current.GetLangByKey("facebookLoginLogout.title.login");

            if (_type == FacebookLoginLogoutType.loginSucc)
            {
                loginSuccView.SetActive(true);
                loginFailedView.SetActive(false);
                loginText.text = LangConfig.Current.GetLangByKey("facebookLoginLogout.text.loginSucc");
            }
            else
            {
                loginSuccView.SetActive(false);
                loginFailedView.SetActive(true);
                loginText.text = LangConfig.Current.GetLangByKey("facebookLoginLogout.text.loginFailed");
            }
        }

        // okText goes through Unity's null test, so the box works when that label is unassigned;
        // yesText gets no such check.
        if (okText)
            okText.text = LangConfig.Current.GetLangByKey("common.ok");
        yesText.text = LangConfig.Current.GetLangByKey("common.ok");
    }

    //---------------------------------------------------
    //OnEscape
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
        // Close and the login OK button both hide with Close and an empty string, because there is
        // no logout choice to report.
        PopupPanelManager.Current.HideFacebookLoginLogoutBox(this, _type, PopupPanelCloseType.Close, string.Empty);
    }

    public void OnLoginOK()
    {
        PopupPanelManager.Current.HideFacebookLoginLogoutBox(this, _type, PopupPanelCloseType.Close, string.Empty);
    }

    public void OnLogoutNo()
    {
        FacebookHelper.Instance.LogOut();

        var user = QuabeRex.Singleton<GameManager>.Instance.User;
        // Order matters: the user is queued for offline sync before Reset is called on it.
        GameServerHelper.Instance.AddOfflineSyncUser(user);
        user.Reset();

        // Passes the Delete choice by name, through ToString, as the extra argument; OnLogoutYes
        // passes Save the same way.
        PopupPanelManager.Current.HideFacebookLoginLogoutBox(this, _type, PopupPanelCloseType.OK, FacebookLogoutType.Delete.ToString());
    }

    public void OnLogoutYes()
    {
        FacebookHelper.Instance.LogOut();
        PopupPanelManager.Current.HideFacebookLoginLogoutBox(this, _type, PopupPanelCloseType.OK, FacebookLogoutType.Save.ToString());
    }

}
