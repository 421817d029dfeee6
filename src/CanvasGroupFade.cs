/*
 * Fades a CanvasGroup's alpha linearly over time. FadeInAnim and FadeOutAnim choose a target, and
 * ActionAnim turns the distance into a per-second speed and an end time. Update steps alpha each
 * frame, then snaps it to the target and fires the callback through StopActionAnim. The alpha read
 * in Awake is the fade-in target and the value ResetAlpha restores.
 */
using System;
using UnityEngine;

/// <summary>
/// CanvasGroup淡入淡出效果
/// </summary>
public class CanvasGroupFade : MonoBehaviour
{
    public CanvasGroup canvasGroup;
    public float fadeInTime = 0.3f;
    public float fadeOutTime = 0.1f;

    private float _alpValue = 0; //初始状态
    private bool _action = false;
    private float _targetAlpValue;
    private float _changeAplSpeed;
    private float _endTime;
    private Action _actionCallBack;

    protected void Awake()
    {
        if (canvasGroup == null)
        {
            // Falls back to a CanvasGroup on this object, and adds one if none exists.
            canvasGroup = GetComponent<CanvasGroup>();
        }
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        if (canvasGroup != null)
        {
            _alpValue = canvasGroup.alpha;
        }
        else
        {
            Debug.LogWarning("[CanvasGroupFade]  canvasGroup = null");
        }
    }

    protected void Update()
    {
        if (_action)
        {
            if (Time.time < _endTime)
            {
                canvasGroup.alpha += _changeAplSpeed * Time.deltaTime;
            }
            else
            {
                // Snapping removes the overshoot or shortfall left by frame-sized steps.
                canvasGroup.alpha = _targetAlpValue;
                StopActionAnim();
            }
        }
    }
    /// <summary>
    /// 淡入
    /// </summary>
    public void FadeInAnim(Action actionCallBack)
    {
        if (canvasGroup != null)
        {
            // A fade in starts only when idle or while a fade out runs; a fade in already running
            // is left alone. FadeOutAnim mirrors this rule.
            if (_action == false || _changeAplSpeed < 0)
            {
                canvasGroup.alpha = 0;//初始状态
                ActionAnim(_alpValue, actionCallBack);
            }
        }
    }

    /// <summary>
    /// 淡出
    /// </summary>
    public void FadeOutAnim(Action actionCallBack)
    {
        if (canvasGroup != null)
        {
            if (_action == false || _changeAplSpeed > 0)
            {
                ActionAnim(0, actionCallBack);
            }
        }
    }

    public void StopActionAnim()
    {
        _action = false;
        if (_actionCallBack != null)
        {
            _actionCallBack();
        }
        _actionCallBack = null;
    }

    public void ResetAlpha()
    {
        canvasGroup.alpha = _alpValue;
    }

    private void ActionAnim(float targetAlpValue, Action actionCallBack)
    {
        // Stopping first fires the callback of any interrupted fade before the new callback is
        // stored.
        StopActionAnim();

        _actionCallBack = actionCallBack;

        // With fade animation off, alpha jumps straight to the target value and the callback runs
        // at once.
        if (!GameManager.isFadeAnim)
        {
            canvasGroup.alpha = targetAlpValue;
            StopActionAnim();
            return;
        }
        float changeValue = targetAlpValue - canvasGroup.alpha;
        if (changeValue == 0)
        {
            StopActionAnim();
            return;
        }

        _action = true;
        _targetAlpValue = targetAlpValue;
        // Example: alpha 0 to target 1 with fadeInTime 0.3 gives a speed of about 3.33 per second
        // and an end 0.3 s ahead. A decrease uses fadeOutTime and a negative speed.
        float time = changeValue > 0 ? fadeInTime : fadeOutTime;
        _changeAplSpeed = changeValue / time;
        _endTime = Time.time + time;
    }
}
