/*
 * Result popup that EightLevelsZoneManager.LevelSuccess opens after each zone level, reading the
 * flags that method has just set. On show it picks a character animation from the level index and
 * fills the front and back stage progress bars. It also labels the continue button for a win or a
 * loss. When a stage's prize is reached, coroutines play a timed sequence that shows the reward
 * icons and turns the buttons back on. Continue goes to the map once the whole activity is passed;
 * otherwise it enters the current level again and hides the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using Spine.Unity;
using Spine;

public class EightLevelsZoneFinishBox : PopupPanel
{
    private EightLevelsZoneManager _controller
    { get { return EightLevelsZoneManager.Instance; } }

    private EightLevelsZoneItem _currentItem
    { get { return _controller.ConfigItem; } }

    public Button _continueBtn;
    public Button _closeBtn;
    public SkeletonGraphic _logo;
    public Transform _progress;
    public SkeletonGraphic _skeletonGraphic;
    public SkeletonDataAsset[] _skeletonDataAsset;
    public Transform _complete;
    public Sprite _claimImage;
    public Color _claimColor;
    /// <summary>
    /// Set only by the prize coroutines. OnClickContinue checks it for null, so the passed-activity
    /// path still reaches GotoMap if no icons were created.
    /// </summary>
    private List<Transform> _rewards;

    void Start()
    {
        _continueBtn.onClick.AddListener(OnClickContinue);
        _closeBtn.onClick.AddListener(OnClickClose);
    }

    private void OnClickContinue()
    {
        // After a full pass, the reward icons are flown away first and GotoMap runs as their
        // callback. The button is hidden at once so it cannot be pressed again during the
        // animation.
        if (_controller.PassActivity) {
            _logo.AnimationState.SetAnimation(0, "wanshengjie_wenzi3", false);
            if (_rewards != null) {
                AnimationManager.Instance.RewardDisappearOrigin(_rewards, 0.2f, -0.1f, 0, GotoMap);
            } else {
                GotoMap();
            }
            _continueBtn.gameObject.SetActive(false);
        } else {
            // LevelSuccess has already advanced this level or reset it to 0, so this replays the
            // next level or restarts the stage. The popup is hidden through the callback passed to
            // EnterLevel.
            int currentLevel = _controller.CurrentLevel;
            MiscUtils.EnterLevel(currentLevel, true, _controller.GetLevelLaunchSource(), null, () => {
                PopupPanelManager.Current.HideGeneralBox<EightLevelsZoneFinishBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.OK, false, string.Empty, string.Empty, string.Empty);
            });
        }
        SoundManager.Instance.SetButtonOn();
    }

    private void GotoMap()
    {
        Singleton<GameManager>.Instance.GotoMapScene();
        PopupPanelManager.Current.HideGeneralBox<EightLevelsZoneFinishBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.OK, false, string.Empty, string.Empty, string.Empty);
    }


    private void OnClickClose()
    {
        // Unlike continue, close always returns to the map and reports the Close type instead of
        // OK.
        Singleton<GameManager>.Instance.GotoMapScene();
        SoundManager.Instance.SetButtonOn();
        PopupPanelManager.Current.HideGeneralBox<EightLevelsZoneFinishBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close, false, string.Empty, string.Empty, string.Empty);
    }

    public override bool CanEscape()
    {
        // When the base class allows escape, it is handled as a close press.
        if (base.CanEscape())
        {
            OnClickClose();
            return true;
        }
        return false;
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        // LevelSuccess has already updated this index: it is the next level after a win, or 0
        // after a loss.
        int currentLevelIdx = _controller.LevelIndex;
        SetAnimationByLevelIndex(currentLevelIdx, true);

        // A full pass skips the progress bars. PassActivity hides them along with both buttons,
        // and DelayPlayPassActivity later shows continue again.
        if (_controller.PassActivity) {
            PassActivity();
            return;
        }

        int lastLevelIdx = _controller.LastLevelIndex;
        // After a win this is 1. After a loss it is the index of the level that was just lost.
        int successLevelIdx = _controller.LevelSuccessState ? 1 : lastLevelIdx;
        // Child 1 is the front stage bar and child 0 the back stage bar. The back bar's reward
        // icons are built in every case.
        ProgressElement frontStage = _progress.GetChild(1).GetComponent<ProgressElement>();
        ProgressElement backStage = _progress.GetChild(0).GetComponent<ProgressElement>();
        backStage.CreateRewardsIcon(_currentItem._rewards2);

        if (_controller.FrontStage || _controller.PassFront) {
            // When the front stage has just been finished, LevelSuccess has already reset the
            // index to 0 and switched to the back stage, so the front bar is drawn as full
            // instead: with 4 front levels it moves from 3 to 4. Both buttons stay hidden until
            // DelayPlayPassFront turns them on.
            if (_controller.PassFront) {
                lastLevelIdx = _currentItem._levelIds1.Count - 1;
                currentLevelIdx = _currentItem._levelIds1.Count;
                frontStage.ResetRewardButton(_controller.DisableBeikeGift);
                backStage.ResetRewardButton(_controller.SetFishGiftAnim);
                _continueBtn.gameObject.SetActive(false);
                _closeBtn.gameObject.SetActive(false);
            }
            frontStage.CreateRewardsIcon(_currentItem._rewards1);
            frontStage.UpdateProgress(lastLevelIdx, currentLevelIdx, _currentItem._levelIds1.Count, successLevelIdx);
        } else {
            // In the back stage the front bar only gets its reward button reset, and only the back
            // bar shows progress.
            frontStage.ResetRewardButton(_controller.DisableBeikeGift);
            backStage.UpdateProgress(lastLevelIdx, currentLevelIdx, _currentItem._levelIds2.Count, successLevelIdx);
            backStage.ResetRewardButton(_controller.SetFishGiftAnim);
        }

        string btnKey = _controller.LevelSuccessState ? "eightLevelsZone.wingame.button" : "eightLevelsZone.levelLose.button";
        _continueBtn.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey(btnKey);
    }

    private void PassActivity()
    {
        _progress.gameObject.SetActive(false);
        _continueBtn.gameObject.SetActive(false);
        _closeBtn.gameObject.SetActive(false);
        _continueBtn.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("eightLevelsZone.wingame.claim.button");
        _continueBtn.GetComponent<Image>().sprite = _claimImage;
        _continueBtn.GetComponentInChildren<Shadow>().effectColor = _claimColor;
        _continueBtn.GetComponentInChildren<Outline>().effectColor = _claimColor;
    }

    /// <summary>
    /// Reached with the value of LevelIndex, so after a full pass with 4 front and 4 back levels
    /// the index is 4 plus the offset of 4, which gives 8.
    /// </summary>
    private void SetAnimationByLevelIndex(int index, bool loop)
    {
        // After a back-stage win the index is offset by the front level count, so one asset array
        // covers both stages: with 4 front levels, back index 2 becomes 6.
        if (!_controller.FrontStage && _controller.LevelSuccessState) {
            index += _currentItem._levelIds1.Count;
        }
        // Keeps the index inside the asset array; an index past the end uses the last asset.
        index = Mathf.Clamp(index, 0, _skeletonDataAsset.Length - 1);
        _skeletonGraphic.skeletonDataAsset = _skeletonDataAsset[index];
        _skeletonGraphic.Initialize(true);
        // The default name follows the index; cases 0, 3 and 8 replace it or start it elsewhere.
        string animName = string.Format("bearEat_{0}", index);
        switch (index)
        {
            case 0:
                // A back-stage loss moves the character to sibling position 2 and turns on its
                // first child before the fail animation plays.
                if (!_controller.FrontStage) {
                    _skeletonGraphic.transform.SetSiblingIndex(2);
                    _skeletonGraphic.transform.GetChild(0).gameObject.SetActive(true);
                    animName = "bearFail_2";
                } else {
                    animName = "bearFail_1";
                }
                _skeletonGraphic.AnimationState.SetAnimation(0, animName, loop);
                StartCoroutine(TextAnimation("tryagain"));
                break;
            case 1:
            case 2:
            case 4:
            case 5:
            case 6:
            case 7:
                _skeletonGraphic.AnimationState.SetAnimation(0, animName, loop);
                StartCoroutine(TextAnimation("welldone"));
                break;
            case 3: // 第一阶段大奖
                StartCoroutine(DelayPlayPassFront());
                StartCoroutine(TextAnimation("awesome"));
                break;
            case 8: // 第二阶段大奖
                StartCoroutine(DelayPlayPassActivity());
                StartCoroutine(TextAnimation("awesome"));
                break;
        }
    }

    /// <summary>
    /// Plays the intro once and waits 3.8 s before showing the completion panel with the
    /// front-stage reward icons. After 1 more second it turns back on both buttons that
    /// OnShowEffectStart hid. After another 1.5 s it loops the second animation on track 1 and
    /// flies the icons away.
    /// </summary>
    private IEnumerator DelayPlayPassFront()
    {
        _skeletonGraphic.AnimationState.SetAnimation(0, "bearEat_3_1", false);
        yield return new WaitForSeconds(3.8f);
        _complete.gameObject.SetActive(true);
        Transform parent = _complete.transform.FindChild("Target");
        List<SystemAwardItem> awards = _currentItem._rewards1;
        _rewards = MiscUtils.CreateGiftRewards(awards, parent);
        yield return new WaitForSeconds(1f);
        _continueBtn.gameObject.SetActive(true);
        _closeBtn.gameObject.SetActive(true);
        yield return new WaitForSeconds(1.5f);
        _skeletonGraphic.AnimationState.SetAnimation(1, "bearEat_3_2", true);
        AnimationManager.Instance.RewardDisappearOrigin(_rewards, 0.2f, -0.1f, 0);
    }

    /// <summary>
    /// Same timed reveal for the back-stage rewards, with a background animation added. Only
    /// continue is turned back on, and the icons stay in place so OnClickContinue can fly them away
    /// before GotoMap.
    /// </summary>
    private IEnumerator DelayPlayPassActivity()
    {
        SkeletonGraphic bgAnim = mainContent.FindChild("Background_Down").GetComponent<SkeletonGraphic>();
        bgAnim.AnimationState.SetAnimation(0, "bear_bg1_2", true);
        _skeletonGraphic.AnimationState.SetAnimation(0, "bearEat_8_1", false);
        yield return new WaitForSeconds(3.5f);
        _complete.gameObject.SetActive(true);
        Transform parent = _complete.transform.FindChild("Target");
        List<SystemAwardItem> awards = _currentItem._rewards2;
        _rewards = MiscUtils.CreateGiftRewards(awards, parent);
        yield return new WaitForSeconds(1f);
        _continueBtn.gameObject.SetActive(true);
        yield return new WaitForSeconds(1f);
        _skeletonGraphic.AnimationState.SetAnimation(1, "bearEat_8_2", true);
    }

    /// <summary>
    /// Sets the logo skin, then holds the first animation at time scale 0 for half a second before
    /// letting it run. LogoLoop is attached to Complete, so the looping animation starts when the
    /// first one ends.
    /// </summary>
    private IEnumerator TextAnimation(string name)
    {
        _logo.initialSkinName = name;
        _logo.Initialize(true);
        _logo.AnimationState.Complete += LogoLoop;
        _logo.AnimationState.SetAnimation(0, "wanshengjie_wenzi1", false);
        _logo.AnimationState.TimeScale = 0;
        yield return new WaitForSeconds(0.5f);
        _logo.AnimationState.TimeScale = 1;
        _logo.color = Color.white;
    }

    private void LogoLoop(TrackEntry entry)
    {
        _logo.AnimationState.SetAnimation(0, "wanshengjie_wenzi2", true);
        // Unsubscribing makes the switch happen once per TextAnimation call. If the handler stayed
        // attached, each completed loop would restart the animation.
        _logo.AnimationState.Complete -= LogoLoop;
    }
}
