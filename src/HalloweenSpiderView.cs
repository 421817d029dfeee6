/*
 * Shows a clickable spider over the map during the Halloween event and may turn a click into a
 * diamond award, an interstitial ad, or both. Start spawns the Spine spider and launches
 * SpiderAnimation, which runs as a repeating cycle: an idle wait, a wait for any ad to close and
 * for the spider ad entry to be playable, and then three animation stages timed by their clip
 * lengths. OnClickSpider uses the first click in each cycle, rolls the outcome with
 * CalculateRandom and hands off to AwardDiamond and the ad event. Pause and ResumePause come
 * through the event manager and hide or restore the view; the static cheat methods edit the saved
 * diamond state.
 */
using UnityEngine;
using System.Collections;
using Spine;
using Spine.Unity;
using QuabeRex.Utils;

public class HalloweenSpiderView : MonoBehaviour
{
    private enum AnimationClip
    {
        None,
        wazi_1,
        wazi_2,
        wazi_3,
        zuanshiwazi_1,
        zuanshiwazi_2,
        zuanshiwazi_3,
        wazi_jingtai
    }

    private const string _viewPath = "Map/Spider/HalloweenSpiderView";

    /// <summary>
    /// Set only by Pause, so ResumePause does nothing until the view has been paused at least once.
    /// </summary>
    private bool _canResume;

    private const string _spiderPath = "Map/Spider/SpineSpider";
    private const string _ghostPath = "Map/Spider/SpineGhost";
    private Transform _spiderTransform;
    private Transform _btnConfirm;
    private SkeletonAnimation _animation;

    /// <summary>
    /// True during the idle part of a cycle, before the spider appears; OnDestroy tracks an early
    /// exit only when this is false.
    /// </summary>
    private bool _canClose;

    private bool _showAd;
    private bool _showReward;
    /// <summary>
    /// Set when the spider interstitial is requested and cleared by the close callback;
    /// SpiderAnimation will not start a new cycle while it is true.
    /// </summary>
    private bool _adShowing;
    /// <summary>
    /// Allows only one handled click per cycle; cleared at the start of each spider appearance.
    /// </summary>
    private bool _isClick;

    private float _timeWait1;
    private float _timeWait2;
    private float _timeWait3;
    private float _timeSpan = 10;

    private int _maxLoopCount = 3;
    /// <summary>
    /// Starts at -1 so the first cycle raises it to 0; with a max of 3 it then runs 0, 1, 2, 3, 0
    /// and so on.
    /// </summary>
    private int _loopCount = -1;

    private static AdConfig _mapDiamondAdConfig
    {
        get
        {
            return QuabeRex.Singleton<AdManager>.Instance.GetAdConfig(AdSlot.mapDiamond);
        }
    }

    /// <summary>
    /// Passes only when the spider ad entry can play and the mapDiamond slot has been shown fewer
    /// than its configured MaxTimes.
    /// </summary>
    private static bool TimeIsValid()
    {
        if (!QuabeRex.Singleton<AdManager>.Instance.CanPlay(AdEntry.interstitialAd_Spider_Energy))
        {
            return false;
        }
        var adData = QuabeRex.Singleton<GameManager>.Instance.User.AdData.GetAdElementData(AdSlot.mapDiamond);
        if (adData.AdPlayTimes >= _mapDiamondAdConfig.MaxTimes)
        {
            return false;
        }
        return true;
    }

    public static void Show(Transform parent)
    {
        var view = MiscUtils.CreatePrefab(_viewPath, parent, null, true);
        var rt = view.GetComponent<RectTransform>();
        rt.anchoredPosition = Vector2.zero;
    }

    /// <summary>
    /// Moves the view up by one screen height, sets the static pose and advances the skeleton one
    /// second so that pose is applied before the object is deactivated. Deactivation stops the
    /// running cycle.
    /// </summary>
    void Pause()
    {
        transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, Screen.height);
        ChangeAnimation(AnimationClip.wazi_jingtai);
        _animation.Update(1f);
        gameObject.SetActive(false);
        _canResume = true;
    }
    /// <summary>
    /// Restarts the cycle from the beginning, because deactivation ended the old coroutine; it is
    /// started only if the parent is active, since a coroutine cannot start on an inactive
    /// hierarchy.
    /// </summary>
    void ResumePause()
    {
        if (_canResume)
        {
            transform.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            gameObject.SetActive(true);
            if (transform.parent.gameObject.activeSelf)
            {
                StartCoroutine(SpiderAnimation());
            }
        }
    }

    Vector2 _resolution
    {
        get
        {
            return transform.parent.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution;
        }
    }

    void Awake()
    {
        AdSDK.AvidlyInterstitialDidCloseCallback += InterstitialDidCloseCallback;
    }

    /// <summary>
    /// Maps the placement id back to an AdSlot; ids that do not parse are ignored, and only the
    /// mapDiamond slot releases the wait in SpiderAnimation.
    /// </summary>
    void InterstitialDidCloseCallback(string placeId, string msg)
    {
        var _adSlot = (AdSlot?)QuabeRex.Utils.DataUtil.GetEnum(typeof(AdSlot), placeId, false);
        if (_adSlot == null)
        {
            return;
        }
        if (_adSlot == AdSlot.mapDiamond)
        {
            _adShowing = false;
        }
    }

    void Start()
    {
        _btnConfirm = transform.Find("BtnConfirm");
        EventTriggerListener.Get(_btnConfirm.gameObject).onClick += OnClickSpider;

        // The spider prefab is made a child of this view, so its local position is relative to the
        // view and the button can copy its x.
        _spiderTransform = MiscUtils.CreatePrefab(_spiderPath, transform, null, true).transform;
        _spiderTransform.localScale = ConstantUtils.UI_Spine_Scale;
        _animation = _spiderTransform.GetComponent<SkeletonAnimation>();

        ChangeAnimation(AnimationClip.wazi_jingtai);

        _timeWait1 = GetClipTime(AnimationClip.wazi_1);
        // The second clip loops, so its wait is doubled to let it play through twice.
        _timeWait2 = 2 * GetClipTime(AnimationClip.wazi_2);
        _timeWait3 = GetClipTime(AnimationClip.wazi_3);

        StartCoroutine(SpiderAnimation());

        QuabeRex.EventManager.RegisterEvent(TTEvent.OnSpiderViewPause.ToString(), Pause);
        QuabeRex.EventManager.RegisterEvent(TTEvent.OnSpiderViewResumePause.ToString(), ResumePause);
    }

    void Update()
    {
        UpdateBtnPosition();
    }

    /// <summary>
    /// Keeps the button on the spider: x follows the spider and y follows the "daizi" bone, whose
    /// skeleton-space y is multiplied by 100 to get UI units. It runs every frame because the bone
    /// moves with the animation.
    /// </summary>
    private void UpdateBtnPosition()
    {
        var bone = _animation.skeleton.FindBone("daizi");
        _btnConfirm.localPosition = new Vector2(_spiderTransform.localPosition.x, bone.GetSkeletonSpacePosition().y * 100);
    }

    /// <summary>
    /// Destroys the view only during the idle window, when ads can no longer be shown for this slot
    /// and the cheat display is off.
    /// </summary>
    void UpdateClose()
    {
        if (_canClose && !TimeIsValid() && !_cheatShow)
        {
            Destroy(this.gameObject);
        }
    }

    void OnDestroy()
    {
        // A destroy outside the idle window means a spider was on screen, which is tracked with
        // code 3.
        if (!_canClose && Tracker.Instance != null)
        {
            if (_showCashSpider)
            {
                Tracker.Instance.TrackHallowmasSpider(1, 3);
            }
            else
            {
                Tracker.Instance.TrackHallowmasSpider(0, 3);
            }
        }
        // Unregisters the handlers registered in Start and Awake so that events and ad callbacks
        // no longer reach a destroyed view.
        QuabeRex.EventManager.UnregisterEvent(TTEvent.OnSpiderViewPause.ToString(), Pause);
        QuabeRex.EventManager.UnregisterEvent(TTEvent.OnSpiderViewResumePause.ToString(), ResumePause);
        AdSDK.AvidlyInterstitialDidCloseCallback -= InterstitialDidCloseCallback;
    }

    void OnClickSpider(GameObject go)
    {
        if (!_isClick)
        {
            ChangeAnimation(AnimationClip.wazi_3);

            if (_showCashSpider)
            {
                SoundManager.Instance.PlaySound("Halloween_DiamondSpider");

                CalculateRandom();

                // When the roll gives no ad, the mapDiamond counters are updated here: the play
                // count goes up, the level interval is reset from config, and the time is stamped
                // in seconds.
                if (!_showAd)
                {
                    var adData = QuabeRex.Singleton<GameManager>.Instance.User.AdData.GetAdElementData(AdSlot.mapDiamond);
                    if (adData != null)
                    {
                        adData.AdPlayTimes++;
                        adData.AdShowLevelInterval = _mapDiamondAdConfig.LevelInterval;
                        adData.LastShowTime = QuabeRex.Utils.TimeUtil.GetTimeStamp(QuabeRex.Utils.TimeUtil.TimeUnit.Seconds);
                    }
                }

                // The callback runs after the diamond fly animation when a reward is given, and at
                // once when it is not, so any ad starts only after the reward has landed.
                AwardDiamond(_showReward, () =>
                {
                    if (_showAd)
                    {
                        if (QuabeRex.Singleton<AdManager>.Instance.CanPlay(AdEntry.interstitialAd_Spider_Energy))
                        {
                            _adShowing = true;
                            QuabeRex.EventManager.ExecuteEvent<AdEntry>(TTEvent.OnAdShow.ToString(), AdEntry.interstitialAd_Spider_Energy);
                        }
                    }
                });
            }
            else
            {
                SoundManager.Instance.PlaySound("Halloween_Spider");
                Tracker.Instance.TrackHallowmasSpider(0, 1);
            }
        }
        // Set even on a repeat click, so clicks are ignored until the next cycle clears the flag.
        _isClick = true;
    }

    /// <summary>
    /// With execute false, only the callback runs. Otherwise one diamond flies from the button over
    /// 2 seconds; the grant, the counter increase and the UTC timestamp all happen when the flight
    /// ends.
    /// </summary>
    private void AwardDiamond(bool execute, System.Action callback = null)
    {
        if (!execute)
        {
            if (callback != null)
            {
                callback();
            }
            return;
        }
        Tracker.Instance.TrackHallowmasSpider(1, 1);

        var item = new SystemAwardItem(SysteItemType.Diamond, 1, 1);

        FlyPropsManager.current.FlyProps(item.type, item.subType, _btnConfirm.position, item.num, 2f, () =>
        {
            QuabeRex.Singleton<GameManager>.Instance.User.GetAward(item, GotCashSourceType.HalloweenSpider, true);
            _currentDiamond++;
            QuabeRex.Singleton<GameManager>.Instance.User.Halloween.LastDiamondTime = System.DateTime.UtcNow.ToString();
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Static and backed by the saved Halloween user data, so its value is kept across view
    /// instances.
    /// </summary>
    private static int _currentDiamond
    {
        get
        {
            return QuabeRex.Singleton<GameManager>.Instance.User.Halloween.SpiderDiamondCount;
        }
        set
        {
            QuabeRex.Singleton<GameManager>.Instance.User.Halloween.SpiderDiamondCount = value;
        }
    }

    /// <summary>
    /// Hours since the last diamond award; when no time is stored it reports
    /// CommonConfig.spiderInterval instead.
    /// </summary>
    private double _diamondLastTime
    {
        get
        {
            var lastTimeStr = QuabeRex.Singleton<GameManager>.Instance.User.Halloween.LastDiamondTime;
            if (lastTimeStr == string.Empty)
            {
                return CommonConfig.spiderInterval;
            }
            return (System.DateTime.UtcNow - System.DateTime.Parse(lastTimeStr)).TotalHours;
        }
    }

    private bool _showCashSpider
    {
        get
        {
            return true;
        }
    }

    IEnumerator SpiderAnimation()
    {
        ChangeSpiderPosition();

        _canClose = true;
        // Idle wait: with _timeSpan at 10, the spider stays hidden-state for 10 seconds before the
        // ad checks.
        yield return new WaitForSeconds(_timeSpan);
        while (_adShowing)
        {
            yield return null;
        }
        yield return null;
        // Polls once per second, so a cycle starts only once the spider ad entry is playable.
        while (!QuabeRex.Singleton<AdManager>.Instance.CanPlay(AdEntry.interstitialAd_Spider_Energy))
        {
            yield return new WaitForSeconds(1.0f);
        }

        _canClose = false;
        _isClick = false;
        _loopCount = _loopCount < _maxLoopCount ? ++_loopCount : 0;

        if (_showCashSpider)
        {
            Tracker.Instance.TrackHallowmasSpider(1, 0);
            ChangeAnimation(AnimationClip.zuanshiwazi_1);
        }
        else
        {
            Tracker.Instance.TrackHallowmasSpider(0, 0);
            ChangeAnimation(AnimationClip.wazi_1);
        }

        // The stage waits always run for the full clip lengths, even after a click; a click only
        // stops the next clips from replacing the one chosen in OnClickSpider.
        yield return new WaitForSeconds(_timeWait1);
        if (!_isClick)
        {
            if (_showCashSpider)
            {
                ChangeAnimation(AnimationClip.zuanshiwazi_2, true);
            }
            else
            {
                ChangeAnimation(AnimationClip.wazi_2, true);
            }
        }

        yield return new WaitForSeconds(_timeWait2);
        if (!_isClick)
        {
            if (_showCashSpider)
            {
                Tracker.Instance.TrackHallowmasSpider(1, 2);
                ChangeAnimation(AnimationClip.zuanshiwazi_3);

                var range = CommonConfig.spiderComeAgainTime;
                // Picks a new max loop count from the configured range; one is added to the upper
                // bound because the integer Random.Range excludes its maximum.
                _maxLoopCount = Random.Range(range[0], range[1] + 1);
                _loopCount = -1;
            }
            else
            {
                Tracker.Instance.TrackHallowmasSpider(0, 2);
                ChangeAnimation(AnimationClip.wazi_3);
            }
        }

        yield return new WaitForSeconds(_timeWait3);

        // Starts a fresh coroutine for the next cycle instead of looping inside this one.
        StartCoroutine(SpiderAnimation());
    }

    public override string ToString()
    {
        var hh = QuabeRex.Singleton<GameManager>.Instance.User.Halloween;
        return string.Format("[HalloweenSpiderView: ] CashTime:{0} CashCount:{1} MaxLoop{2} CurLoop{3}",
                             hh.LastDiamondTime, _currentDiamond, _maxLoopCount, _loopCount);
    }

    /// <summary>
    /// Stacks the three probabilities into thresholds and draws a number up to their total. For
    /// example, weights 2, 3 and 5 give thresholds 2, 5 and 10: a draw below 2 gives reward only, 2
    /// to 4 gives ad only, and anything higher gives both. If the total is zero or less, neither
    /// happens.
    /// </summary>
    private void CalculateRandom()
    {
        var diamondOnly = _mapDiamondAdConfig.DiamondOnlyProbability;
        var adOnly = diamondOnly + _mapDiamondAdConfig.AdOnlyProbability;
        var diamondAndAd = adOnly + _mapDiamondAdConfig.DiamondAndAdProbability;

        if (diamondAndAd <= 0)
        {
            _showReward = false;
            _showAd = false;
            return;
        }

        var num = Random.Range(0, diamondAndAd + 1);
        if (num < diamondOnly)
        {
            _showReward = true;
            _showAd = false;
        }
        else if (num < adOnly)
        {
            _showReward = false;
            _showAd = true;
        }
        else
        {
            _showReward = true;
            _showAd = true;
        }
    }

    /// <summary>
    /// The integer Random.Range excludes 2, so x is -1, 0 or 1; with a reference width of 1080 the
    /// spider x is -151.2, 64.8 or 280.8.
    /// </summary>
    private void ChangeSpiderPosition()
    {
        int x = Random.Range(-1, 2);
        _spiderTransform.localPosition = new Vector2((x + 0.3f) * _resolution.x * 0.2f, 0);
    }

    /// <summary>
    /// Uses track 0 and the enum name as the Spine animation name, so enum names must match the
    /// skeleton's animation names.
    /// </summary>
    private void ChangeAnimation(AnimationClip clip, bool loop = false)
    {
        _animation.AnimationState.SetAnimation(0, clip.ToString(), loop);
    }

    /// <summary>
    /// Returns 0 for a clip the skeleton lacks, which makes that stage's wait end at once.
    /// </summary>
    private float GetClipTime(AnimationClip clip)
    {
        var anim = _animation.skeletonDataAsset.GetSkeletonData(true).FindAnimation(clip.ToString());
        if (anim != null)
        {
            return anim.duration;
        }
        return 0f;
    }

    #region cheat

    private static bool _cheatShow = false;

    public static bool OnCheatSwitch()
    {
        _cheatShow = !_cheatShow;
        return _cheatShow;
    }

    /// <summary>
    /// Text that is empty or does not parse resets the count to 0, because the conversion error is
    /// swallowed.
    /// </summary>
    public static void OnResetDiamondCount(string countText)
    {
        var diamondCout = 0;
        try
        {
            if (!string.IsNullOrEmpty(countText))
            {
                diamondCout = System.Convert.ToInt32(countText);
            }
        }
        catch
        {
        }

        _currentDiamond = diamondCout;
    }

    /// <summary>
    /// Clears the stored award time, so _diamondLastTime falls back to the configured interval.
    /// </summary>
    public static void OnResetDiamondInterval()
    {
        QuabeRex.Singleton<GameManager>.Instance.User.Halloween.LastDiamondTime = string.Empty;
    }

    #endregion
}
