/*
 * Drives the mail entry icon. The icon appears once the server's mail state says it should, and
 * the mail panel is flagged to open automatically once per process and again after qualifying
 * level wins. Start hides the icon and queries the server, and RequestCallBack decides the rest.
 */
using DG.Tweening;
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;

public class UIEmailBonusEntry : LeftIconEntry
{
    private static int autoShowCount = 1;
    private static UIEmailBonusEntry _current;

    [SerializeField]
    private GameObject button;

    public static UIEmailBonusEntry current => _current;

    private void Awake()
    {
        _current = this;
    }

    private void OnDestroy()
    {
        _current = null;
    }

    void Start ()
    {
        // Players below the first mail level threshold never see the entry or trigger the request.
        if (Singleton<GameManager>.Instance.User.CurrMaxLevel < CommonConfig.MailAskArray[0])
        {
            gameObject.SetActive(false);
            return;
        }
        
        ShowEntry(false);
        GameServerHelper.Instance.GetUserMailInfo(RequestCallBack);
    }

    public void ShowEntry(bool value)
    {
        button.SetActive(value);
    }

    public void OnIconClicked()
    {
        EmailManager.Instance.ShowMailPanel();
    }

    private void RequestCallBack( int ret, GameServerRequestItem requstItem, QuabeRex.Utils.MTJSONObject res )
    {   
        // Unity's overloaded null check: the response can arrive after this object was destroyed.
        if( this == null )
        {
            return;
        }

        if ( ret != 0 )
        {
            EmailManager.Instance.SetUserEmailInfo( false, false, false );
            return;
        }

        // Both flags default to true when their keys are missing from the response.
        var hasNewEmail = res.GetBool( "hasGotEmail", true );
        var hasClaimedReward = res.GetBool( "hasGotBonus", true );
        Debug.Log( "GotEmail:" + hasNewEmail + " GotBonus:" + hasClaimedReward );
        
        EmailManager.Instance.SetUserEmailInfo(true, hasNewEmail, hasClaimedReward);

        if (GameServerHelper.HadSyncByServer && EmailManager.Instance.ShouldShowUIEntry())
        {
            ShowEntry(true);

            // A static post-decrement starting at 1: the first qualifying response in the process
            // takes this branch (1 > 0), and later ones see 0 or less.
            if (autoShowCount-- > 0)
            {
                EmailManager.Instance.NeedAutoShowPanel = true;
            }
            else
            {
                var game = Singleton<GameManager>.Instance;
                // After the first auto show, the panel opens again only when the last level was
                // won at or past the max level, that level was closed, and EmailManager agrees for
                // that level.
                if (game.User.CurrMaxLevel <= game.currLevel && 
                    game.lastLevelResult == LevelResult.Win && 
                    game.lastLevelIsClosed &&
                    EmailManager.Instance.ShouldShowEmailPanelAfterLevelFinished(game.currLevel)) 
                {
                    EmailManager.Instance.NeedAutoShowPanel = true;
                }
            }
        }
    }
}
