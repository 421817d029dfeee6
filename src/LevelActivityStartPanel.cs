/*
 * Start popup for the level activity. When showing begins, it localizes both play labels, hides
 * the play button and collapses the tip, then runs two independent coroutines. The background
 * Spine animation, whose skin and button style follow the zone name, plays its enter clip, then
 * loops and reveals the play button. The fairy plays its own enter clip, then loops and pops in
 * the tip. Hiding slides the content to _endPos; confirm switches to the instance zone before
 * hiding with OK, while close and escape hide with Close.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LevelActivityStartPanel : PopupPanel
{
    public Text normalBtnText;
    public Text greenBtnText;
    public GameObject playButton;
    public Spine.Unity.SkeletonGraphic fairyAnim;
    public Spine.Unity.SkeletonGraphic bkAnim;
    public GameObject normalBtnContent;
    public GameObject greenBtnContent;
    [SerializeField]
    private GameObject _newTipObj;
    [SerializeField]
    private Text _newActivityTip;
    [SerializeField]
    private Image _newTipBk;
    [SerializeField]
    private AnimationCurve _newTipShowCurve;
    [SerializeField]
    private Transform _content;
    [SerializeField]
    private Transform _endPos;
    [SerializeField]
    private AnimationCurve _hideAnimCurve;
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        LangConfig lang = LangConfig.Current;
        normalBtnText.text = lang.GetLangByKey("common.play");
        greenBtnText.text = lang.GetLangByKey("common.play");
        playButton.SetActive(false);
        // Zero scale lets ShowTip's DOScale grow the tip from nothing.
        _newTipObj.transform.localScale = Vector3.zero;
        _newActivityTip.text = lang.GetLangByKey("FiveLevelActivityStart.desc");
        StartCoroutine(DelayPlayBkAnim());
        StartCoroutine(DelayPlayFairyAnim());
    }

    protected override void OnHideEffectStart()
    {
        base.OnHideEffectStart();
        // Moves the content to _endPos in world space over 0.5 s along _hideAnimCurve while the
        // base hide effect runs.
        _content.DOMove(_endPos.transform.position, 0.5f).SetEase(_hideAnimCurve);
    }

    IEnumerator DelayPlayBkAnim()
    {
        bkAnim.Initialize(true);
        // Green and pink zones both use the green button content and differ only in skin. Every
        // other zone gets the normal buttons and skin "fiveLevels_1".
        if (InstanceZoneActivityHelper.Instance.CurrentConf.zoneName == "greenFiveLevels")
        {
            normalBtnContent.SetActive(false);
            greenBtnContent.SetActive(true);
            bkAnim.Skeleton.SetSkin("fiveLevels_2");
        }
        else if (InstanceZoneActivityHelper.Instance.CurrentConf.zoneName == "pinkFiveLevels")
        {
            normalBtnContent.SetActive(false);
            greenBtnContent.SetActive(true);
            bkAnim.Skeleton.SetSkin("fiveLevels_3");
        }
        else
        {
            normalBtnContent.SetActive(true);
            greenBtnContent.SetActive(false);
            bkAnim.Skeleton.SetSkin("fiveLevels_1");
        }

        // Zero-time update after the skin change, made before the enter clip is set on track 0.
        bkAnim.Update(0);
        bkAnim.AnimationState.SetAnimation(0, "enter", false);
        // The wait matches the enter clip exactly, so the loop starts and the play button appears
        // as the clip ends.
        float animTime = bkAnim.SkeletonData.FindAnimation("enter").duration;
        yield return new WaitForSeconds(animTime);
        bkAnim.AnimationState.SetAnimation(0, "cycle", true);
        playButton.SetActive(true);
    }

    private void ShowTip()
    {
        _newTipObj.SetActive(true);
        // Background and text start fully transparent with their colours kept, then fade in over
        // the same 0.5 s as the scale-up.
        _newTipBk.color = new Color(_newTipBk.color.r, _newTipBk.color.g, _newTipBk.color.b, 0);
        _newActivityTip.color = new Color(_newActivityTip.color.r, _newActivityTip.color.g, _newActivityTip.color.b, 0);
        _newTipObj.transform.DOScale(1, 0.5f).SetEase(_newTipShowCurve);
        _newTipBk.DOFade(1, 0.5f);
        _newActivityTip.DOFade(1, 0.5f);
    }

    IEnumerator DelayPlayFairyAnim()
    {
        fairyAnim.Initialize(true);
        fairyAnim.Update(0);
        fairyAnim.AnimationState.SetAnimation(0, "fiveLevels_enter", false);
        float animTime = fairyAnim.SkeletonData.FindAnimation("fiveLevels_enter").duration;
        yield return new WaitForSeconds(animTime);
        fairyAnim.AnimationState.SetAnimation(0, "fiveLevels_cycle", true);
        // The tip appears only after the fairy's enter clip, independent of the background timing.
        ShowTip();
    }

    #region Click Event
    public void OnClose()
    {
        PopupPanelManager.Current.HideLevelActivityStartBox(this, PopupPanelCloseType.Close);
    }

    public override bool CanEscape()
    {
        // Escape closes the panel only when the base class allows it, and reports whether it did.
        if (base.CanEscape())
        {
            OnClose();
            return true;
        }
        return false;
    }
    public void OnConfirm()
    {
        //进入五层关卡
        MapController.current.SwitchToInstanceZone(InstanceZoneActivityHelper.instanceZoneId, InstanceZoneActivityHelper.instanceZoneName);
        PopupPanelManager.Current.HideLevelActivityStartBox(this, PopupPanelCloseType.OK);
    }
    #endregion
}
