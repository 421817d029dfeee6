using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;

/// <summary>
/// A reward chest: its animation, the bubble that lists the rewards and the tap tip.
/// </summary>
public class RewardBoxView : MonoBehaviour
{
    public SkeletonGraphic box;
    public GameObject bubble;
    public GameObject tip;
    public Transform rewardRoot;

    public void PlayAnim(string name, bool loop)
    {
        box.AnimationState.SetAnimation(0, name, loop);
    }

    public void SetBubbleEnable(bool enable)
    {
        bubble.SetActive(enable);
    }

    public void SetTipEnable(bool enable)
    {
        tip.SetActive(enable);
    }

    public void SetReward(List<SystemAwardItem> awards)
    {
        for (int i = rewardRoot.childCount - 1; i >= 0; i--)
            Destroy(rewardRoot.GetChild(i).gameObject);
        foreach (SystemAwardItem award in awards)
            AssetUtility.CreateAwardItem(award, rewardRoot);
    }

    /// <summary>Fills the bubble with the rewards and shows it or not.</summary>
    public void SetRewardBox(List<SystemAwardItem> awards, bool showBubble)
    {
        SetReward(awards);
        SetBubbleEnable(showBubble);
    }
}
