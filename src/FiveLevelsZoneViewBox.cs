/*
 * Popup opened from the map entry. It shows either a first-time tip panel or the start panel with
 * progress and a character animation, and both buttons enter the level at the stored index. Open
 * picks the state at show time, and a set FirstEnter flag forces Tip. LateUpdate writes the
 * countdown into the visible panel every frame. FirstEnter is cleared on close, on level entry,
 * and before saving at quit.
 */
using QuabeRex;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Spine;

public class FiveLevelsZoneViewBox : PopupPanel
{
    [SerializeField]
    public Transform _tipPanel;

    [SerializeField]
    public Transform _tipTime;

    [SerializeField]
    public Button _tipBtn;

    [Space(10)]
    private Spine.AnimationState _animationState;
    public SkeletonGraphic[] _skeletonGraphic;

    [SerializeField]
    public Transform _startPanel;
    [SerializeField]
    public Transform _startTime;
    [SerializeField]
    public Button _startBtn;

    public Transform _progress;

    private FiveLevelsZoneConfig _config
    {
        get
        {
            return ConfigUtils.GetConfig<FiveLevelsZoneConfig>();
        }
    }
    private FiveLevelsZoneDataModel _dataModel
    {
        get
        {
            return QuabeRex.Singleton<GameManager>.Instance.User.GetDataModel<FiveLevelsZoneDataModel>();
        }
    }

    private enum FiveLevelsZoneState
    {
        None,
        Tip,
        Start,
    }

    private FiveLevelsZoneState CurrentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            _currentState = value;
        }
    }

    private string _countDownText
    {
        get
        {
            return QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.CountdownText;
        }
    }

    /// <summary>
    /// Uses the same 1-based clamp and write-back as the result box.
    /// </summary>
    private FiveLevelsZoneItem _currentItem
    {
        get
        {
            _dataModel.CurrentItemIndex = Mathf.Clamp(_dataModel.CurrentItemIndex, 1, _config._items.Count);
            return _config.Get(_dataModel.CurrentItemIndex);
        }
    }

    /// <summary>
    /// Clamps into 0..count-1 and writes back so the value always indexes _levelIds. For example,
    /// the -1 left after a claim becomes 0, and a stored 5 with five levels becomes 4.
    /// </summary>
    private int _levelIndex
    {
        get
        {
            _dataModel.CurrentLevelIndex = Mathf.Clamp(_dataModel.CurrentLevelIndex, 0, _currentItem._levelIds.Count - 1);
            return _dataModel.CurrentLevelIndex;
        }
    }


    private FiveLevelsZoneState _currentState = FiveLevelsZoneState.None;


    public override bool CanEscape()
    {
        if(base.CanEscape())
        {
            OnClickClose();
            return true;
        }
        return false;
    }

    protected override void Awake()
    {
        base.Awake();
        Init();
        // Registered for the panel's lifetime, so the flag is also cleared when the app quits with
        // this panel open.
        QuabeRex.EventManager.RegisterEvent(TTEvent.OnApplicationQuitBeforeSave.ToString(), CheckFirstEnter);
    }

    protected override void OnDestroy()
    {
        QuabeRex.EventManager.UnregisterEvent(TTEvent.OnApplicationQuitBeforeSave.ToString(), CheckFirstEnter);
        base.OnDestroy();
    }

    // 打开盒子动画时调用
    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        Open(FiveLevelsZoneState.Start);
    }

    /// <summary>
    /// Refreshes only the visible panel's countdown; in state None nothing is written.
    /// </summary>
    private void LateUpdate()
    {
        if (CurrentState == FiveLevelsZoneState.Tip)
        {
            SetText(_tipTime, _countDownText);
        }
        else if (CurrentState == FiveLevelsZoneState.Start)
        {
            SetText(_startTime, _countDownText);
        }
    }

    /// <summary>
    /// Called once from Awake, so each button listener is added only once.
    /// </summary>
    private void Init()
    {
        // The tip panel
        SetText(_tipPanel, LangConfig.Current.GetLangByKey("fiveLevelsZone.guidance.desc"));
        _tipBtn.onClick.AddListener(OnClickTip);
        SetText(_tipBtn.transform, LangConfig.Current.GetLangByKey("fiveLevelsZone.guidance.button"));
        // The start panel
        SetText(_startPanel, LangConfig.Current.GetLangByKey("fiveLevelsZone.startgame.desc"));
        _startBtn.onClick.AddListener(OnClickStart);
        SetText(_startBtn.transform, LangConfig.Current.GetLangByKey("fiveLevelsZone.startgame.button"));
    }

    private void SetText(Transform parent, string desc)
    {
        parent.GetComponentInChildren<Text>().text = desc;
    }


    private void OnClickClose()
    {
        CheckFirstEnter();
        SoundManager.Instance.WindowClose();
        PopupPanelManager.Current.HideGeneralBox<FiveLevelsZoneViewBox>(this, PopupPanelWayType.SLIDE_DOWN, PopupPanelCloseType.Close);
    }

    /// <summary>
    /// The tip button enters the level just like start, plus a tracking call.
    /// </summary>
    private void OnClickTip()
    {
        OnClickStart();
        Tracker.Instance.TrackFiveLevelsZoneActivity(1);
    }

    private void OnClickStart()
    {
        int levelId = _currentItem._levelIds[_levelIndex];
        // CheckFirstEnter runs as the entry callback, so the tip shows only until the first level
        // is entered.
        MiscUtils.EnterLevel(levelId, true, LevelLaunchSource.FiveLevelsZone, null, CheckFirstEnter);
        SoundManager.Instance.SetButtonOn();
    }

    public override void BoxOverlayClick()
    {
        base.BoxOverlayClick();
        OnClickClose();
    }

    private void CheckFirstEnter()
    {
        if (_dataModel.FirstEnter)
        {
            _dataModel.FirstEnter = false;
        }
    }

    /// <summary>
    /// The requested state is overridden by Tip while FirstEnter is set. Both panels are hidden
    /// first, so only the chosen panel ends up visible.
    /// </summary>
    private void Open(FiveLevelsZoneState state)
    {
        CurrentState = state;
        if (_dataModel.FirstEnter)
        {
            CurrentState = FiveLevelsZoneState.Tip;
            Tracker.Instance.TrackFiveLevelsZoneActivity(0);
        }

        _tipPanel.gameObject.SetActive(false);
        _startPanel.gameObject.SetActive(false);

        switch (CurrentState)
        {
            case FiveLevelsZoneState.Tip:
                _tipPanel.gameObject.SetActive(true);
                break;
            case FiveLevelsZoneState.Start:
                _startPanel.gameObject.SetActive(true);
                InitProgress();
                SetAnimationByLevelIndex(_levelIndex, true);
                break;
        }

        SoundManager.Instance.WindowOpen();
    }

    /// <summary>
    /// Passes the same index as both start and end, so the bar shows the position without moving.
    /// It expects a ProgressElement already on the object, since GetComponent does not add one.
    /// </summary>
    private void InitProgress()
    {
        ProgressElement pe = _progress.GetComponent<ProgressElement>();

        pe.UpdateProgress(_levelIndex, _levelIndex, _currentItem._levelIds.Count);

        pe.CreateRewardsIcon(_currentItem._rewards);
    }

    /// <summary>
    /// Hides the three skeletons and shows one for the index: 0 uses the first, 1 to 3 the second,
    /// and 4 the third. At index 0 the clip suffix follows the stored win flag, so after a loss it
    /// plays "xiuli_0_2" and after a win "xiuli_0_1".
    /// </summary>
    private void SetAnimationByLevelIndex(int index, bool loop)
    {
        _skeletonGraphic[0].gameObject.SetActive(false);
        _skeletonGraphic[1].gameObject.SetActive(false);
        _skeletonGraphic[2].gameObject.SetActive(false);

        string path = string.Format("xiuli_{0}", index);
        switch (index)
        {
            case 0:
                _skeletonGraphic[0].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[0].AnimationState;
                path = string.Format(string.Format("{0}_{1}", path, _dataModel.LevelSuccessState ? 1 : 2));
                break;
            case 1:
            case 2:
            case 3:
                _skeletonGraphic[1].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[1].AnimationState;
                break;
            case 4:
                _skeletonGraphic[2].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[2].AnimationState;
                break;
        }

        _animationState.SetAnimation(0, path, loop);
    }
}
