/*
 * Shows a popup for one kind of shareable moment and posts it to Facebook when the user taps
 * share. The ShareType arrives as the popup animation data at show time. It picks the localized
 * title and description keys, which of three images is visible, and which FacebookHelper share
 * call OnShare makes. The two week-race types also format the description with the last week-race
 * score and report each step to Tracker.WeekRaceShare. The first argument is 1 for FirstGetLemon
 * and 2 for FirstSurpassSelf, and the other two arguments vary by step.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareBox : PopupPanel
{
    public UnityEngine.UI.Text title;
    public UnityEngine.UI.Image image;
    public UnityEngine.UI.Text des;
    public UnityEngine.UI.Button shareButton;
    public GameObject image_Normal;
    public GameObject image_WeekRace_FirstGetLemon;
    public GameObject image_WeekRace_FirstSurpassSelf;

    private ShareType _type;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // The data must be a boxed ShareType, or the cast throws.
        _type= (ShareType)_popupPanelAnimInfo.data;
        // Resets the game manager's shareType to None once this box has taken its type.
        GameManager.Instance.shareType = ShareType.None;
        LangConfig lang = LangConfig.Current;
        // Keys are built from the enum name; for example, LuckyBaby gives
        // "sharebox.title.LuckyBaby". FirstGetLemon then replaces the title with a fixed key.
        title.text = lang.GetLangByKey("sharebox.title." + _type);
        if (_type == ShareType.WeekRaceFirstGetLemon)
        {
            title.text = lang.GetLangByKey("lemonStand.title");
        }
        des.text = lang.GetLangByKey("sharebox.des." + _type);
        if (_type == ShareType.WeekRaceFirstGetLemon || _type == ShareType.WeekRaceFirstSurpassSelf)
        {
            // Both week-race types replace the description with a formatted version that includes
            // the last score.
            des.text = lang.GetLangByKeyFormat("sharebox.des." + _type, InstanceWeekRaceActivityHelper.Instance.lastScore);
        }
        shareButton.GetComponentInChildren<UnityEngine.UI.Text>().text = lang.GetLangByKey("common.share");
        
        //圖片
        if (_type == ShareType.WeekRaceFirstGetLemon)
        {
            image_Normal.SetActive(false);
            image_WeekRace_FirstGetLemon.SetActive(true);
            image_WeekRace_FirstSurpassSelf.SetActive(false);
        }
        else if (_type == ShareType.WeekRaceFirstSurpassSelf)
        {
            image_Normal.SetActive(false);
            image_WeekRace_FirstGetLemon.SetActive(false);
            image_WeekRace_FirstSurpassSelf.SetActive(true);
        }
        else
        {
            image_Normal.SetActive(true);
            image_WeekRace_FirstGetLemon.SetActive(false);
            image_WeekRace_FirstSurpassSelf.SetActive(false);
        }

        if (_type == ShareType.WeekRaceFirstGetLemon)
        {
            // Week-race boxes report being shown with step codes (0, 0). Tapping share uses (1,
            // 1), closing uses (1, 2), and the success handlers use (2, 0).
            Tracker.Instance.WeekRaceShare(1, 0, 0);
        }
        else if (_type == ShareType.WeekRaceFirstSurpassSelf)
        {
            Tracker.Instance.WeekRaceShare(2, 0, 0);
        }
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
            return false;

        OnClose();
        return true;
    }

    public void OnShare()
    {
        // Each share type maps to its own FacebookHelper call. A type not listed here just closes
        // the box with OK.
        if (_type == ShareType.NeverGiveUp)
        {
            FacebookHelper.Instance.NeverGiveUpNew(FacebookShareSourceType.ShareBox);
        }
        else if (_type == ShareType.LuckyBaby)
        {
            FacebookHelper.Instance.LuckyBabyNew(FacebookShareSourceType.ShareBox);
        }
        else if (_type == ShareType.BombMaker)
        {
            FacebookHelper.Instance.BombMakerNew(FacebookShareSourceType.ShareBox);
        }
        else if (_type == ShareType.ColorBombTrigger)
        {
            FacebookHelper.Instance.ColorBombTriggerNew(FacebookShareSourceType.ShareBox);
        }
        else if(_type == ShareType.ThrillingPass)
        {
            FacebookHelper.Instance.ThrillingPassNew(FacebookShareSourceType.ShareBox);
        }
        else if (_type == ShareType.WeekRaceFirstGetLemon)
        {
            //事业线 获得极星封号 分享第1步            
            FacebookHelper.Instance.WeekRaceFirstGetLemonNew(InstanceWeekRaceActivityHelper.Instance.lastScore, FacebookShareSourceType.WeekRaceShare);
            //Facebook分享存储
            Tracker.Instance.WeekRaceShare(1, 1, 1);
            // Week-race shares also log a Facebook share marked "1" with the week-race source; the
            // success handlers log "2".
            Tracker.Instance.FacebookShare("1", FacebookShareSourceType.WeekRaceShare.ToString());
        }
        else if (_type == ShareType.WeekRaceFirstSurpassSelf)
        {
            //事业线 超越自己 分享第1步
            FacebookHelper.Instance.WeekRaceFirstSurpassSelfNew(InstanceWeekRaceActivityHelper.Instance.lastScore, FacebookShareSourceType.WeekRaceShare);
            //Facebook分享存储
            Tracker.Instance.WeekRaceShare(2, 1, 1); 
            Tracker.Instance.FacebookShare("1", FacebookShareSourceType.WeekRaceShare.ToString());
        }

        // Closes with OK for every type, right after the share call starts.
        PopupPanelManager.Current.HideShareBox(this, PopupPanelCloseType.OK);
    }

    private void ShareWeekRaceFirstGetLemonSuccess()
    {
        //分享存储
        Tracker.Instance.WeekRaceShare(1, 2, 0);
        // Records a completed get-lemon share with the success-step codes.
        Tracker.Instance.FacebookShare("2", FacebookShareSourceType.WeekRaceShare.ToString());
    }
    private void ShareWeekRaceFirstGetLemonFail()
    {
    }
    private void ShareWeekRaceFirstGetLemonCancel()
    {
    }
    private void ShareWeekRaceFirstSurpassSelfSuccess()
    {
        //分享存储
        Tracker.Instance.WeekRaceShare(2, 2, 0);
        // Records a completed surpass-self share with the success-step codes.
        Tracker.Instance.FacebookShare("2", FacebookShareSourceType.WeekRaceShare.ToString());
    }
    private void ShareWeekRaceFirstSurpassSelfFail()
    {
    }
    private void ShareWeekRaceFirstSurpassSelfCancel()
    {
    }

    public void OnClose()
    {
        // Closing a week-race box records the close step before hiding it with Close.
        if (_type == ShareType.WeekRaceFirstGetLemon)
        {
            Tracker.Instance.WeekRaceShare(1, 1, 2); 
        }
        else if (_type == ShareType.WeekRaceFirstSurpassSelf)
        {
            Tracker.Instance.WeekRaceShare(2, 1, 2);
        }
        PopupPanelManager.Current.HideShareBox(this, PopupPanelCloseType.Close);
    }


}
