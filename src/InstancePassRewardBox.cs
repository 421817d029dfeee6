/*
 * Reward popup for passing an instance level, built up in stages. Awake hides the content and
 * loads a blurred background chosen by zone name. The load callback waits one fixed update, fades
 * the background in, and only then shows the content. ShowMainContent looks up the current level's
 * rewards, grants them at once and starts the _boxAnim and _completeAnim Spine animations; the
 * claim button appears when the box animation ends. Claiming animates the spawned rewards away and
 * then closes through OnClose, which returns the map to the normal zone.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuabeRex.Utils;
using Spine.Unity;

public class InstancePassRewardBox : PopupPanel
{
    [SerializeField]
    private Button _continueBtn;
    [SerializeField]
    private Text _continueBtnText;
    [SerializeField]
    private Transform _complete;
    [SerializeField]
    private Transform _targetPos;
    [SerializeField]
    private SkeletonGraphic _completeAnim;
    [SerializeField]
    private SkeletonGraphic _boxAnim;
    [SerializeField]
    private Image _bk;
    [SerializeField]
    private Image _mask;
    [SerializeField]
    private GameObject _mainContent;
    public Text desc;
    public GameObject playButton;
    /// <summary>
    /// Reward objects that ShowAward spawns under _targetPos. HideAward animates them away, and the
    /// claim button that triggers it only appears after they exist.
    /// </summary>
    private List<Transform> _rewardTrans;
    /// <summary>
    /// Filled by the lookup in ShowMainContent; stays null when the current level has no reward
    /// entry.
    /// </summary>
    private List<SystemAwardItem> _rewardList;

    #region Base
    protected override void Awake()
    {
        base.Awake();
        _uiBoxOverlayInfo.alphaValue = 0.0f;

        _mainContent.SetActive(false);
        // The background stays hidden until its texture has loaded; DelayShowContent reveals it.
        _bk.gameObject.SetActive(false);
        LPAConf conf = InstanceZoneActivityHelper.Instance.CurrentConf;
        // zoneName 如果为greenFiveLevels/pinkFiveLevels，则使用绿色/粉色背景
        if (conf.zoneName == "greenFiveLevels")
        {
            TextureUtils.StoreTextureAndEnable(_bk, "Green_Instance_Blur_BK", 0f, 1f, GetBkCallBack);
        }
        else if (conf.zoneName == "pinkFiveLevels")
        {
            TextureUtils.StoreTextureAndEnable(_bk, "Pink_Instance_Blur_BK", 0f, 1f, GetBkCallBack);
        }
        else
        {
            // Any zone name other than the two special ones falls back to the default blur
            // background.
            TextureUtils.StoreTextureAndEnable(_bk, "Instance_Blur_BK", 0f, 1f, GetBkCallBack);
        }
    }

    private void GetBkCallBack()
    {
        StartCoroutine(DelayShowContent());
    }

    IEnumerator DelayShowContent()
    {
        // The reveal is deferred until after the next fixed update instead of running inside the
        // texture-load callback.
        yield return new WaitForFixedUpdate();
        _bk.gameObject.SetActive(true);
        // Uses the shared blur tint at alpha 0, so the 0.5 s DOFade below runs from fully
        // transparent to opaque.
        _bk.color = new Color(ConstantUtils.UI_GaussianBlur_Color.r, ConstantUtils.UI_GaussianBlur_Color.g, ConstantUtils.UI_GaussianBlur_Color.b, 0);

        _bk.DOFade(1, 0.5f).OnComplete(() => {
            // The main content is shown only once the background fade has finished.
            ShowMainContent();
        });
    }

    protected void ShowMainContent()
    {
        _mainContent.SetActive(true);

        LangConfig lang = LangConfig.Current;
        _continueBtnText.text = lang.GetLangByKey("common.claim");
        desc.text = lang.GetLangByKey("FiveLevelTimeReward.desc");

        _continueBtn.gameObject.SetActive(false);
        desc.gameObject.SetActive(false);

        LPAConf conf = InstanceZoneActivityHelper.Instance.CurrentConf;
        // Rewards are keyed by the current level. With no entry, nothing is granted or animated
        // and the claim button stays hidden, so the panel can then only be left through CanEscape.
        if (conf.rewards.TryGetValue(GameManager.Instance.currLevel, out _rewardList))
        {
            // Rewards are granted before any animation plays; the two coroutines that follow run
            // side by side.
            GainAward();
            StartCoroutine(ShowAward());
            StartCoroutine(PlayCompleteTextAnim());
        }
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
    }

    /// <summary>
    /// Back/escape closes the panel, including the switch to the normal zone, only when the base
    /// class allows it.
    /// </summary>
    public override bool CanEscape()
    {
        if (base.CanEscape())
        {
            OnClose();
            return true;
        }
        return false;
    }
    #endregion

    //opened boxes
    private void HideAward()
    {
        _continueBtn.gameObject.SetActive(false);
        desc.gameObject.SetActive(false);

        // OnClose runs from the completion callback of the disappear animation, so the panel
        // closes only after the rewards are gone. Meanwhile the text animation and the background
        // fade run.
        AnimationManager.Instance.RewardDisappearOrigin(_rewardTrans, 0.2f, -0.1f, 0, () => { OnClose(); });
        _completeAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi3", false);
        _bk.DOFade(0, 0.5f);
    }

    IEnumerator ShowAward()
    {
        _boxAnim.gameObject.SetActive(true);
        _boxAnim.Initialize(true);

        _boxAnim.Update(0);
        // The clip duration is read so the coroutine can wait for exactly the length of the box
        // animation.
        float animTime = _boxAnim.SkeletonData.FindAnimation("caisebaoxiang4").duration;
        _boxAnim.AnimationState.SetAnimation(0, "caisebaoxiang4", false);

        // Rewards appear 1 s into the box animation, and the second wait covers the rest. For
        // example, a 2.5 s clip waits 1 s and then 1.5 s.
        float waitTime = 1;
        yield return new WaitForSeconds(waitTime);
        _rewardTrans = MiscUtils.CreateGiftRewards(_rewardList, _targetPos);

        yield return new WaitForSeconds(animTime - waitTime);

        // Once the box animation is over, the box is hidden and the claim button and description
        // appear.
        _boxAnim.gameObject.SetActive(false);
        _continueBtn.gameObject.SetActive(true);
        desc.gameObject.SetActive(true);
    }


    IEnumerator PlayCompleteTextAnim()
    {
        _completeAnim.gameObject.SetActive(true);

        _completeAnim.Initialize(true);
        _completeAnim.Update(0);
        float animTime = _completeAnim.SkeletonData.FindAnimation("wanshengjie_wenzi1").duration;
        _completeAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi1", false);

        yield return new WaitForSeconds(animTime);
        // After the one-shot intro clip ends, track 0 switches to the looping clip.
        _completeAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi2", true);
    }

    private void GainAward()
    {
        // Starts as null so the first entry gets no leading comma; C# concatenation treats null as
        // empty. Two rewards with system ids 1 and 3 and amounts 5 and 2 give "1.5,3.2". An empty
        // list passes null to the tracker.
        string str = null;
        for (int i = 0; i < _rewardList.Count; i++)
        {
            SystemAwardItem item = _rewardList[i];
            GameManager.Instance.User.GetAward(item, GetActivtyTrackInfo(item.type), true, 1);
            int systemId = UserModel.GetSystemId(item.type, item.subType);
            if (str != null)
            {
                str += ",";
            }
            str += systemId + "." + item.num;
        }
        // Reported with the value 2, where InstanceTimeRewardBox reports its reward with 1.
        Tracker.Instance.TrackActivityReward(TrackActivityRewardName.FiveLevel.ToString(), 2, str);
    }

    /// <summary>
    /// Maps a reward type to the fixed tracking code passed to GetAward. StartProp and Prop share
    /// one code, and any other type gives 0.
    /// </summary>
    private int GetActivtyTrackInfo(SysteItemType type)
    {
        if (type == SysteItemType.Diamond)
        {
            return 10;
        }
        if (type == SysteItemType.Energy)
        {
            return 9;
        }
        if (type == SysteItemType.UnlimitEnergy)
        {
            return 6;
        }
        if (type == SysteItemType.StartProp || type == SysteItemType.Prop)
        {
            return 7;
        }
        return 0;
    }

    #region Click Event
    public void OnConfirm()
    {
        HideAward();
    }
    /// <summary>
    /// Shared exit for escape and for the end of HideAward. It returns the map to the normal zone
    /// first, then hides this panel with an OK close type.
    /// </summary>
    public void OnClose()
    {
        MapController.current.SwitchToNormalZone();
        PopupPanelManager.Current.HideInstancePassRewardBox(this, PopupPanelCloseType.OK);
    }
    #endregion
}
