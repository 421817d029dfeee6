/*
 * Shows the failure box after an instance zone level. The cake and title Spine animations each
 * play an intro clip and then loop, and the close and replay buttons appear when the first of the
 * two intros ends. Closing returns to the map scene and then hides the box.
 */
using System.Collections;
using QuabeRex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class InstanceLevelFailBox : PopupPanel
{
    [SerializeField]
    private GameObject _closeBtn;
    [SerializeField]
    private GameObject _replayBtn;
    [SerializeField]
    private Text _replayBtnText;

    [SerializeField]
    private SkeletonGraphic _cakeAnim;

    [SerializeField]
    private SkeletonGraphic _titleAnim;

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
        // The map scene is requested before the box is hidden.
        Singleton<GameManager>.Instance.GotoMapScene();

        PopupPanelManager.Current.HideInstanceLevelFailBox(this, PopupPanelCloseType.Close);
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        _closeBtn.SetActive(false);
        _replayBtn.SetActive(false);
        _replayBtnText.text = LangConfig.Current.GetLangByKey("common.tryagain");
        StartCoroutine(PlayCakeAnim());
        StartCoroutine(PlayTitleAnim());

        SoundManager.Instance.PlayLevelFailBGM();
    }

    IEnumerator PlayCakeAnim()
    {
        // The cake skin follows the current zone name, and any other zone gets dangao1.
        if (Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.zoneName == "greenFiveLevels")
        {
            _cakeAnim.Skeleton.SetSkin("dangao2");
        }
        else if (Singleton<InstanceZoneActivityHelper>.Instance.CurrentConf.zoneName == "pinkFiveLevels")
        {
            _cakeAnim.Skeleton.SetSkin("dangao3");
        }
        else
        {
            _cakeAnim.Skeleton.SetSkin("dangao1");
        }

        // Waits exactly the intro clip's duration, read from the skeleton data, before switching
        // to the looping clip.
        float animTime = _cakeAnim.SkeletonData.FindAnimation("shibai_1").duration;
        _cakeAnim.AnimationState.SetAnimation(0, "shibai_1", false);
        yield return new WaitForSeconds(animTime);
        _cakeAnim.AnimationState.SetAnimation(0, "shibai_2", true);

        // Both coroutines enable the buttons, so the buttons show after whichever intro is
        // shorter.
        _closeBtn.SetActive(true);
        _replayBtn.SetActive(true);
    }

    IEnumerator PlayTitleAnim()
    {
        float animTime = _titleAnim.SkeletonData.FindAnimation("wanshengjie_wenzi1").duration;
        _titleAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi1", false);
        yield return new WaitForSeconds(animTime);
        _titleAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi2", true);
        _closeBtn.SetActive(true);
        _replayBtn.SetActive(true);
    }

    /// <summary>
    /// Hides the buttons and plays the title's exit clip as the box closes.
    /// </summary>
    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();
        _closeBtn.SetActive(false);
        _replayBtn.SetActive(false);
        _titleAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi3", false);
    }
}
