/*
 * Runs the flow that collects a player's email and grants the email bonus. A single instance
 * persists across scene loads. ShowMailPanel chooses a Facebook, device-mail or typed-input panel,
 * and the routes end in asking Facebook for permission, composing a mail, uploading a typed
 * address or rewarding directly. Flags stored through SetUserEmailInfo decide whether the entry
 * button shows and whether a Facebook user is rewarded at once.
 */
using UnityEngine;
using QuabeRex;
using System;
using System.Security.Cryptography;

/// <summary>
/// Holds the email state; all three flags start false until SetUserEmailInfo overwrites them.
/// </summary>
public class UserEmailModel
{
    public UserEmailModel()
    {
        HasGivenEmail = false;
        HasReceivedMailBonus = false;
        Succ = false;
    }

    public bool HasGivenEmail { get; set; }
    public bool HasReceivedMailBonus { get; set; }
    public bool Succ { get; set; }
}


public class EmailManager : MonoBehaviour {
    private enum MailPanelType
    {
        Facebook = 1,
        Auto = 2,
        Input = 3
    }

    void Awake()
    {
        // A later copy destroys its own GameObject and returns before touching _instance, so
        // Instance keeps the first one.
        if (EmailManager._instance != null && EmailManager._instance != this)
        {
            GameObject.Destroy(this.gameObject);
            return;
        }

        EmailManager._instance = this;
        GameObject.DontDestroyOnLoad(this.gameObject);

        // The model is created here, so members that read _userEmailModel expect Awake to have
        // run.
        _userEmailModel = new UserEmailModel();
    }

    public static EmailManager Instance
    {
        get { return EmailManager._instance; }
    }

    #region IOS
    /// <summary>
    /// Maps the mail composer result to a tracking action code. Saved and Failed share code 10,
    /// only Sent asks the server for the mail result, and any other string is tracked with 0.
    /// </summary>
    public void IosMessageCallBack(string result)
    {
        int action = 0;
        switch (result)
        {
            case "Cancelled":
                action = 9;
                break;
            case "Saved":
                action = 10;
                break;
            case "Failed":
                action = 10;
                break;
            case "Sent":
                action = 8;
                GameServerHelper.Instance.GetMailResult();
                break;
        }

        Debug.Log(result);
        Tracker.Instance.TrackAskForMail((int)MailSourceType.Manual, action);
    }
    #endregion

    #region FB

    public void AskForMailFB()
    {
        FacebookHelper.Instance.AskEmailPermission();
    }
    #endregion

    #region AUTO

    public void AskForMailAuto()
    {
        string title = string.Format("Subscribe email for {0}", "Tasty Treats");
        string content = "Please send rewards to this gameid: ";

        string extraInfo = GetIdInfo();

        UnityEmail.SendEmail(title, content + extraInfo, EMAIL_ADDRESS);
    }

    /// <summary>
    /// Priority is the IDFA id, then the Facebook id, then the IDFV id; an id of any other type
    /// with no Facebook id yields an empty string.
    /// </summary>
    private string GetIdInfo()
    {
        DeviceIDType type = Tracker.Instance.TrackId.type;
        string tempId = Tracker.Instance.TrackId.id;

        if (type == DeviceIDType.IDFA)
        {
            return tempId;
        }

        if (!string.IsNullOrEmpty(FacebookHelper.Instance.CurrFacebookId))
        {
            return FacebookHelper.Instance.CurrFacebookId;
        }

        if (type == DeviceIDType.IDFV)
        {
            return tempId;
        }

        return string.Empty;
    }
    #endregion

    #region INPUT  邮箱输入时返回true

    /// <summary>
    /// Invalid addresses return false with nothing tracked or uploaded.
    /// </summary>
    public bool AskForMailInput(string email)
    {
        if (UnityEmail.IsValidEmail(email))
        {
            Tracker.Instance.TrackAskForMail((int)MailSourceType.Manual, (int)MailActionType.Send);
            GameServerHelper.Instance.UploadInputMail(email);
            return true;
        }
        return false;
    }
    #endregion

    #region SWITCH_UI

    public void SwitchUIEmailButton(bool active)
    {
        if (UIEmailBonusEntry.current != null)
        {
            UIEmailBonusEntry.current.ShowEntry(active);
        }
    }

    #endregion SWITCH_UI_END

    public bool ShouldShowEmailPanelAfterLevelFinished(int levelId)
    {
        if (Array.IndexOf(CommonConfig.MailAskArray, levelId) != -1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// After success, the entry stays visible until the bonus has been claimed.
    /// </summary>
    public bool ShouldShowUIEntry()
    {
        if (_userEmailModel.Succ && !_userEmailModel.HasReceivedMailBonus)
        {
            return true;
        }
        return false;
    }

    public void SetUserEmailInfo(bool succ, bool gotEmail, bool gotBonus)
    {
        _userEmailModel.Succ = succ;
        _userEmailModel.HasGivenEmail = gotEmail;
        _userEmailModel.HasReceivedMailBonus = gotBonus;
    }
    #region PANEL

    public void ShowMailPanel()
    {
        if (!GameManager.Instance.isMapScene())
        {
            Debug.LogWarning("not in map scene!");
            return;
        }

        MailPanelType mailType = GetCorrectPanelToShow();

        if (mailType == MailPanelType.Facebook)
        {
            // A logged-in user who already gave an email but has not yet received the bonus is
            // rewarded directly instead of being asked again.
            if (_userEmailModel.Succ && _userEmailModel.HasGivenEmail && !_userEmailModel.HasReceivedMailBonus)
            {
                GiveMailBonusReward((int)MailSourceType.Facebook, (int)MailActionType.Reward);
            }
            else
            {
                PopupPanelManager.Current.ShowAskForEmailFB();
            }
        }
        else if (mailType == MailPanelType.Auto)
        {
            PopupPanelManager.Current.ShowAskForEmailAuto();
        }
        else if (mailType == MailPanelType.Input)
        {
            PopupPanelManager.Current.ShowAskForEmailInput();
        }
    }

    public void ShowFailedToGetEmailPanel()
    {
        AlertInfo alertInfo = new AlertInfo();

        alertInfo.content = LangConfig.Current.GetLangByKey("FailedToGetFacebookEmail");

        PopupPanelManager.Current.ShowAlert(PopupPanelType.FailedToGetEmail, alertInfo);

        // Turns the entry button back on after the failure alert.
        SwitchUIEmailButton(true);
    }

    /// <summary>
    /// A Facebook login takes precedence over device mail, which takes precedence over typed input.
    /// </summary>
    private MailPanelType GetCorrectPanelToShow()
    {
        if (FacebookHelper.Instance.IsLoggedIn)
        {
            return MailPanelType.Facebook;
        }

        if (UnityEmail.CanSendEmail())
        {
            return MailPanelType.Auto;
        }

        return MailPanelType.Input;
    }

    #endregion

    #region GetReward
    public void GiveMailBonusReward(int facebook, int trackAction)
    {
        // Cash is granted and the flag is set before the scene check inside ShowRewardPanel, so
        // outside the map scene the reward still lands with no panel shown. The facebook parameter
        // is forwarded as the tracker's source value.
        int mailRewardDiamondNumber = CommonConfig.MailRewardDamiondsCount;

        GameManager.Instance.User.AddCash(mailRewardDiamondNumber, true, GotCashSourceType.EmailBonus);
        _userEmailModel.HasReceivedMailBonus = true;

        SwitchUIEmailButton(false);

        ShowRewardPanel();

        Tracker.Instance.TrackAskForMail(facebook, trackAction);
    }
    public void ShowRewardPanel()
    {
        if (!GameManager.Instance.isMapScene())
        {
            Debug.LogWarning("not in map scene!");
            return;
        }
        PopupPanelManager.Current.ShowMailReward();
    }
    #endregion
    private const string EMAIL_ADDRESS = "rewards@game-studio.example";

    private static EmailManager _instance = null;

    private bool _autoShowEmailPanel;

    public bool NeedAutoShowPanel
    {
        get { return _autoShowEmailPanel; }
        set
        {
            _autoShowEmailPanel = value;
        }
    }

    private UserEmailModel _userEmailModel;

}
