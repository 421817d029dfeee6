/*
 * Runs a spinning prize wheel inside an add-moves popup (AddFiveStep). UpdateView reads the user's
 * wheel data to pick the free, video, buy or cannot-roll state, and OnPlay acts on that state. A
 * spin asks the wheel data for the prize and its slot before turning, and tweens the wheel with
 * DOTween. DelayShowReward then highlights the slot and switches to ShowReward, so the claim or
 * play button can fly the icon and call GainAward. A prize that adds moves returns control to the
 * level and hides the popup; otherwise the wheel slides back and UpdateView runs again. Watching a
 * reward video, or failing to show one, grants a chance through Reward, which _isPlayingAd limits
 * to once per attempt.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using QuabeRex;
using QuabeRex.Utils;
using Random = UnityEngine.Random;

public class LuckWheelBox : MonoBehaviour {

    [SerializeField]
    private float customConst = 0.01f;
    public Transform _content;
    public Transform _wheelTran;
    public Button _playBtn;
    public GameObject _goBtnObj;
    public Text _buyPrice;
    public Button _claimBtn;
    public Text _calimBtnText;
    public GameObject _claimDisableObj;
    public Image[] _awardIcon;
    public GameObject[] _selectBk;
    public GameObject[] _lightFlash;
    private Image[] _lightFlashImages;
    public AnimationCurve _lightFlashEffectCurve;
    public GameObject _playBlueBk;
    public GameObject _playGreenBk;
    public Image _playBtBk;
    public GameObject _goBtnTextObj;
    public GameObject _BuyBtnTextObj;
    public Text _goBtnBlueText;
    public Text _buyBtnText;
    public Text _videoBtnText;
    public GameObject _freeIcon;
    public GameObject _videoBtnObj;
    public Button _videoBtn;
    public GameObject _tipObj;
    public GameObject _buyTip;
    public Text _coldDownText;
    public Text _coldDownDesText;
    public GameObject _rewardObj;
    public Image _reawrdIcon;
    public GameObject _rewardLight;
    public AnimationCurve _showRewardScaleCurve;
    public AnimationCurve _downSpeedCurve;
    public Transform _rewardIconObj;
    public Transform _rewardIconScaleObj;
    public AnimationCurve _rewardIconScaleCurve;
    public Transform _flyTargetPos;
    public AnimationCurve _topFlyCurveX;
    public AnimationCurve _topFlyCurveY;
    public AnimationCurve _bottomFlyCurveX;
    public AnimationCurve _bottomFlyCurveY;
	public AnimationCurve _scaleCurve;
    public AnimationCurve _playBtnCurveX;
    public AnimationCurve _playBtnCurveY;

    /// <summary>
    /// Easing for sliding _content up to the popup's centre before a spin; _luckWheelDownCurve
    /// eases the slide back to its local origin when the popup stays open.
    /// </summary>
    [SerializeField]
    private AnimationCurve _luckWheelUpCurve;
    [SerializeField]
    private AnimationCurve _luckWheelDownCurve;

    /// <summary>
    /// Owning add-moves popup; this class toggles its masks, button locks and play state around
    /// each spin, and passes it to HideAdd5Box once a moves prize is granted.
    /// </summary>
    [SerializeField]
    private AddFiveStep _addFive;
    
    /// <summary>
    /// Set while a reward video is being started or shown; OnPlay and CanEscape refuse input until
    /// the ad closes or fails, or DelayHandleBlock clears it.
    /// </summary>
    private bool isBlock = false;
    /// <summary>
    /// Set once a prize has ended the wheel session (moves granted, or the wheel data no longer
    /// allows showing); OnPlay ignores input from then on.
    /// </summary>
    private bool isClose = false;
    /// <summary>
    /// Divisor for the angle bands in GetLightIndexByAngle; at 2 the four light groups cycle every
    /// 180 degrees of wheel rotation.
    /// </summary>
    private float _lightSpeed = 2;
    /// <summary>
    /// Prize chosen by the wheel data in OnClickGo before the spin starts; DelayShowReward,
    /// PlayFlyEffect and GainAward read its first or every award item.
    /// </summary>
    private Add5RouletteConfigItem _currentAwardItem;

    /// <summary>
    /// UpdateView picks among the view states, OnClickGo sets Rolling, DelayShowReward sets
    /// ShowReward and the claim paths set GainReawrd; OnPlay, CanEscape and OnEnable branch on the
    /// result.
    /// </summary>
    public enum LuckWheelState
    {
        Init,
        FreeView,
        VideoView,
        BuyView,
        Rolling,
        Stoping,
        ShowReward,
        GainReawrd,
        CanNotRoll,
    }

    /// <summary>
    /// Set before Reward may run; Reward clears it, so repeated ad callbacks or failure paths grant
    /// at most one chance per attempt.
    /// </summary>
    private bool _isPlayingAd = false;
    /// <summary>
    /// Wheel slot of _currentAwardItem, from GetWheelAngle; it indexes _selectBk and _awardIcon and
    /// sets the reward icon's rotation in 45-degree steps.
    /// </summary>
    private int _selectIndex;
    private float _delayShowRewardTime = 0.5f;
    /// <summary>
    /// Seconds for the main spin tween in OnClickGo.
    /// </summary>
    private float rollingTime = 3;

    private float _playFlashLightLastTime = 0;
    private bool _isShowFlashLight = false;
    private bool _isStopColdDown = false;


    private LuckWheelState _currentWheelState = LuckWheelState.Init;


    /// <summary>
    /// UpdateView runs first so the switch below sees the freshly chosen state; the reward overlay,
    /// lights and slot highlights left from any earlier spin are reset.
    /// </summary>
    void OnEnable()
    {
        UpdateView();
        _buyPrice.text = CommonConfig.add5RouletteDiamond.ToString();
        _rewardObj.gameObject.SetActive(false);
        _rewardLight.SetActive(false);
        SetFlashLightVisible(false);
        HideSelectBk();
        _calimBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
        _coldDownDesText.text = LangConfig.Current.GetLangByKey("add5Roulette.time.desc");
        InitAwards();
        // Sets the video button, buy tip and free icon again for the three view states; other
        // states keep what UpdateView set.
        switch (_currentWheelState)
        {
            case LuckWheelState.BuyView:
                _videoBtnObj.SetActive(false);
                _buyTip.SetActive(true);
                _freeIcon.SetActive(false);
                break;
            case LuckWheelState.VideoView:
                _videoBtnObj.SetActive(true);
                _buyTip.SetActive(true);
                _freeIcon.SetActive(false);
                break;
            case LuckWheelState.FreeView:
                _videoBtnObj.SetActive(false);
                _buyTip.SetActive(false);
                // The free badge shows only when the free chance did not come from a watched
                // video.
                _freeIcon.SetActive(!GameManager.Instance.User.luckWheelModelData.VideoFreeChance);
                break;
        }
        // Caches each light's Image component, one per _lightFlash entry.
        _lightFlashImages = new Image[_lightFlash.Length];
        for(int i = 0; i < _lightFlash.Length; i++)
        {
            _lightFlashImages[i] = _lightFlash[i].GetComponent<Image>();
        }
    }

    /// <summary>
    /// Hides the video button in VideoView; other states are left untouched.
    /// </summary>
    private void HideTips()
    {
        switch (_currentWheelState)
        {
            case LuckWheelState.BuyView:
                break;
            case LuckWheelState.VideoView:
                _videoBtnObj.SetActive(false);
                break;
            case LuckWheelState.FreeView:
                break;
        }
    }

    /// <summary>
    /// Coroutine that pops the tip (and, in VideoView, the video button) from zero to full scale
    /// over changeTime, then waits that long so a caller can yield on it.
    /// </summary>
    IEnumerator ShowTips()
    {
        float changeTime = 0.5f;
        switch (_currentWheelState)
        {
            case LuckWheelState.BuyView:
                _tipObj.SetActive(true);
                _tipObj.transform.localScale = Vector3.zero;
                _tipObj.transform.DOScale(1, changeTime);
                break;
            case LuckWheelState.FreeView:
                break;
            case LuckWheelState.VideoView:
                _tipObj.SetActive(true);
                _tipObj.transform.localScale = Vector3.zero;
                _tipObj.transform.DOScale(1, changeTime);
                _videoBtnObj.SetActive(true);
                _videoBtnObj.transform.localScale = Vector3.zero;
                _videoBtnObj.transform.DOScale(1, changeTime);
                break;
        }
        yield return new WaitForSeconds(changeTime);
    }

    protected void OnShowEffectDone()
    {
    }

    /// <summary>
    /// Records the new state; a call with the current state returns early, and the switch adds no
    /// further work.
    /// </summary>
    void SetState(LuckWheelState state)
    {
        if(state == _currentWheelState) return;
        _currentWheelState = state;
        switch (state)
        {
            case LuckWheelState.FreeView:
                break;
            case LuckWheelState.VideoView:
                break;
            case LuckWheelState.BuyView:
                break;
            case LuckWheelState.Rolling:
                break;
            case LuckWheelState.ShowReward:
                break;
            case LuckWheelState.CanNotRoll:
                break;
        }
    }

    /// <summary>
    /// While a spin's lights are on, each frame maps the wheel's current z angle, offset by 22.5
    /// degrees, to one of four light groups.
    /// </summary>
    void Update()
    {
        if (_isShowFlashLight)
        {
            _playFlashLightLastTime += Time.deltaTime;
            float angle = _wheelTran.transform.localEulerAngles.z;
            int index = GetLightIndexByAngle(angle + 22.5f);
            ShowFlashLightByIndex(index);
        }
    }

    /// <summary>
    /// Maps an angle to group 3, 2, 1 or 0 in bands of 90/_lightSpeed degrees, subtracting
    /// 360/_lightSpeed until it falls in range. With _lightSpeed 2, a wheel z of 100 becomes 122.5,
    /// which is below 135, so group 1; z 200 becomes 222.5, minus 180 is 42.5, so group 3.
    /// </summary>
    private int GetLightIndexByAngle(float angle)
    {
        if (angle < 90 / _lightSpeed) return 3;
        if (angle < 180 / _lightSpeed) return 2;
        if (angle < 270 / _lightSpeed) return 1;
        if (angle < 360 / _lightSpeed) return 0;
        if (angle < 0)
        {
            return GetLightIndexByAngle(angle + 360);
        }
        return GetLightIndexByAngle(angle - 360 / _lightSpeed);
    }

    /// <summary>
    /// Fills each slot icon from the first award item of the matching config entry, at 90% of its
    /// icon scale, and hides every slot highlight. Nothing happens if either array length differs
    /// from the config item count, and an entry with no award items keeps its current sprite.
    /// </summary>
    void InitAwards()
    {
        if (_awardIcon.Length != Add5RouletteConfig.Current.items.Count
            || _selectBk.Length != Add5RouletteConfig.Current.items.Count)
        {
            return;
        }
        for (int i = 0; i < _awardIcon.Length; i++)
        {
            if (Add5RouletteConfig.Current.items[i].awardItems.Count != 0)
            {
                var data = Add5RouletteConfig.Current.items[i].awardItems[0];
                _awardIcon[i].sprite = AssetUtility.GetSystemAwardSprite(data);
                _awardIcon[i].SetNativeSize();
                _awardIcon[i].transform.localScale = AssetUtility.GetAwardIconScale(data) * 0.9f;
            }
            _selectBk[i].SetActive(false);
        }
    }

    /// <summary>
    /// Back navigation is refused while an ad attempt blocks, during the spin (which stays Rolling
    /// through the reveal delay after the stop) and while a prize is shown or being collected.
    /// </summary>
    public bool CanEscape()
    {
        if (isBlock) return false;
        if (_currentWheelState == LuckWheelState.Rolling) return false;
        if (_currentWheelState == LuckWheelState.ShowReward
            || _currentWheelState == LuckWheelState.GainReawrd) return false;
        return true;
    }

    /// <summary>
    /// Main button: spins in FreeView, pays diamonds then spins in VideoView and BuyView, and
    /// collects the prize in ShowReward; other states, and any input once isBlock or isClose is
    /// set, are ignored.
    /// </summary>
    public void OnPlay()
    {
        if (isClose) return;
        if (isBlock) return;
        switch (_currentWheelState)
        {
            case LuckWheelState.FreeView:
                OnClickGo();
                break;
            case LuckWheelState.Rolling:
                break;
            case LuckWheelState.VideoView:
                OnClickBuy();
                break;
            case LuckWheelState.BuyView:
                OnClickBuy();
                break;
            case LuckWheelState.ShowReward:
                SetState(LuckWheelState.GainReawrd);
                PlayFlyEffect();
                break;
        }
    }

    /// <summary>
    /// The prize and stop angle come from the wheel data before any animation, so the result is
    /// fixed when the spin starts.
    /// </summary>
    private void OnClickGo()
    {
        _addFive.SetLuckWheelPlayState(true);
        _addFive.SetBelowMaskVisible(false);
        _addFive.SetAboveMaskVisible(true);
        _goBtnObj.SetActive(false);
        _calimBtnText.gameObject.SetActive(false);
        SetClaimBtnEnable(false);
        float angle = GameManager.Instance.User.luckWheelModelData.GetWheelAngle(out _currentAwardItem, out _selectIndex);
        // Slides the wheel to the popup centre, then spins; SetState(Rolling) below runs at once,
        // before either tween finishes, so OnPlay ignores input for the whole animation.
        _content.DOMove(_addFive._centerMiddlePos.position, 0.5f).SetEase(_luckWheelUpCurve).OnComplete(() =>
        {
            // Rotates three full turns plus the returned angle in the negative z direction, and
            // FastBeyond360 stops the tween from taking the shortest path. For an angle of 90 the
            // target is -1170 degrees over rollingTime seconds.
            _wheelTran.DOLocalRotate(new Vector3(0, 0, -360 * 3 - angle), rollingTime, RotateMode.FastBeyond360).SetEase(_downSpeedCurve).OnComplete(() =>
            {
                _calimBtnText.gameObject.SetActive(true);
                SetClaimBtnEnable(true);
                // The claim button is enabled here, but OnClickGainAward ignores it until
                // DelayShowReward sets ShowReward.
                StartCoroutine(DelayShowReward());
                // Also clears _isShowFlashLight, so Update stops cycling the lights.
                SetFlashLightVisible(false);
            });
        });
        ShowFlashLight();
        SetState(LuckWheelState.Rolling);
        GameManager.Instance.User.luckWheelModelData.TrackPlayWheel();
    }

    /// <summary>
    /// Claim button: acts only in ShowReward, so it cannot collect before the reveal ends or twice,
    /// and hides itself before the fly effect.
    /// </summary>
    public void OnClickGainAward()
    {
        if (_currentWheelState == LuckWheelState.ShowReward)
        {
            SetState(LuckWheelState.GainReawrd);
            SetClaimBtnEnable(false);
            _calimBtnText.gameObject.SetActive(false);
            PlayFlyEffect();
        }
    }

    /// <summary>
    /// After _delayShowRewardTime, highlights the winning slot and lays a separate reward icon over
    /// that slot's icon, rotated to the wheel angle plus 45 degrees per slot index. The icon and
    /// glow then grow to 1.2 times over half a second before the state becomes ShowReward.
    /// </summary>
    IEnumerator DelayShowReward()
    {
        yield return new WaitForSeconds(_delayShowRewardTime);
        _selectBk[_selectIndex].SetActive(true);
        float showAwardIconScaleTime = 0.5f;
        _rewardLight.SetActive(true);
        _rewardObj.gameObject.SetActive(true);
        _reawrdIcon.transform.eulerAngles = new Vector3(_wheelTran.transform.localEulerAngles.x, _wheelTran.transform.localEulerAngles.y, _wheelTran.transform.localEulerAngles.z + (_selectIndex * 45));
        // Forces the icon back to full alpha while keeping its colour.
        _reawrdIcon.color = new Color(_reawrdIcon.color.r, _reawrdIcon.color.g, _reawrdIcon.color.b, 1);
        _reawrdIcon.transform.localPosition = Vector3.zero;
        _reawrdIcon.transform.localScale = AssetUtility.GetAwardIconScale(_currentAwardItem.awardItems[0]) * 0.9f;
        _reawrdIcon.sprite = AssetUtility.GetSystemAwardSprite(_currentAwardItem.awardItems[0]);
        _reawrdIcon.SetNativeSize();
        // World position is copied from the slot icon after the local reset above, so the overlay
        // sits on the winning slot.
        _reawrdIcon.transform.position = _awardIcon[_selectIndex].transform.position;
        _rewardLight.transform.position = _awardIcon[_selectIndex].transform.position;
        _reawrdIcon.transform.DOScale(_reawrdIcon.transform.localScale * 1.2f, showAwardIconScaleTime).SetEase(_showRewardScaleCurve);
        _rewardLight.transform.DOScale(0.4f * 1.2f, showAwardIconScaleTime).SetEase(_showRewardScaleCurve);
        yield return new WaitForSeconds(showAwardIconScaleTime);
        _freeIcon.SetActive(false);
        SetState(LuckWheelState.ShowReward);
    }


    /// <summary>
    /// Flies the reward icon to _flyTargetPos, then grants the prize. When GainAward returns false
    /// the wheel slides back and the box refreshes for another spin; otherwise only the popup masks
    /// and play state are restored, because the session has ended.
    /// </summary>
    private void PlayFlyEffect()
    {
        _goBtnObj.SetActive(false);
        _rewardLight.SetActive(false);
        bool isAddOne = false;
        for (int i = 0; i < _currentAwardItem.awardItems.Count; i++)
        {
            if (_currentAwardItem.awardItems[i].type == SysteItemType.AddMove) isAddOne = true;
        }
        AssetUtility.PlayGainAwardEffect(_reawrdIcon, _flyTargetPos, _reawrdIcon.transform.localScale.x * 1.1f, () =>
        {
            bool gain = GainAward();
            if (!gain)
            {
                _content.DOLocalMove(Vector3.zero, 0.4f).SetEase(_luckWheelDownCurve).OnComplete(() =>
               {
                   _goBtnObj.SetActive(true);
                   _addFive.SetLuckWheelPlayState(false);
                   _addFive.SetBelowMaskVisible(true);
                   _addFive.SetAboveMaskVisible(false);
                   UpdateView();
               });
            }
            else
            {
                _addFive.SetLuckWheelPlayState(false);
                _addFive.SetBelowMaskVisible(true);
                _addFive.SetAboveMaskVisible(false);
            }
        });
    }

    /// <summary>
    /// If the price is above the user's cash, the diamond shop opens with the popup's buttons
    /// locked until the shop's close callback runs. Otherwise the cost is deducted, a bought chance
    /// is flagged and the spin starts at once.
    /// </summary>
    public void OnClickBuy()
    {
        if (CommonConfig.add5RouletteDiamond > GameManager.Instance.User.Cash)
        {
            _addFive.LockBtns(true);
            PopupPanelManager.Current.ShowDiamondShopBox(new DiamondShopBoxInfo(PaySourceVia.LuckWheel, null, null, () => _addFive.LockBtns(false)));
        }
        else
        {
            GameManager.Instance.User.ReduceCash(CommonConfig.add5RouletteDiamond, true, UseCashType.LuckWheel, -1, true);
            GameManager.Instance.User.luckWheelModelData.BuyFreeChance = true;
            // The view refreshes after the purchase; OnClickGo then sets Rolling whatever state
            // UpdateView chose.
            UpdateView();
            OnClickGo();
        }
    }

    /// <summary>
    /// Starts a reward-video attempt with isBlock set and both popup masks hidden. When no global
    /// video plays remain, no ad is ready or ShowAd fails, the chance is granted at once through
    /// Reward with PlayFailedWithReward and the block is lifted; otherwise the grant waits for the
    /// ad SDK callbacks.
    /// </summary>
    public void OnClickWatch()
    {
        isBlock = true;
        SetVideoMaskVisible(true);
        if (AdManager.Instance.GlobalRewardVideoRemainTimes <= 0)
        {
            _isPlayingAd = true;
            Reward(TrackAdsAction.PlayFailedWithReward);
            isBlock = false;
            SetVideoMaskVisible(false);
            return;
        }
        if (!AdSDK.isRewardReady())
        {
            _isPlayingAd = true;
            Reward(TrackAdsAction.PlayFailedWithReward);
            isBlock = false;
            SetVideoMaskVisible(false);
            return;
        }

        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ClickEntry, AdEntry.rewardVideoAd_LuckWheel);
        GameManager.Instance.EvtelorHelper.AdTrack (4);
        // Lifts the block after four seconds even if no ad callback has arrived, unless a spin is
        // in progress.
        StartCoroutine(DelayHandleBlock());
        if (!AdManager.Instance.ShowAd(AdEntry.rewardVideoAd_LuckWheel))
        {
            isBlock = false;
            SetVideoMaskVisible(false);
            _isPlayingAd = true;
            Reward(TrackAdsAction.PlayFailedWithReward);
            return;
        }
        // Set only after ShowAd succeeds, so a reward callback can grant the chance exactly once.
        _isPlayingAd = true;
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.BeginPlay, AdEntry.rewardVideoAd_LuckWheel);
        // Background music is paused for the ad and resumed in OnRewardVideoAdClosed.
        if (GameManager.Instance.User.MusicEnabled)
        {
            SoundManager.Instance.StopBGMusic();
        }
        return;
    }

    IEnumerator DelayHandleBlock()
    {
        yield return new WaitForSeconds(4);
        if (_currentWheelState != LuckWheelState.Rolling)
        {
            isBlock = false;
            SetVideoMaskVisible(false);
        }
    }

    /// <summary>
    /// true hides both popup masks for the ad; false restores the idle layout, with the below mask
    /// shown and the above mask hidden.
    /// </summary>
    private void SetVideoMaskVisible(bool isShow)
    {
        if (isShow)
        {
            _addFive.SetBelowMaskVisible(false);
            _addFive.SetAboveMaskVisible(false);
        }
        else
        {
            _addFive.SetBelowMaskVisible(true);
            _addFive.SetAboveMaskVisible(false);
        }
    }

    /// <summary>
    /// Subscribes to the static AdSDK reward-video events; OnDestroy removes the same handlers so a
    /// destroyed box is not called back.
    /// </summary>
    private void Awake()
    {
        AdSDK.AvidlyRewardDidClickCallback += OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback += OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback += OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback += OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback += OnRewardVideoAdDontReward;
    }

    private void OnDestroy()
    {
        AdSDK.AvidlyRewardDidClickCallback -= OnRewardVideoAdClicked;
        AdSDK.AvidlyRewardDidOpenCallback -= OnRewardVideoAdDisplayed;
        AdSDK.AvidlyRewardDidCloseCallback -= OnRewardVideoAdClosed;
        AdSDK.AvidlyRewardDidGivenCallback -= OnRewardVideoAdReward;
        AdSDK.AvidlyRewardDidAbandonCallback -= OnRewardVideoAdDontReward;
    }

    /// <summary>
    /// Chooses the view state from the wheel data in priority order. If showing is not allowed the
    /// state is CanNotRoll; a free chance gives FreeView; otherwise the paid button shows, with
    /// VideoView when video plays remain or BuyView when none do. Each path sets the button text,
    /// tips and the play button's breathing effect.
    /// </summary>
    void UpdateView()
    {
        _goBtnBlueText.text = LangConfig.Current.GetLangByKey("add5Roulette.button");
        _buyBtnText.text = LangConfig.Current.GetLangByKey("add5Roulette.go.button");
        _videoBtnText.text = LangConfig.Current.GetLangByKey("add5Roulette.watch.button");
        if (!GameManager.Instance.User.luckWheelModelData.CanShow())
        {
            _goBtnTextObj.SetActive(true);
            _BuyBtnTextObj.SetActive(false);
            _videoBtnObj.SetActive(false);
            RecoverPlayBtnEffect();
            // Seconds left until the next free chance: FreeTimeInvertal times 3600, minus the time
            // elapsed since LastFreeChanceTime. With FreeTimeInvertal 4 and 3600 elapsed, 10800
            // remain.
            long remainTime = (GameManager.Instance.User.luckWheelModelData.FreeTimeInvertal * 3600) - (TimeManager.Instance.ServerTimer.CurrentUtcTime() - GameManager.Instance.User.luckWheelModelData.LastFreeChanceTime);
            if (remainTime > 0)
            {
                _buyTip.SetActive(true);
                _isStopColdDown = false;
                // Each call starts a countdown coroutine, which ends when _isStopColdDown is set
                // or the time runs out.
                StartCoroutine(PlayFreeTimeColdDown());

            }
            else
            {
                _isStopColdDown = true;
            }
            // OnPlay has no case for CanNotRoll, so the button does nothing in this state.
            SetState(LuckWheelState.CanNotRoll);
        }
        else if (GameManager.Instance.User.luckWheelModelData.HaveFreeChance())
        {
            SetPlayBtnState(false);
            _goBtnTextObj.SetActive(true);
            _BuyBtnTextObj.SetActive(false);
            _freeIcon.SetActive(!GameManager.Instance.User.luckWheelModelData.VideoFreeChance);
            _buyTip.SetActive(false);
            _videoBtnObj.SetActive(false);
            // No countdown while a free chance is available; a running countdown loop exits at its
            // next check.
            _isStopColdDown = true;
            SetState(LuckWheelState.FreeView);
            RecoverPlayBtnEffect();
        }
        else
        {
            SetPlayBtnState(true);
            _goBtnTextObj.SetActive(false);
            _BuyBtnTextObj.SetActive(true);
            _buyTip.SetActive(true);
            _freeIcon.SetActive(false);
            if (GameManager.Instance.User.luckWheelModelData.HaveVideoTimes())
            {
                _videoBtnObj.SetActive(true);
                // The play button stops breathing while the video button is offered; the other
                // paths restore the breath effect.
                StopPlayBtnEffect();
                Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.ShowEntry, AdEntry.rewardVideoAd_LuckWheel);
                SetState(LuckWheelState.VideoView);
            }
            else
            {
                _videoBtnObj.SetActive(false);
                SetState(LuckWheelState.BuyView);
                RecoverPlayBtnEffect();
            }
            // The paid views also show the countdown to the next free chance.
            _isStopColdDown = false;
            StartCoroutine(PlayFreeTimeColdDown());
        }
    }


    private void OnRewardVideoAdClicked(string value, string msg)
    {
    }

    private void OnRewardVideoAdDisplayed(string value, string msg)
    {
    }


    /// <summary>
    /// Shared ending for every ad: resumes music if it is enabled and lifts the block; the reward
    /// and abandon handlers call it too.
    /// </summary>
    void OnRewardVideoAdClosed(string value, string msg = "")
    {
        if (GameManager.Instance.User.MusicEnabled)
        {
            SoundManager.Instance.ResumeBGMusic();
        }
        isBlock = false;
        SetVideoMaskVisible(false);
    }

    /// <summary>
    /// Grants the chance before closing; Reward does nothing unless OnClickWatch set _isPlayingAd.
    /// </summary>
    void OnRewardVideoAdReward(string value, string msg)
    {
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayOver, AdEntry.rewardVideoAd_LuckWheel);
        Reward();
        OnRewardVideoAdClosed(string.Empty, string.Empty);
    }

    void OnRewardVideoAdDontReward(string value, string msg)
    {
        Tracker.Instance.TrackAds(TrackAdsType.AppLovin, TrackAdsAction.PlayFailed, AdEntry.rewardVideoAd_LuckWheel);
        OnRewardVideoAdClosed(string.Empty, string.Empty);
    }

    /// <summary>
    /// Grants one video-earned chance and clears _isPlayingAd first, so later calls do nothing
    /// until the next attempt. The global play counter rises only while plays remain, so a failure
    /// path reached with none left does not count. The default action is not tracked here, because
    /// the reward callback already tracked PlayOver. UpdateView then moves the box to the state
    /// that fits the new chance.
    /// </summary>
    void Reward(TrackAdsAction action = TrackAdsAction.RewardBonus)
    {
        if (!_isPlayingAd) return;
        _isPlayingAd = false;
        var userModel = GameManager.Instance.User;
        if (AdManager.Instance.GlobalRewardVideoRemainTimes > 0)
        {
            userModel.RewardVideoPlayTimes++;
        }
        userModel.luckWheelModelData.AddVideoTimes();
        var adEleData = userModel.AdData.GetAdElementData(AdSlot.addStep);
        adEleData.AdPlayTimes++;
        adEleData.LastShowTime = TimeUtil.GetTimeStamp(TimeUtil.TimeUnit.Seconds);
        GameManager.Instance.User.luckWheelModelData.VideoFreeChance = true;
        if (action != TrackAdsAction.RewardBonus)
        {
            Tracker.Instance.TrackAds(TrackAdsType.AppLovin, action, AdEntry.rewardVideoAd_LuckWheel);
        }
        UpdateView();
    }

    /// <summary>
    /// Swaps the play button background to the green (buy) or blue (go) template sprite and shows
    /// the matching label, re-enabling raycasts on the background.
    /// </summary>
    private void SetPlayBtnState(bool isBuy)
    {
        _playBtBk.raycastTarget = true;
        if (isBuy)
        {
            _playBtBk.sprite = _playGreenBk.GetComponent<Image>().sprite;
            _BuyBtnTextObj.SetActive(true);
            _goBtnTextObj.SetActive(false);
        }
        else
        {
            _playBtBk.sprite = _playBlueBk.GetComponent<Image>().sprite;
            _BuyBtnTextObj.SetActive(false);
            _goBtnTextObj.SetActive(true);
        }
    }

    private void ShowFlashLight()
    {
        _isShowFlashLight = true;
    }

    /// <summary>
    /// Shows the lights whose index modulo 4 equals the group and hides the rest; with eight lights
    /// and group 1, lights 1 and 5 are on.
    /// </summary>
    private void ShowFlashLightByIndex(int index)
    {
        int center = 4;
        int count = _lightFlash.Length;
        _playFlashLightLastTime = 0;

        for (int i = 0; i < count; i++)
        {
            bool isShow = i % center == index;
            if (isShow)
            {
                _lightFlash[i].SetActive(true);
            }
            else
            {
                _lightFlash[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets every light to the given visibility and always stops the Update cycling, even when
    /// showing them.
    /// </summary>
    private void SetFlashLightVisible(bool isVisible)
    {
        for(int i = 0; i < _lightFlash.Length; i++)
        {
            _lightFlash[i].SetActive(isVisible);
        }
        _isShowFlashLight = false;
    }

    private void HideSelectBk()
    {
        for (int i = 0; i < _selectBk.Length; i++)
        {
            _selectBk[i].SetActive(false);
        }
    }

    /// <summary>
    /// Refreshes the countdown text once a second as hours:minutes:seconds; at zero it re-runs
    /// UpdateView, which can move the box out of CanNotRoll, and stops.
    /// </summary>
    IEnumerator PlayFreeTimeColdDown()
    {
        while (!_isStopColdDown)
        {
            long coldDownTime = (GameManager.Instance.User.luckWheelModelData.FreeTimeInvertal * 3600) - (TimeManager.Instance.ServerTimer.CurrentUtcTime() - GameManager.Instance.User.luckWheelModelData.LastFreeChanceTime);
            if (coldDownTime <= 0)
            {
                UpdateView();
                yield break;
            }
            // For 3725 seconds left: 3725/3600 = 1, 125/60 = 2, 125%60 = 5, shown as 01:02:05.
            _coldDownText.text = string.Format("{0:00}:{1:00}:{2:00}", coldDownTime / 3600, coldDownTime % 3600 / 60, coldDownTime % 3600 % 60);
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Applies the prize and uses up the chance in the wheel data. Every AddMove item adds its
    /// count to the level's moves, hands control back to the level, hides the add-moves popup and
    /// marks the box closed. Returns true when the session ends (moves granted, or showing no
    /// longer allowed) and false when the box stays open for another spin.
    /// </summary>
    bool GainAward()
    {
        GameManager.Instance.User.luckWheelModelData.GainAward(_currentAwardItem);
        GameManager.Instance.User.luckWheelModelData.UseOneChance(_currentAwardItem.awardItems[0]);
        bool hasAddItem = false;
		for(int i = 0; i < _currentAwardItem.awardItems.Count; i++)
		{
			if(_currentAwardItem.awardItems[i].type == SysteItemType.AddMove) 
            {
                hasAddItem = true;
                SoundManager.Instance.AddFiveStep ();
                SoundManager.Instance.PlayLevelBGM(GameManager.Instance.currLevel);
                LevelController.Current.levelLog.addFiveStep += 1;
                LevelController.Current.level.moves += _currentAwardItem.awardItems[i].num;

                LevelController.Current.BackToControl();
                Tracker.Instance.TrackGotFiveMoves(1, 3);
                PopupPanelManager.Current.HideAdd5Box(_addFive, PopupPanelCloseType.OK);
                GameManager.Instance.User.luckWheelModelData.ReSetLevelData(false);
                isClose = true;
            }
		}
        GameManager.Instance.User.luckWheelModelData.AddPlayTimes();
        HideSelectBk();
        if (!hasAddItem)
        {
            if (!GameManager.Instance.User.luckWheelModelData.CanShow())
            {
                isClose = true;
                _addFive.RecoverAddFiveBtnEffect();
                return true;
            }
            else
            {
                return false;
            }
        }
        return true;
    }

    private void SetPlayBtnEffect(bool isShow)
    {

    }
    /// <summary>
    /// Turns off the button's idle animation if it has a UIElementEffect; RecoverPlayBtnEffect
    /// restores the breath animation.
    /// </summary>
    private void StopPlayBtnEffect()
    {
        UIElementEffect effect = _playBtn.GetComponent<UIElementEffect>();
        if (effect != null)
        {
            effect.SetNormalEffectAnim(UIElementNormalEffectType.None);
        }
    }
    private void RecoverPlayBtnEffect()
    {
        UIElementEffect effect = _playBtn.GetComponent<UIElementEffect>();
        if (effect != null)
        {
            effect.SetNormalEffectAnim(UIElementNormalEffectType.Breath);
        }
    }

    /// <summary>
    /// Shows the claim button or the disabled claim object, one at a time.
    /// </summary>
    private void SetClaimBtnEnable(bool isEnable)
    {
        _claimBtn.gameObject.SetActive(isEnable);
        _claimDisableObj.SetActive(!isEnable);
    }
}
