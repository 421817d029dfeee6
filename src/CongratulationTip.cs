/*
 * Shows a short congratulation banner that drops in from above the screen, holds briefly and
 * slides away, then tells the level controller it has hidden. InitPos spawns two curve prefabs and
 * parks the content above view; Update drives the drop, then counts down _waitDelay and starts the
 * exit curve when time runs out or the player taps. A random one of the first five sprites is
 * shown each time.
 */
using DG.Tweening;
using QuabeRex;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CongratulationTip : PopupPanel
{
    private const float MOVE_TIME = 0.32f;
    private const float MOVE_BACK_TIME = 0.28f;
    private const float Scale_Num = 50;
    private const float Shake_Time = 0.13f;

    private float extraY;

    public CurveTemplate slideDown;
    public CurveTemplate slideDown2;

    private bool isBgTouched;

    private Vector3 outPos;

    public Image imgStr;
    public Sprite[] sprites;

    private void InitPos()
    {
        // The start height scales with the camera: orthographic size 5 gives 5 * 100 + 250 = 750,
        // used as the start y and as the distance for slideDown (+750) and slideDown2 (-750).
        extraY = Camera.main.orthographicSize * 100f + 250;
        slideDown = AssetUtility.InstantiatePrefab("Popup/YunSlideDown").GetComponent<CurveTemplate>();
        slideDown2 = AssetUtility.InstantiatePrefab("Popup/YunSlideDown_2").GetComponent<CurveTemplate>();
        // Both curves start idle; OnShowEffectStart and Update start them by setting isExecute.
        slideDown.isExecute = false;
        slideDown2.isExecute = false;
        slideDown.autoDestroy = true;
        slideDown2.autoDestroy = true;
        slideDown.distanceY = extraY;
        // Only slideDown gets its target now; slideDown2 gets one when the exit begins in Update.
        slideDown.SetTargetObject(mainContent.gameObject);
        slideDown2.distanceY = -extraY;
        mainContent.localPosition = new Vector3(mainContent.localPosition.x, extraY, mainContent.localPosition.z);
    }

    protected override void Awake()
    {
        base.Awake();
        // Sets the overlay alpha to 0 so the box overlay does not show.
        _uiBoxOverlayInfo.alphaValue = 0;
    }

    private float _waitDelay;
    private const float BASIC_WAIT_DELAY = 0.2f;
    private const float DEFAULT_WAIT_DELAY = 0.8f;
    // Use this for initialization
    private void Start()
    {
        EventTriggerListener.Get(this.gameObject).onClick = OnPanelClick;

        // -1 means no countdown; Update ignores values of 0 or less until slideDown's end callback
        // sets 1.
        _waitDelay = -1;
    }

    /// <summary>
    /// A tap on the panel or on its overlay only sets a flag; Update acts on it during the hold.
    /// </summary>
    private void OnPanelClick(GameObject obj)
    {
        isBgTouched = true;
    }

    public override void BoxOverlayClick()
    {
        isBgTouched = true;
    }

    protected override PopupEffectType GetEffectTypeByWayType(PopupPanelWayType showType)
    {
        // No built-in show or hide effect; the curves provide all the motion.
        return PopupEffectType.NONE;
    }

    protected override void PlayShowEffectSound()
    {

    }

    protected override void PlayHideEffectSound()
    {
    }

    protected override void OnShowEffectStart()
    {
        base.OnShowEffectStart();
        InitPos();
        // When the drop finishes, a 1 s hold begins.
        slideDown.endCallBack = () =>
        {
            _waitDelay = 1;
        };

        slideDown.isExecute = true;

        // Random.Range with ints excludes the upper bound, so index runs from 0 to 4 and sprites
        // needs at least five entries.
        int index = UnityEngine.Random.Range(0, 5);
        imgStr.sprite = sprites[index];
    }

    protected override void OnHideEffectDone()
    {
        base.OnHideEffectDone();
        LevelController.Current.OnHideCongratulationTip();
    }

    // Update is called once per frame
    void Update()
    {   
        // The drop takes priority; the exit curve only advances once slideDown has stopped
        // executing or been destroyed.
        if (slideDown != null && slideDown.isExecute)
        {
            slideDown.Execute();
        }
        else if (slideDown2 != null && slideDown2.isExecute)
        {
            slideDown2.Execute();
        }

        if (_waitDelay > 0)
        {
            _waitDelay -= Time.deltaTime;
            // Taps are ignored for the first 0.2 s of the hold: the exit can only start once the
            // countdown is below 0.8, then at 0 or on a tap. A tap 0.1 s into the hold waits until
            // 0.2 s.
            if (_waitDelay < DEFAULT_WAIT_DELAY)
            {
                if (_waitDelay <= 0 || isBgTouched)
                {
                    slideDown2.SetTargetObject(mainContent.gameObject);
                    slideDown2.endCallBack = () =>
                    {
                        PopupPanelManager.Current.HideCongratulationTip(this);
                    };
                    slideDown2.isExecute = true;
                    // Reset to -1 so the exit is started only once.
                    _waitDelay = -1;
                }
            }
        }
    }
}
