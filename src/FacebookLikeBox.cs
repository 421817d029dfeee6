/*
 * Shows a Facebook like prompt in one of two views picked by the FacebookLikeBoxType passed as
 * popup data: a like view that invites the player to like the page, and an award view for claiming
 * the like reward. Pressing like hides this box, opens the like page and immediately shows a new
 * box of the award type. Claiming marks the user as liked and adds the configured diamond award,
 * while closing only hides the box and sends a tracking event.
 */
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class FacebookLikeBox : PopupPanel
{
    public Text title;

    public GameObject likeView;
    public GameObject awardView;
    public GameObject closeBtn;

    public Text likeAwardText;
    public Text likeText;
    public Text awardText;

    public Text likeBtnText;
    public Text claimBtnText;

    private FacebookLikeBoxType _info;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // The unboxing cast throws if the data is not a FacebookLikeBoxType.
        _info = (FacebookLikeBoxType)_popupPanelAnimInfo.data;
        likeView.SetActive(_info == FacebookLikeBoxType.like);
        awardView.SetActive(_info == FacebookLikeBoxType.award);

        if (_info == FacebookLikeBoxType.like)
        {
            title.text = LangConfig.Current.GetLangByKey("facebookLikeIntro.title");
            likeText.text = LangConfig.Current.GetLangByKeyFormat("facebookLikeIntro.des", CommonConfig.facebookLikeAward);
            likeBtnText.text = LangConfig.Current.GetLangByKey("facebookLikeIcon.title");
        }
        else if (_info == FacebookLikeBoxType.award) //弹出
        {
            // The award view hides its close button, leaving the claim button as its on-screen
            // exit; escape still reaches OnClose through CanEscape.
            closeBtn.SetActive(false);
            title.text = LangConfig.Current.GetLangByKey("facebookLikeReward.title");
            string des = LangConfig.Current.GetLangByKey("facebookLikeReward.des");
            awardText.text = LangConfig.Current.GetLangByKeyFormat("facebookLikeReward.des", CommonConfig.facebookLikeAward);
            claimBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
        }
       
    }

    //---------------------------------------------------
    //OnEscape
    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }
        OnClose();  //可以点
        return true;
    }

    public void OnClose()
    {
        PopupPanelManager.Current.HideFacebookLikeBox(this, _info, PopupPanelCloseType.Close);

        Tracker.Instance.FacebookLike("4");
    }

    public void OnFacebookLike()
    {
        // The order is: hide, open the URL, then show the award box. The award box appears whether
        // or not the like was actually made.
        PopupPanelManager.Current.HideFacebookLikeBox(this, _info, PopupPanelCloseType.OK);

        Application.OpenURL(FacebookHelper.Instance.appLikeUrl);

        PopupPanelManager.Current.ShowFacebookLikeBox(FacebookLikeBoxType.award);

        Tracker.Instance.FacebookLike("3");
    }

    public void OnGetAward()
    {
        // The liked flag is set before the cash is added; FacebookLikeEntry.NeedShow requires this
        // flag to be false, so the entry stops qualifying after a claim.
        QuabeRex.Singleton<GameManager>.Instance.User.IsFacebookLiked = true;
        PopupPanelManager.Current.HideFacebookLikeBox(this, _info, PopupPanelCloseType.OK);

        QuabeRex.Singleton<GameManager>.Instance.User.AddCash(CommonConfig.facebookLikeAward, true, GotCashSourceType.FacebookLike, true);

        FlyPropsManager.current.FlyProps(SysteItemType.Diamond, 0, transform.position, 1, 3f);

    }
}
