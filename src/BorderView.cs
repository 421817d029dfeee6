using UnityEngine;
using Spine.Unity;

/// <summary>
/// View of a wall on a cell edge; lastAnim is the animation last asked for.
/// </summary>
public class BorderView : MonoBehaviour
{
    public BorderModel model;
    public SkeletonAnimation anim;
    public string lastAnim;

    public void ShowAnim(string animName, bool loop, float startTime)
    {
        lastAnim = animName;
        if (anim == null || anim.Skeleton == null || anim.Skeleton.Data.FindAnimation(animName) == null) return;
        anim.AnimationName = null;
        anim.loop = loop;
        anim.AnimationName = animName;
        anim.Update(startTime);
    }
}
