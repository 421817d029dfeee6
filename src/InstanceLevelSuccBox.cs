/*
 * Shows the win box after an instance zone level. The cake and title Spine animations play intro
 * clips and then loop, and the continue button appears when the first intro ends. Closing flags
 * GameManager to go to the next level, returns to the map and hides the box.
 */
using System.Collections;
using QuabeRex;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class InstanceLevelSuccBox : PopupPanel
{
    [SerializeField]
    private Text _continueText;
    [SerializeField]
    private GameObject _continueBtn;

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
        // readyGoNextLevel is set before the map scene is requested.
        Singleton<GameManager>.Instance.readyGoNextLevel = true;
        Singleton<GameManager>.Instance.GotoMapScene();
        PopupPanelManager.Current.HideInstanceLevelSuccBox(this, PopupPanelCloseType.Close);
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        _continueBtn.SetActive(false);
        _continueText.text = LangConfig.Current.GetLangByKey("common.continue");
        StartCoroutine(PlayCakeAnim());
        StartCoroutine(PlayTitleAnim());

        SoundManager.Instance.PlayLevelWinBGM();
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

        // Waits the intro clip's own duration, read from the skeleton data, before looping.
        float animTime = _cakeAnim.SkeletonData.FindAnimation("shengli_1").duration;
        _cakeAnim.AnimationState.SetAnimation(0, "shengli_1", false);
        yield return new WaitForSeconds(animTime);
        _cakeAnim.AnimationState.SetAnimation(0, "shengli_2", true);

        _continueBtn.SetActive(true);
    }

    IEnumerator PlayTitleAnim()
    {
        float animTime = _titleAnim.SkeletonData.FindAnimation("wanshengjie_wenzi1").duration;
        _titleAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi1", false);
        yield return new WaitForSeconds(animTime);
        _titleAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi2", true);
        // Both coroutines show the button, so it appears after the shorter intro.
        _continueBtn.SetActive(true);
    }

    /// <summary>
    /// Hides the button and plays the title's exit clip as the box closes.
    /// </summary>
    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();
        _continueBtn.SetActive(false);
        _titleAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi3", false);
    }
}
