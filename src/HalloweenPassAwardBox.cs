/*
 * Shows a Halloween pass reward box. On show, it keeps only the awards that HalloweenManager says
 * can be gained, grants them to the user and tracks the event right away. It then pops the awards
 * out from a start position into a layout chosen by their count. Tapping claim only plays the exit
 * effect: every slot flies upward, fades and shrinks while the title plays its last clip. After
 * one second, OnClose runs the caller's callback, removes the Halloween controller if the event is
 * no longer open and hides the panel. HalloweenPassAwardInfo brings the awards, group id, start
 * position and callback in through the panel data.
 */
using DG.Tweening;
using QuabeRex;
using QuabeRex.Actions;
using Spine.Unity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel data for HalloweenPassAwardBox, which casts _popupPanelAnimInfo.data to this type, so
/// these fields decide which awards appear, where they fly from and what runs on close.
/// </summary>
public class HalloweenPassAwardInfo
{
    public string levelGroupID;
    public List<SystemAwardItem> awardList;
    /// <summary>
    /// World position each award slot is placed at before it tweens to its target.
    /// </summary>
    public Vector2 awardStartPos;
    /// <summary>
    /// Invoked by OnClose when it is not null, whether the box closes through the claim effect or
    /// through escape.
    /// </summary>
    public System.Action complete;

    public HalloweenPassAwardInfo(List<SystemAwardItem> awards, string groupID, Vector2 pos, System.Action callBack = null)
    {
        awardList = awards;
        levelGroupID = groupID;
        awardStartPos = pos;
        this.complete = callBack;
    }

    /// <summary>
    /// Without a start position the slots start from the world origin, and no callback runs on
    /// close.
    /// </summary>
    public HalloweenPassAwardInfo(List<SystemAwardItem> awards, string groupID)
    {
        awardList = awards;
        levelGroupID = groupID;
        awardStartPos = Vector2.zero;
        complete = null;
    }
}

public class HalloweenPassAwardBox : PopupPanel
{
    /// <summary>
    /// Phase of the box: set to PlayEffect while awards pop in and to CanClaim once the claim
    /// button is shown.
    /// </summary>
    enum DisplayState
    {
        Init,
        CanClaim,
        PlayEffect
    }
    [SerializeField]
    private SkeletonGraphic _halloweenAnim;
    [SerializeField]
    private GameObject _oneAward00;
    /// <summary>
    /// Award views are created by PopupAward on first use and refreshed with UpdateData afterwards,
    /// so a view stays null until its slot has been filled once.
    /// </summary>
    private AwardItemDisplay _oneAward00View;
    [SerializeField]
    private GameObject _threeAward01;
    private AwardItemDisplay _threeAward01View;
    [SerializeField]
    private GameObject _threeAward02;
    private AwardItemDisplay _threeAward02View;

    [SerializeField]
    private GameObject _twoAward00;
    /// <summary>
    /// This view belongs to the _twoAward00 slot, and _doubleAward02View belongs to _twoAward01.
    /// </summary>
    private AwardItemDisplay _doubleAward01View;
    [SerializeField]
    private GameObject _twoAward01;
    private AwardItemDisplay _doubleAward02View;

    /// <summary>
    /// Targets each slot tweens to from awardStartPos, one per slot and matched by name.
    /// </summary>
    [SerializeField]
    private Transform _oneAward00TargetPos;
    [SerializeField]
    private Transform _threeAward01TargetPos;
    [SerializeField]
    private Transform _threeAward02TargetPos;
    [SerializeField]
    private Transform _twoAward00TargetPos;
    [SerializeField]
    private Transform _twoAward01TargetPos;

    [SerializeField]
    private Transform _awardObj;
    /// <summary>
    /// PopupAward switches between these two roots; the one-award root is activated for both one
    /// and three awards.
    /// </summary>
    [SerializeField]
    private GameObject _oneAwardObj;
    [SerializeField]
    private GameObject _twoAwardObj;
    [SerializeField]
    private Button _OKBtn;
    [SerializeField]
    private Text _OKBtnText;
    [SerializeField]
    private Text _tipText;
    /// <summary>
    /// The claim effect uses only its Y, so slots keep their X while flying away.
    /// </summary>
    [SerializeField]
    private Transform _awardFlyTargePos;
    [SerializeField]
    private AnimationCurve _awardFlyCurve;
    [SerializeField]
    private AnimationCurve _awardPopUpCurve;
    /// <summary>
    /// Awards that passed CanAwardGain; they are already granted by the time they are shown.
    /// </summary>
    private List<SystemAwardItem> _awardList;

    private HalloweenPassAwardInfo _uiParam;
    private DisplayState _displayState = DisplayState.Init;
    /// <summary>
    /// Set on the first claim tap so that further taps cannot start the exit effect a second time.
    /// </summary>
    private bool _isClosing;

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        _OKBtnText.text = LangConfig.Current.GetLangByKey("common.claim");
        _tipText.text = LangConfig.Current.GetLangByKey("halloween.box.desc");
        // The claim button stays hidden until PopupAward has finished the pop-in scale.
        _OKBtn.gameObject.SetActive(false);
        StartCoroutine(PlayTextAnim());
        _tipText.gameObject.SetActive(false);

        _displayState = DisplayState.PlayEffect;
        // The panel data must be a HalloweenPassAwardInfo; any other type leaves _uiParam null and
        // the loop below throws.
        _uiParam = _popupPanelAnimInfo.data as HalloweenPassAwardInfo;
        _awardList = new List<SystemAwardItem>();
        // Filters the requested awards: for example, four awards of which one fails CanAwardGain
        // leave three, which picks the three-slot layout.
        for (int i = 0; i < _uiParam.awardList.Count; i++)
        {
            if (HalloweenManager.CanAwardGain(_uiParam.awardList[i]))
            {
                _awardList.Add(_uiParam.awardList[i]);
            }
        }
        // An empty result is only logged; granting, tracking and PopupAward still run, and
        // PopupAward then stops with every slot at zero scale.
        if(_awardList.Count == 0)
        {
            Debug.LogError("The AwardList' Length is 0. info.awrdList's count : " + _uiParam.awardList.Count);
        }
        // Rewards are granted here, when the box appears, not when claim is tapped.
        Singleton<GameManager>.Instance.User.GainHalloweenPassAward(_awardList);
        // Tracks the group id together with GroupCount minus one and the last opened activity id.
        Tracker.Instance.TrackHallowmasGotGiftBox(_uiParam.levelGroupID, Singleton<GameManager>.Instance.User.Halloween.GroupCount - 1, Singleton<GameManager>.Instance.User.Halloween.LastOpenedActivityId);
        StartCoroutine(PopupAward(_awardList, _uiParam.awardStartPos));
    }

    IEnumerator PlayTextAnim()
    {
        // The title stays hidden for one second, then plays its first clip once, and after a fixed
        // 1.1 seconds switches to the looping clip; these waits are not read from the clip
        // durations.
        _halloweenAnim.gameObject.SetActive(false);
        yield return new WaitForSeconds(1f);
        _halloweenAnim.gameObject.SetActive(true);
        _halloweenAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi1", false);
        // Update(0) applies the new clip's pose at once, so the re-enabled skeleton does not draw
        // its old pose for a frame.
        _halloweenAnim.Update(0);
        yield return new WaitForSeconds(1.1f);
        _halloweenAnim.AnimationState.SetAnimation(0, "wanshengjie_wenzi2", true);
    }

    public override bool CanEscape()
    {
        if (!base.CanEscape())
        {
            return false;
        }

        // Escape closes at once and skips the claim fly effect.
        OnClose();
        return true;
    }

    public void OnClickBtn()
    {
        if (_isClosing)
        {
            return;
        }
        // The flag is never cleared, since the box closes after this tap.
        _isClosing = true;
        _OKBtn.gameObject.SetActive(false);
        // The exit effect calls OnClose itself after its one-second flight.
        StartCoroutine(PlayGainAwardEffecrt());
        // Sharing happens only with a logged-in Facebook session, and closing does not wait for
        // it.
        if (FacebookHelper.Instance.IsLoggedIn)
        {
            FacebookHelper.Instance.ShareHalloweenPassLevelNew(FacebookShareSourceType.AchievementAwardBox);
        }
    }

    IEnumerator PlayGainAwardEffecrt()
    {
        // All five slots tween whether active or not, but only slots with a created view fade.
        float flyTime = 1f;
        // Each slot rises to the target height over 1 s on the fly curve while scaling to 0.6 and
        // fading to zero alpha.
        _oneAward00.transform.DOMoveY(_awardFlyTargePos.position.y, flyTime).SetEase(_awardFlyCurve);
        if (_oneAward00View != null)
        {
            _oneAward00View.DoFade(0f, flyTime);
        }
        _oneAward00.transform.DOScale(0.6f, flyTime);

        _threeAward01.transform.DOMoveY(_awardFlyTargePos.position.y, flyTime).SetEase(_awardFlyCurve);
        if (_threeAward01View != null)
        {
            _threeAward01View.DoFade(0f, flyTime);
        }
        _threeAward01.transform.DOScale(0.6f, flyTime);

        _threeAward02.transform.DOMoveY(_awardFlyTargePos.position.y, flyTime).SetEase(_awardFlyCurve);
        if (_threeAward02View != null)
        {
            _threeAward02View.DoFade(0f, flyTime);
        }
        _threeAward02.transform.DOScale(0.6f, flyTime);

        _twoAward00.transform.DOMoveY(_awardFlyTargePos.position.y, flyTime).SetEase(_awardFlyCurve);
        if (_doubleAward01View != null)
        {
            _doubleAward01View.DoFade(0f, flyTime);
        }
        _twoAward00.transform.DOScale(0.6f, flyTime);

        _twoAward01.transform.DOMoveY(_awardFlyTargePos.position.y, flyTime).SetEase(_awardFlyCurve);
        if (_doubleAward02View != null)
        {
            _doubleAward02View.DoFade(0f, flyTime);
        }
        _twoAward01.transform.DOScale(0.6f, flyTime);

        // The title plays its exit clip alongside the flight.
        _halloweenAnim.AnimationState.SetAnimation(0,"wanshengjie_wenzi3", false);

        // Closes only after the tweens have had their full second.
        yield return new WaitForSeconds(flyTime);
        OnClose();
    }

    IEnumerator PopupAward(List<SystemAwardItem> awards, Vector2 startPos)
    {
        // Every slot starts at zero scale so that the scale-up below is the only way slots become
        // visible.
        _oneAward00.transform.localScale = Vector3.zero;
        _threeAward01.transform.localScale = Vector3.zero;
        _threeAward02.transform.localScale = Vector3.zero;
        _twoAward00.transform.localScale = Vector3.zero;
        _twoAward01.transform.localScale = Vector3.zero;

        // Counts outside 1 to 3 stop here with every slot at zero scale, so the claim button never
        // appears and only escape closes the box.
        if (awards.Count == 0 || awards.Count > 3)
        {
            Debug.Log("The award's count is not correct! count : " + awards.Count);
            yield break;
        }

        if (awards.Count == 1)
        {
            // One award uses only the centre slot of the one-award root.
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);
                        
            _oneAward00.gameObject.SetActive(true);
            _threeAward01.gameObject.SetActive(false);
            _threeAward02.gameObject.SetActive(false);
            if(_oneAward00View == null)
            {
                _oneAward00View = AssetUtility.CreateAwardItem(awards[0], _oneAward00.transform, 1f);
            }
            else
            {
                _oneAward00View.UpdateData(awards[0], 1f);
            }
        }
        else if(awards.Count == 2)
        {
            // Two awards use only the two-slot root, and the one/three root is hidden.
            _oneAwardObj.SetActive(false);
            _twoAwardObj.SetActive(true);
            if (_doubleAward01View == null)
            {
                _doubleAward01View = AssetUtility.CreateAwardItem(awards[0], _twoAward00.transform, 1f);
            }
            else
            {
                _doubleAward01View.UpdateData(awards[0], 1f);
            }

            if (_doubleAward02View == null)
            {
                _doubleAward02View = AssetUtility.CreateAwardItem(awards[1], _twoAward01.transform, 1f);
            }
            else
            {
                _doubleAward02View.UpdateData(awards[1], 1f);
            }
        }
        //当奖励为3个时，显示左中右
        else if (awards.Count == 3)
        {
            _oneAwardObj.SetActive(true);
            _twoAwardObj.SetActive(false);

            _oneAward00.gameObject.SetActive(true);
            _threeAward01.gameObject.SetActive(true);
            _threeAward02.gameObject.SetActive(true);

            // The centre slot _oneAward00 takes awards[1], _threeAward01 takes awards[0] and
            // _threeAward02 takes awards[2].
            if (_oneAward00View == null)
            {
                _oneAward00View = AssetUtility.CreateAwardItem(awards[1], _oneAward00.transform, 1f);
            }
            else
            {
                _oneAward00View.UpdateData(awards[1], 1f);
            }

            if (_threeAward01View == null)
            {
                _threeAward01View = AssetUtility.CreateAwardItem(awards[0], _threeAward01.transform, 1f);
            }
            else
            {
                _threeAward01View.UpdateData(awards[0], 1f);
            }

            if (_threeAward02View == null)
            {
                _threeAward02View = AssetUtility.CreateAwardItem(awards[2], _threeAward02.transform, 1f);
            }
            else
            {
                _threeAward02View.UpdateData(awards[2], 1f);
            }
        }
        // Scale and flight run on all five slots, and the inactive ones just animate unseen.
        float scaleTime = 0.5f;
        _oneAward00.gameObject.RunAction(new MTScaleTo(scaleTime, 1f));
        _threeAward01.gameObject.RunAction(new MTScaleTo(scaleTime, 1f));
        _threeAward02.gameObject.RunAction(new MTScaleTo(scaleTime, 1f));
        _twoAward00.gameObject.RunAction(new MTScaleTo(scaleTime, 1f));
        _twoAward01.gameObject.RunAction(new MTScaleTo(scaleTime, 1f));

        float flyTime = 1f;
        MoveAward(_oneAward00.gameObject, startPos, _oneAward00TargetPos.position, flyTime);
        MoveAward(_threeAward01.gameObject, startPos, _threeAward01TargetPos.position, flyTime);
        MoveAward(_threeAward02.gameObject, startPos, _threeAward02TargetPos.position, flyTime);
        MoveAward(_twoAward00.gameObject, startPos, _twoAward00TargetPos.position, flyTime);
        MoveAward(_twoAward01.gameObject, startPos, _twoAward01TargetPos.position, flyTime);
        // Waits only the 0.5 s of scaling, so the claim button appears while the slots are still
        // halfway through their 1 s flight.
        yield return new WaitForSeconds(scaleTime);
        _displayState = DisplayState.CanClaim;
        _OKBtn.gameObject.SetActive(true);
    }

    /// <summary>
    /// Snaps the slot to startPos in world space, then tweens it to endPos on the pop-up curve;
    /// because both positions are Vector2, the slot ends at Z 0.
    /// </summary>
    void MoveAward(GameObject awardObj, Vector2 startPos, Vector2 endPos, float flyTime)
    {
        awardObj.transform.position = startPos;
        awardObj.transform.DOMove(endPos, flyTime).SetEase(_awardPopUpCurve);
    }

    public void OnClose()
    {
        // The caller's callback runs before the panel is hidden.
        if(this._uiParam.complete != null)
        {
            this._uiParam.complete();
        }

        // The controller object is destroyed only if it exists and the Halloween event is no
        // longer open.
        if(HalloweenController.Instance != null && !Singleton<HalloweenManager>.Instance.IsOpen)
        {
            Object.Destroy(HalloweenController.Instance.gameObject);
        }

        // Clears the manager's isCheckingPassAwardBox flag before the panel is hidden.
        Singleton<HalloweenManager>.Instance.isCheckingPassAwardBox = false;
        PopupPanelManager.Current.HideHalloweenPassAwardBox(this, PopupPanelCloseType.Close);
    }
}
