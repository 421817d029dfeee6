using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

/// <summary>
/// A stage progress bar of a levels zone: the bar fills from the last level index to the current
/// one, and the gift at its end shows the stage's rewards.
/// </summary>
public class ProgressElement : MonoBehaviour
{
    public Image fill;
    public Text progressText;
    public SkeletonGraphic rewardButton;
    public Transform rewardRoot;
    public float duration = 0.5f;

    /// <summary>Moves the bar from last/total to current/total; successIndex is where the last success was.</summary>
    public void UpdateProgress(int last, int current, int total, float successIndex = 0f)
    {
        if (total <= 0)
            return;
        float to = Mathf.Clamp01((float)current / total);
        fill.fillAmount = Mathf.Clamp01((float)last / total);
        progressText.text = Mathf.Min(current, total) + "/" + total;
        StopAllCoroutines();
        if (current != last)
            StartCoroutine(Fill(fill.fillAmount, to));
        else
            fill.fillAmount = to;
    }

    private IEnumerator Fill(float from, float to)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            fill.fillAmount = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }
        fill.fillAmount = to;
    }

    public void CreateRewardsIcon(List<SystemAwardItem> rewards)
    {
        for (int i = rewardRoot.childCount - 1; i >= 0; i--)
            Destroy(rewardRoot.GetChild(i).gameObject);
        foreach (SystemAwardItem reward in rewards)
            AssetUtility.CreateAwardItem(reward, rewardRoot);
    }

    /// <summary>Lets the caller set the gift's look (the stage's own animation).</summary>
    public void ResetRewardButton(Action<SkeletonGraphic> reset)
    {
        reset(rewardButton);
    }
}
