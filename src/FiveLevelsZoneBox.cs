/*
 * Shows the result popup after a level in the activity's run. On show it reads the stored item and
 * level position from the user data model, moves the level index forward on a win or back to zero
 * on a loss, and plays the Spine character and text-logo animations that match the new position.
 * When the index reaches the item's level count, Complete grants the item's rewards, closes the
 * activity and reveals the completion panel, whose continue button later leads to the map.
 * Otherwise continue re-enters the level at the stored index and close returns to the map. The win
 * flag comes from the data passed in when the panel is shown.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using QuabeRex;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

public class FiveLevelsZoneBox : PopupPanel

{

    [SerializeField]
    public Transform _progress;

    [SerializeField]
    public Button _continueBtn;

    [SerializeField]
    public Button _closeBtn;

    public SkeletonGraphic[] _skeletonGraphic;
    private Spine.AnimationState _animationState;

    public Sprite _retryImage;

    public Color _retryColor;

    public Transform _complete;

    public SkeletonGraphic _logo;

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

    /// <summary>
    /// Clamps the stored item index into 1..item count and writes it back before the lookup, so the
    /// lookup uses the config's 1-based keys; for example, a stored 0 with three items becomes 1.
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
    /// The setter clamps into -1..level count inclusive. The count itself is a legal value that
    /// means every level is done, and -1 is what Complete stores after the rewards are claimed. For
    /// example, with five level ids, assigning 6 stores 5.
    /// </summary>
    private int _levelIndex
    {
        set
        {
            _dataModel.CurrentLevelIndex = Mathf.Clamp(value, -1, _currentItem._levelIds.Count);
        }
        get
        {
            return _dataModel.CurrentLevelIndex;
        }
    }

    /// <summary>
    /// Reads the win flag from the show data and also persists it to the data model. With no show
    /// data it returns false and leaves the stored flag untouched.
    /// </summary>
    private bool _levelSuccess
    {
        get
        {
            if (this._popupPanelAnimInfo.data != null)
            {
                _dataModel.LevelSuccessState = (bool)this._popupPanelAnimInfo.data;
                return _dataModel.LevelSuccessState;
            }
            return false;
        }
    }

    /// <summary>
    /// Escape is treated like the close button whenever the base panel allows it.
    /// </summary>
    public override bool CanEscape()
    {
        if(base.CanEscape())
        {
            OnClickClose();
            return true;
        }
        return false;
    }
    void Start()
    {
        _continueBtn.onClick.AddListener(OnClickContinue);

        _closeBtn.onClick.AddListener(OnClickClose);
    }


    /// <summary>
    /// Set only by Complete. It switches the continue button from replaying a level to leaving for
    /// the map.
    /// </summary>
    private bool _passActivity;

    /// <summary>
    /// After completion this plays the final logo animation and flies away the reward icons created
    /// by DelayPlayAnimation5 before going to the map, or goes straight there if none exist yet.
    /// Before completion it enters the level at the current index and hides this box in the entry
    /// callback.
    /// </summary>
    private void OnClickContinue()
    {
        if(_passActivity)
        {
            _logo.AnimationState.SetAnimation(0, "wanshengjie_wenzi3", false);
            if(_rewards != null)
            {
                AnimationManager.Instance.RewardDisappearOrigin(_rewards, 0.2f, -0.1f, 0, GotoMap);
            }
            else
            {
                GotoMap();
            }
            _continueBtn.gameObject.SetActive(false);
        }
        else
        {
            // The index is below the level count here, because reaching the count routes to
            // Complete in OnShowEffectStart.
            int levelId = _currentItem._levelIds[_levelIndex];
            MiscUtils.EnterLevel(levelId, true, LevelLaunchSource.FiveLevelsZone, null, () =>
            {
                PopupPanelManager.Current.HideGeneralBox<FiveLevelsZoneBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.OK);
            });
        }
        SoundManager.Instance.SetButtonOn();
    }

    private void GotoMap()
    {
        QuabeRex.Singleton<GameManager>.Instance.GotoMapScene();
        PopupPanelManager.Current.HideGeneralBox<FiveLevelsZoneBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.OK);
    }

    private void OnClickClose()
    {
        QuabeRex.Singleton<GameManager>.Instance.GotoMapScene();
        SoundManager.Instance.SetButtonOn();
        PopupPanelManager.Current.HideGeneralBox<FiveLevelsZoneBox>(this, PopupPanelWayType.Normal, PopupPanelCloseType.Close);
    }

    private int _lastLevelIndex;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();

        // Keeps the pre-change index so the progress bar can animate from it.
        _lastLevelIndex = _levelIndex;

        // A win increments the index and a loss resets it to 0, both through the clamping setter.
        // For example, index 2 becomes 3 after a win and 0 after a loss.
        _levelIndex = _levelSuccess ? ++_levelIndex : 0;

        if (!_levelSuccess)
        {
            SetAnimationByLevelIndex(0, true);
        }
        else
        {
            // The animation index is clamped to 0..5 because SetAnimationByLevelIndex only handles
            // those cases. Each win also grants one energy.
            SetAnimationByLevelIndex(Mathf.Clamp(_levelIndex, 0, 5), true);
            QuabeRex.Singleton<GameManager>.Instance.User.GetAward(new SystemAwardItem(SysteItemType.Energy, 1, 1), AwardGainType.FiveLevelsZone);
        }

        // Reaching the level count ends the run, so the progress bar and button label updates
        // below are skipped.
        if(_levelIndex >= _currentItem._levelIds.Count)
        {
            Complete();
            return;
        }

        ProgressElement pe = _progress.GetOrAddComponent<ProgressElement>();

        // The fourth argument is 1 after a win and the previous index after a loss, passed as a
        // float.
        pe.UpdateProgress(_lastLevelIndex, _levelIndex, _currentItem._levelIds.Count, 1.0f * (_levelSuccess ? 1 : _lastLevelIndex));

        pe.CreateRewardsIcon(_currentItem._rewards);

        string str = _levelSuccess ? "fiveLevelsZone.wingame.button" : "fiveLevelsZone.levelLose.button";
        _continueBtn.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey(str);
    }


    /// <summary>
    /// Reward icon transforms created by DelayPlayAnimation5. This stays null until that coroutine
    /// reaches its first wait's end.
    /// </summary>
    private List<Transform> _rewards;

    /// <summary>
    /// Hides the progress bar and both buttons. Continue reappears later from DelayPlayAnimation5,
    /// restyled as a claim button. It then grants the rewards, closes the activity, tracks the
    /// claim and marks the run as finished.
    /// </summary>
    private void Complete()
    {
        _passActivity = true;
        _complete.gameObject.SetActive(true);
        _progress.gameObject.SetActive(false);
        _continueBtn.gameObject.SetActive(false);
        _closeBtn.gameObject.SetActive(false);

        _continueBtn.GetComponentInChildren<Text>().text = LangConfig.Current.GetLangByKey("fiveLevelsZone.wingame.claim.button");
        _continueBtn.GetComponent<Image>().sprite = _retryImage;
        _continueBtn.GetComponentInChildren<Shadow>().effectColor = _retryColor;
        _continueBtn.GetComponentInChildren<Outline>().effectColor = _retryColor;

        QuabeRex.Singleton<GameManager>.Instance.User.GainAwards(_currentItem._rewards, AwardGainType.FiveLevelsZone);

        QuabeRex.Singleton<FiveLevelsZoneManager>.Instance.CloseActivity();

        Tracker.Instance.TrackFiveLevelsZoneGotAward();

        // -1 is the setter's lower bound and records that the rewards for this run were claimed.
        _levelIndex = -1;
    }

    /// <summary>
    /// Hides all four skeletons and shows the one for the index. Index 0 plays the "_2" variant
    /// with the "tryagain" logo, indexes 1 to 3 share the second skeleton, 4 uses the third, and 5
    /// uses the fourth through a delayed sequence. Any other index leaves all of them hidden.
    /// </summary>
    private void SetAnimationByLevelIndex(int index, bool loop)
    {
        _skeletonGraphic[0].gameObject.SetActive(false);
        _skeletonGraphic[1].gameObject.SetActive(false);
        _skeletonGraphic[2].gameObject.SetActive(false);
        _skeletonGraphic[3].gameObject.SetActive(false);

        string path = string.Format("xiuli_{0}", index);
        switch (index)
        {
            case 0:
                _skeletonGraphic[0].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[0].AnimationState;
                _animationState.SetAnimation(0, string.Format("{0}_2", path), loop);
                StartCoroutine(TextAnimation("tryagain"));
                break;
            case 1:
            case 2:
            case 3:
                _skeletonGraphic[1].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[1].AnimationState;
                _animationState.SetAnimation(0, path, loop);
                StartCoroutine(TextAnimation("welldone"));
                break;
            case 4:
                _skeletonGraphic[2].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[2].AnimationState;
                _animationState.SetAnimation(0, path, loop);
                StartCoroutine(TextAnimation("welldone"));
                break;
            case 5:
                _skeletonGraphic[3].gameObject.SetActive(true);
                _animationState = _skeletonGraphic[3].AnimationState;
                StartCoroutine(DelayPlayAnimation5());
                StartCoroutine(TextAnimation("awesome"));
                break;
        }
    }

    /// <summary>
    /// Reinitializes the logo with the given skin and hooks LogoLoop. It starts the intro animation
    /// frozen at time scale 0 for half a second, then lets it run and sets the logo colour to
    /// white.
    /// </summary>
    IEnumerator TextAnimation(string name)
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

    /// <summary>
    /// Runs when the intro finishes, switches the logo to its looping animation, and unhooks itself
    /// so it fires once per TextAnimation call.
    /// </summary>
    private void LogoLoop(TrackEntry entry)
    {
        _logo.AnimationState.SetAnimation(0, "wanshengjie_wenzi2", true);
        _logo.AnimationState.Complete -= LogoLoop;
    }

    /// <summary>
    /// Plays the intro once. After 2.7 s it creates the reward icons under the "Target" child of
    /// the completion panel. After one more second it shows continue and starts a looping animation
    /// on track 1, which layers over track 0.
    /// </summary>
    IEnumerator DelayPlayAnimation5()
    {
        _animationState.SetAnimation(0, "xiuli_5_1", false);
        yield return new WaitForSeconds(2.7f);
        Transform parent = _complete.transform.Find("Target");
        List<SystemAwardItem> awards = _currentItem._rewards;
        _rewards = MiscUtils.CreateGiftRewards(awards, parent);
        yield return new WaitForSeconds(1f);
        _continueBtn.gameObject.SetActive(true);
        _animationState.SetAnimation(1, "xiuli_5_2", true);

    }

}
