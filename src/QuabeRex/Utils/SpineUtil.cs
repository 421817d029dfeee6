using Spine.Unity;
using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>Plays animations of the skeleton on an object (or its first child that has one).</summary>
    public static class SpineUtil
    {
        /// <summary>Plays the animation on track 0 from startTime seconds in.</summary>
        public static void ShowSpineAnim(this GameObject go, string animName, bool loop = false, float startTime = 0f)
        {
            SkeletonAnimation anim = go.GetComponentInChildren<SkeletonAnimation>(true);
            if (anim == null || anim.AnimationState == null) return;
            anim.AnimationState.SetAnimation(0, animName, loop);
            if (startTime > 0f) anim.Update(startTime);
        }

        /// <summary>Shows the skin in its setup pose.</summary>
        public static void InitSpineAnim(this GameObject go, string skinName)
        {
            SkeletonAnimation anim = go.GetComponentInChildren<SkeletonAnimation>(true);
            if (anim == null || anim.skeleton == null) return;
            anim.skeleton.SetSkin(skinName);
            anim.skeleton.SetToSetupPose();
        }
    }
}
