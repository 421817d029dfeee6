using UnityEngine;
using Spine.Unity;

/// <summary>
/// Shared part of the customers beside the board: remembers the animation last asked for and
/// plays it on the customer's skeleton when the art has one.
/// </summary>
public abstract class CustomerAnimator : MonoBehaviour
{
    public string lastAnim;
    protected int _moves;
    protected bool _failed;

    protected void Play(string animName, bool loop = false)
    {
        lastAnim = animName;
        var skeleton = GetComponentInChildren<SkeletonAnimation>();
        if (skeleton == null || skeleton.Skeleton == null || skeleton.Skeleton.Data.FindAnimation(animName) == null) return;
        skeleton.AnimationName = null;
        skeleton.loop = loop;
        skeleton.AnimationName = animName;
    }

    /// <summary>
    /// Few moves left make a customer worried.
    /// </summary>
    public void OnMovesChanged(int moves)
    {
        _moves = moves;
        Refresh();
    }

    public virtual void Refresh()
    {
        if (!_failed) Play(_moves > 0 && _moves <= 5 ? "worried" : "idle", true);
    }

    public void OnLevelFailed()
    {
        _failed = true;
        Play("sad", true);
    }

    public void ShowCustomer()
    {
        gameObject.SetActive(true);
        Play("enter");
    }
}
