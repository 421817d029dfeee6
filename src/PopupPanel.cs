/*
 * Shows and hides a popup panel with an animated entrance and exit, tracking its progress in flags
 * so an interrupted animation can be finished cleanly. ShowPopupPanel and HidePopupPanel store the
 * animation info, which first stops any running animation, then fire the start hook and choose a
 * slide, fade or jelly effect from the info's way type. Each effect ends by calling the matching
 * done hook, directly, through a fade callback or through a tagged action sequence. The hooks play
 * sounds, report panel open and close to the tracker and toggle the shared user info display; the
 * hide done hook deactivates the panel and destroys it when the UI manager holds no cached copy.
 */
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using System;
using UnityEngine;

public class PopupPanel : MonoBehaviour, IEscape {
    public Transform mainContent;
    /// <summary>
    /// Tag given to every slide or jelly action sequence this panel runs, so StopAnim can cancel
    /// exactly those actions on mainContent.
    /// </summary>
    public int animActionTag = 2000001;
    /// <summary>
    /// True from OnShowEffectStart until OnShowEffectDone; StopAnim uses it to finish an
    /// interrupted show.
    /// </summary>
    private bool _showing;
    /// <summary>
    /// True from OnHideEffectStart until OnHideEffectDone; StopAnim uses it to finish an
    /// interrupted hide.
    /// </summary>
    private bool _hiding;
    protected UIBoxOverlayInfo _uiBoxOverlayInfo;
    private CanvasGroupFade _canvasGroupFade;
    private CurveTemplate _popupJellyCurve;
    /// <summary>
    /// Resting local position of mainContent, captured in Awake; slides start from and return to
    /// it, and StopAnim snaps back to it.
    /// </summary>
    protected Vector3 _originalPos;
    private Vector3 _originalScale;
    protected PopupPanelAnimInfo _popupPanelAnimInfo;
    /// <summary>
    /// Last state passed to SetUserInfo, so the shared user info display is only shown or hidden
    /// when the state changes.
    /// </summary>
    private bool _userInfo;
    #region Virtual functions

    public virtual bool CanEscape() {
        // 若正在播引導教學則不能按BOX選單
        if (!TutorManager.isTutorAct()) {
            return true;
        } else {
            return false;
        }
    }

    public virtual void BoxOverlayClick() {
    }

    /// <summary>
    /// Any way type not listed here maps to NONE, which makes show and hide finish at once through
    /// the default case. Recover maps to a fade.
    /// </summary>
    protected virtual PopupEffectType GetEffectTypeByWayType(PopupPanelWayType showType) {
        if (showType == PopupPanelWayType.Jelly) {
            return PopupEffectType.JELLY;
        } else if (showType == PopupPanelWayType.Recover) {
            return PopupEffectType.FADE;
        } else if (showType == PopupPanelWayType.SLIDE_UP) {
            return PopupEffectType.SLIDE_UP;
        } else if (showType == PopupPanelWayType.SLIDE_LEFT) {
            return PopupEffectType.SLIDE_LEFT;
        } else if (showType == PopupPanelWayType.SLIDE_RIGHT) {
            return PopupEffectType.SLIDE_RIGHT;
        } else if (showType == PopupPanelWayType.SLIDE_DOWN) {
            return PopupEffectType.SLIDE_DOWN;
        } else {
            return PopupEffectType.NONE;
        }
    }

    protected virtual void OnShowEffectStart() {
        _showing = true;
        gameObject.SetActive(true);
        PlayShowEffectSound();
        // Shows the user info display only when the anim info asks for it.
        SetUserInfo(_popupPanelAnimInfo == null ? false : _popupPanelAnimInfo.userInfo);
        Tracker.Instance.TrackPanelOpen(_popupPanelAnimInfo.trackV1.ToString(), _popupPanelAnimInfo.trackV3.ToString(), _popupPanelAnimInfo.trackV4, _popupPanelAnimInfo.trackV5); // 打開<版型>Panel
    }

    protected virtual void PlayShowEffectSound() {
        SoundManager.Instance.WindowOpen();
    }

    protected virtual void OnShowEffectDone() {
        _showing = false;
        // The jelly curve object destroys itself when it finishes, so only the reference is
        // dropped here.
        _popupJellyCurve = null;
    }

    protected virtual void OnHideEffectStart() {
        _hiding = true;
        PlayHideEffectSound();
        SetUserInfo(false);
        Tracker.Instance.TrackPanelClose(_popupPanelAnimInfo.trackV1.ToString(), _popupPanelAnimInfo.trackV3, _popupPanelAnimInfo.trackV4, _popupPanelAnimInfo.trackV5); // 關閉<版型>Panel
    }

    protected virtual void PlayHideEffectSound() {
        SoundManager.Instance.WindowClose();
    }

    protected virtual void OnHideEffectDone() {
        _hiding = false;
        if (gameObject) {
            gameObject.SetActive(false);
            // A panel with no cached copy in the UI manager is destroyed after hiding; a cached
            // one is only deactivated so it can be shown again.
            if (_popupPanelAnimInfo != null && UIManager.Instance.GetCacheGameObject(_popupPanelAnimInfo.popupPanelType) == null) {
                DestroyObject(gameObject);
            }
        }
    }
    #endregion
    protected virtual void Awake() {
        tag = "IEscape"; // 注意- IEscape一定要是大寫開頭

        #region Box按一下關閉的功能
        // Reuses an existing overlay component or adds one, then routes its click to the
        // overridable BoxOverlayClick.
        _uiBoxOverlayInfo = gameObject.GetComponent<UIBoxOverlayInfo>();
        if (_uiBoxOverlayInfo == null) {
            _uiBoxOverlayInfo = gameObject.AddComponent<UIBoxOverlayInfo>();
        }
        _uiBoxOverlayInfo.BoxOverlayClick = BoxOverlayClick;
        #endregion

        // Without an assigned mainContent the panel animates its own transform.
        if (mainContent == null) {
            mainContent = transform;
        }
        // Captured before any animation moves or scales mainContent, so these are the resting
        // values every effect returns to.
        UpdateOriginalPos();
        UpdateOriginalScale();
        ButtonEffect be = mainContent.gameObject.GetComponent<ButtonEffect>();
        if (be == null) {
            be = mainContent.gameObject.AddComponent<ButtonEffect>();
        }
        _canvasGroupFade = mainContent.gameObject.GetComponent<CanvasGroupFade>();
        if (_canvasGroupFade == null) {
            _canvasGroupFade = mainContent.gameObject.AddComponent<CanvasGroupFade>();
        }
    }

    protected virtual void OnDestroy() {
        SetUserInfo(false);
        SetAnimInfo(null);
    }

    public void UpdateOriginalPos() {
        _originalPos = mainContent.localPosition;
    }

    public void UpdateOriginalScale() {
        _originalScale = mainContent.localScale;
    }

    protected virtual int GetExtraYoffset() {
        return 0;
    }

    /// <summary>
    /// A null info is rejected with a warning and the panel stays as it was.
    /// </summary>
    public void ShowPopupPanel(PopupPanelAnimInfo info) {
        if (info == null) {
            Debug.LogWarning("[PopupPanel] ShowPopupPanel info = null");
            return;
        }
        gameObject.SetActive(true);
        // Setting the info stops any animation still running, so a hide in progress completes its
        // done hook before this show begins.
        SetAnimInfo(info);
        OnShowEffectStart();
        UIElementEffect[] inElements = gameObject.GetComponentsInChildren<UIElementEffect>();
        for (int i = 0; i < inElements.Length; i++) {
            inElements[i].ShowInAnim();
        }
        PopupEffectType showType = GetEffectTypeByWayType(info.wayType);

        #region Handler Slide Action
        MTFiniteTimeAction slideAction = null;
        // Design resolution used for the off-screen start position; defaults to 1080 by 1920
        // unless the main camera has a CameraAdapter.
        float camWidth = 1080;
        float camHeight = 1920;
        if (Camera.main.GetComponent<CameraAdapter>() != null) {
            camWidth = Camera.main.GetComponent<CameraAdapter>().designWidth;
            camHeight = Camera.main.GetComponent<CameraAdapter>().designHeight;
        }
        switch (showType) {
            case PopupEffectType.SLIDE_DOWN:
                // Slide down starts one design height above the resting position, plus any extra
                // offset a subclass returns, and moves down into place.
                mainContent.localPosition = _originalPos + Vector3.up * (camHeight + GetExtraYoffset());
                slideAction = ShowSideAnim(_originalPos, 0, -1, 0.65f);
                break;

            case PopupEffectType.SLIDE_UP:
                mainContent.localPosition = _originalPos + Vector3.down * camHeight;
                slideAction = ShowSideAnim(_originalPos, 0, 1, 0.65f);
                break;

            case PopupEffectType.SLIDE_RIGHT:
                mainContent.localPosition = _originalPos + Vector3.left * camWidth;
                slideAction = ShowSideAnim(_originalPos, 1, 0, 0.65f);
                break;

            case PopupEffectType.SLIDE_LEFT:
                mainContent.localPosition = _originalPos + Vector3.right * camWidth;
                slideAction = ShowSideAnim(_originalPos, -1, 0, 0.65f);
                break;

            case PopupEffectType.FADE:
                _canvasGroupFade.FadeInAnim(OnShowEffectDone);
                break;

            case PopupEffectType.JELLY:
                // With jelly animation turned off globally, the panel appears at once and the show
                // finishes immediately.
                if (GameManager.isJellyAnim) {
                    GameObject jellyObject = AssetUtility.InstantiatePrefab("Popup/PopupWindow");
                    jellyObject.name = "popupJellyCurve";
                    jellyObject.SetActive(true);
                    // The instantiated curve prefab drives mainContent's scale, aiming for the
                    // recorded original scale, and calls OnShowEffectDone when it ends.
                    _popupJellyCurve = jellyObject.GetComponent<CurveTemplate>();
                    _popupJellyCurve.SetTargetObject(mainContent.gameObject);
                    _popupJellyCurve.scaleX = _originalScale.x;
                    _popupJellyCurve.scaleY = _originalScale.y;
                    _popupJellyCurve.endCallBack = OnShowEffectDone;
                    _popupJellyCurve.isExecute = true;
                    _popupJellyCurve.autoDestroy = true;
                    _popupJellyCurve.Execute();
                } else {
                    OnShowEffectDone();
                }
                break;

            default:
                OnShowEffectDone();
                break;
        }
        // Only slide effects build an action here; appending the done call means OnShowEffectDone
        // runs right after the last movement step.
        if(slideAction != null) {
            MTSequence continueSequence = new MTSequence(slideAction,
                                                         new MTCallFunc(OnShowEffectDone));
            continueSequence.Tag = animActionTag;
            mainContent.gameObject.RunActions(continueSequence);
        }
        #endregion
    }

    public void HidePopupPanel(PopupPanelAnimInfo info) {
        if (info == null) {
            Debug.LogWarning("[PopupPanel] HidePopupPanel info = null");
            return;
        }
        // The url is removed from the opened boxes before any animation plays.
        PopupPanelManager.openedBoxes.Remove(info.url);
        SetAnimInfo(info);
        OnHideEffectStart();
        PopupEffectType showType = GetEffectTypeByWayType(info.wayType);

        #region HdnldeSlideAction
        MTFiniteTimeAction slideAction = null;
        switch (showType) {
            case PopupEffectType.SLIDE_DOWN:
                // Each slide out moves the panel one screen height or width away from its resting
                // position in the slide direction.
                slideAction = HideSideAnim(0.3f, _originalPos + Vector3.down * (Screen.height + GetExtraYoffset()));
                break;

            case PopupEffectType.SLIDE_UP:
                slideAction = HideSideAnim(0.3f, _originalPos + Vector3.up * Screen.height);
                break;

            case PopupEffectType.SLIDE_RIGHT:
                slideAction = HideSideAnim(0.3f, _originalPos + Vector3.left * Screen.width);
                break;

            case PopupEffectType.SLIDE_LEFT:
                slideAction = HideSideAnim(0.3f, _originalPos + Vector3.right * Screen.width);
                break;

            case PopupEffectType.FADE:
                _canvasGroupFade.FadeOutAnim(OnHideEffectDone);
                break;

            case PopupEffectType.JELLY:
                if (GameManager.isJellyAnim) {
                    // Jelly pop out is run as an action, so the shared sequence below calls
                    // OnHideEffectDone after it.
                    slideAction = EffectUtil.CreateJellyPopOutAction(mainContent.gameObject, 0f);
                } else {
                    OnHideEffectDone();
                }
                break;

            default:
                OnHideEffectDone();
                break;
        }
        if(slideAction != null) {
            MTSequence continueSequence = new MTSequence(slideAction,
                                                         new MTCallFunc(OnHideEffectDone));
            continueSequence.Tag = animActionTag;
            mainContent.gameObject.RunActions(continueSequence);
        }
        #endregion
    }

    /// <summary>
    /// Moves to an overshoot point, then back past the target, then onto it; x and y give the
    /// direction as -1, 0 or 1 and offsets scale with screen size against 1080 by 1920. The phase
    /// fractions 0.5, 0.1 and 0.08 add up to 0.68, so dividing time by 0.68 makes the whole
    /// sequence last the given time. For example, time 0.65 with y -1 on a 1920 high screen gives
    /// phases of about 0.478, 0.096 and 0.076 seconds, through target y minus 100, then target y
    /// plus 80, then the target.
    /// </summary>
    public MTFiniteTimeAction ShowSideAnim(Vector3 targetPos, int x, int y, float time) {
        float offsetX = Screen.width / 1080.0f * x;
        float offsetY = Screen.height / 1920.0f * y;
        time /= 0.68f;
        MTFiniteTimeAction first = new MTEaseIn(new MTMoveTo(0.5f * time, new Vector3(targetPos.x + 100 * offsetX, targetPos.y + 100 * offsetY, targetPos.z)), 2);
        MTFiniteTimeAction second = new MTMoveTo(0.1f * time, new Vector3(targetPos.x - 80 * offsetX, targetPos.y - 80 * offsetY, targetPos.z));
        MTFiniteTimeAction third = new MTMoveTo(0.08f * time, targetPos);
        return new MTSequence(first, second, third);
    }

    /// <summary>
    /// Eases in toward the exit point over the given time, accelerating as it leaves.
    /// </summary>
    public MTFiniteTimeAction HideSideAnim(float time, Vector3 targetPos) {
        return new MTEaseIn(new MTMoveTo(time, targetPos), 2);
    }

    /// <summary>
    /// Cancels every running effect, restores the resting position, scale and alpha, then calls any
    /// pending done hook so the flags and visibility end in a consistent state.
    /// </summary>
    public void StopAnim() {
        if (_popupJellyCurve != null) {
            _popupJellyCurve.Stop();
            _popupJellyCurve = null;
        }
        if (_canvasGroupFade != null) {
            _canvasGroupFade.StopActionAnim();
            _canvasGroupFade.ResetAlpha();
        }
        if (mainContent != null) {
            mainContent.gameObject.StopAction(animActionTag);
            mainContent.localPosition = _originalPos;
            mainContent.localScale = _originalScale;
        }
        if (_showing) {
            OnShowEffectDone();
        }
        if (_hiding) {
            // A pending hide is completed here, so the panel is deactivated and may be destroyed
            // if it is not cached.
            OnHideEffectDone();
        }
    }

    protected void SetUserInfo(bool value) {
        if (_userInfo != value) {
            _userInfo = value;
            // With no current user info display the flag still changes, but nothing is shown or
            // hidden.
            if (UserInfo.Current != null) {
                if (_userInfo) {
                    UserInfo.Current.Show();
                } else {
                    UserInfo.Current.Hide();
                }
            }
        }
    }

    /// <summary>
    /// Always stops the running animation before replacing the info, so hooks for the old animation
    /// run while the old info is still set.
    /// </summary>
    protected void SetAnimInfo(PopupPanelAnimInfo info) {
        StopAnim();
        _popupPanelAnimInfo = info;
    }
}
