/*
 * Popup opened from the activity entry. On first entry it shows a one-time guidance panel.
 * Otherwise it shows the start panel with both stage progress bars and a character animation for
 * the current level index. The buttons on both panels enter the current level. Texts are set once
 * in Awake, the panel is chosen in OnShowEffectStart, and LateUpdate refreshes the visible panel's
 * countdown every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class EightLevelsZoneStartBox : PopupPanel
{
    private EightLevelsZoneManager _controller
    { get { return EightLevelsZoneManager.Instance; } }

    private EightLevelsZoneItem _currentItem
    { get { return _controller.ConfigItem; } }

    [Header("Tip Area")]
    public Transform _tipPanel;
    public Transform _tipTime;
    public Button _tipBtn;

    [Header("Start Area")]
    public Transform _startPanel;
    public Transform _startTime;
    public Button _startBtn;
    public Transform _progress;
    public SkeletonGraphic _skeletonGraphic;
    public SkeletonDataAsset[] _skeletonDataAsset;

    /// <summary>
    /// Set to true only on first entry and never cleared, so this instance keeps choosing the
    /// guidance panel each time it is shown again.
    /// </summary>
    private bool _showTipPanel;

    protected override void Awake()
    {
        base.Awake();
        SetText(_tipPanel, LangConfig.Current.GetLangByKey("eightLevelsZone.guidance.desc"));
        _tipBtn.onClick.AddListener(OnClickTip);
        SetText(_tipBtn.transform, LangConfig.Current.GetLangByKey("eightLevelsZone.guidance.button"));
        SetText(_startPanel, LangConfig.Current.GetLangByKey("eightLevelsZone.startgame.desc"));
        _startBtn.onClick.AddListener(OnClickStart);
        SetText(_startBtn.transform, LangConfig.Current.GetLangByKey("eightLevelsZone.startgame.button"));
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        if (_controller.FirstEnter)
        {
            // The saved flag is cleared at once, so the guidance panel appears only once for as
            // long as that flag is kept.
            _controller.FirstEnter = false;
            _showTipPanel = true;
            Tracker.Instance.TrackEightLevelsZoneActivity(0);
        }
        _tipPanel.gameObject.SetActive(_showTipPanel);
        _startPanel.gameObject.SetActive(!_showTipPanel);

        // The progress bars and the animation are built only for the start panel.
        if (!_showTipPanel) {
            InitProgress();
            SetAnimationByLevelIndex(_controller.LevelIndex, true);
        }
        SoundManager.Instance.WindowOpen();
    }

    private void LateUpdate()
    {
        if (_showTipPanel)
        {
            SetText(_tipTime, _controller.CountdownText);
        }
        else
        {
            SetText(_startTime, _controller.CountdownText);
        }
    }

    private void SetText(Transform parent, string desc)
    {
        // Writes into the first Text found on parent or its children.
        parent.GetComponentInChildren<Text>().text = desc;
    }

    private void OnClickClose()
    {
        SoundManager.Instance.WindowClose();
        PopupPanelManager.Current.HideGeneralBox<EightLevelsZoneStartBox>(this, PopupPanelWayType.SLIDE_DOWN, PopupPanelCloseType.Close, false, string.Empty, string.Empty, string.Empty);
    }

    private void OnClickTip()
    {
        // The guidance button starts the level in the same way as the start button and also
        // records tracking step 1.
        OnClickStart();
        Tracker.Instance.TrackEightLevelsZoneActivity(1);
    }

    private void OnClickStart()
    {
        MiscUtils.EnterLevel(_controller.CurrentLevel, true, _controller.GetLevelLaunchSource(), null, null);
        SoundManager.Instance.SetButtonOn();
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClickClose();
    }

    public override bool CanEscape()
    {
        if (base.CanEscape())
        {
            OnClickClose();
            return true;
        }
        return false;
    }

    private void InitProgress()
    {
        ProgressElement frontStage = _progress.GetChild(1).GetComponent<ProgressElement>();
        ProgressElement backStage = _progress.GetChild(0).GetComponent<ProgressElement>();
        backStage.CreateRewardsIcon(_currentItem._rewards2);
        int levelIdx = _controller.LevelIndex;
        if (_controller.FrontStage) {
            frontStage.CreateRewardsIcon(_currentItem._rewards1);
            // Passing the current index as both the previous and the current value means the bar
            // shows no change, unlike the finish box, which passes LastLevelIndex as the first
            // value.
            frontStage.UpdateProgress(levelIdx, levelIdx, _currentItem._levelIds1.Count, 0);
        } else {
            frontStage.ResetRewardButton(_controller.DisableBeikeGift);
            backStage.UpdateProgress(levelIdx, levelIdx, _currentItem._levelIds2.Count, 0);
            backStage.ResetRewardButton(_controller.SetFishGiftAnim);
        }
    }

    /// <summary>
    /// Uses the same stage offset and clamp as the finish box. After a win it plays the settled
    /// animation for the index, and index 3 uses the same loop that DelayPlayPassFront ends on.
    /// After a loss the fail animation depends only on the stage.
    /// </summary>
    private void SetAnimationByLevelIndex(int index, bool loop)
    {
        if (!_controller.FrontStage && _controller.LevelSuccessState) {
            index += _currentItem._levelIds1.Count;
        }
        index = Mathf.Clamp(index, 0, _skeletonDataAsset.Length - 1);
        _skeletonGraphic.skeletonDataAsset = _skeletonDataAsset[index];
        _skeletonGraphic.Initialize(true);
        string animName = null;
        if (_controller.LevelSuccessState) {
            animName = index == 3 ? "bearEat_3_2" : string.Format("bearEat_{0}", index);
        } else {
            animName = _controller.FrontStage ? "bearFail_1" : "bearFail_2";
        }
        _skeletonGraphic.AnimationState.SetAnimation(0, animName, loop);
    }
}
