/*
 * Plays two reward exit animations on lists of transforms, each as a coroutine run by this
 * manager. One moves every item up and fades it out at the same time; the other fades the items
 * one after another. Both can wait before starting, and both call a callback once the last tween
 * should have ended.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;

/// <summary>
/// 动画管理
/// </summary>
public class AnimationManager : Manager
{
    public static AnimationManager Instance
    {
        get{
            return GetManager<AnimationManager>();
        }
    }

    UnityEngine.Vector2 _resolution
    {
        get{
            return MiscUtils.ScreenResolution();
        }
    }

    // 界面消失到上面
    public void RewardDisappearToUp(List<Transform> currentTrans, float time, float delayTime = 0, Action callback = null)
    {
        this.StartCoroutine(RewardDisappearToUpCoroutine(currentTrans, time, delayTime, callback));
    }

    IEnumerator RewardDisappearToUpCoroutine(List<Transform> currentTrans, float time, float delayTime = 0, Action callback = null)
    {
        if (delayTime > 0) {
            yield return new UnityEngine.WaitForSeconds(delayTime);
        }

        for (int i = 0; i < currentTrans.Count; i++)
        {
            // Raises each item by 35% of the screen height from its own local position, e.g. 672
            // units on a 1920-high screen.
            float targetY = currentTrans[i].localPosition.y + _resolution.y * 0.35f;

            currentTrans[i].DOLocalMoveY(targetY, time);

            // A CanvasGroup is added when missing so the whole item, children included, can fade.
            UnityEngine.CanvasGroup tempCanvas = currentTrans[i].GetOrAddComponent<CanvasGroup>();
            tempCanvas.DOFade(0, time);
        }

        // The tweens run in parallel, so one wait of time covers them all before the callback.
        yield return new UnityEngine.WaitForSeconds(time);

        if (callback != null)
        {
            callback();
        }
        yield return null;
    }

    /// <summary>
    /// 奖励消失
    /// </summary>
    /// <param name="currentTrans">Current trans.</param>
    /// <param name="time">Time.</param>
    /// <param name="spanTime">间距</param>
    public void RewardDisappearOrigin(List<Transform> currentTrans, float time,float spanTime = 0.2f, float delayTime = 0, Action callback = null)
    {
        this.StartCoroutine(RewardDisappearOriginCoroutine(currentTrans, time, spanTime, delayTime, callback));
    }

    IEnumerator RewardDisappearOriginCoroutine(List<Transform> currentTrans, float time,float spanTime, float delayTime = 0, Action callback = null)
    {
        if (delayTime > 0) {
            yield return new UnityEngine.WaitForSeconds(delayTime);
        }

        for (int i = 0; i < currentTrans.Count; i++)
        {      
            CanvasGroup tempCanvas = currentTrans[i].GetOrAddComponent<CanvasGroup>();
            tempCanvas.DOFade(0, time);
            // Each item starts fading only after the previous one's time plus spanTime. Three
            // items with time 0.3 and spanTime 0.2 reach the callback after 1.8 seconds, counting
            // the final wait.
            yield return new WaitForSeconds(time + spanTime);
        }

        yield return new UnityEngine.WaitForSeconds(time);
        if (callback != null)
        {
            callback();
        }
        yield return null;
    }
}
