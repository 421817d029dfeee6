/*
 * Finds the child SkeletonAnimation on first use, then plays an animation or applies a skin on it.
 * After each change it re-applies the current level's grid mask to that object.
 */
using QuabeRex.Utils;
using Spine.Unity;
using UnityEngine;

public class JamView:MonoBehaviour
{
    public CellModel model;

    private SkeletonAnimation _anim;
    public SkeletonAnimation anim
    {
        get { return _anim; }
    }
    public void ShowAnim(string animName, bool loop = false, float startTime = 0)
    {
        UpdateAnim();

        if(_anim!=null)
        {
            _anim.gameObject.ShowSpineAnim(animName, loop, startTime);
            LevelController.Current.gridMask.MaskGameObject(_anim.gameObject);
        }
    }

    public void UpdateSkin(string skinName)
    {
        UpdateAnim();

        if (_anim != null)
        {
            _anim.gameObject.InitSpineAnim(skinName);
            LevelController.Current.gridMask.MaskGameObject(_anim.gameObject);
        }
    }

    /// <summary>
    /// The lookup is cached after the first success; while no child has the component, both callers
    /// do nothing and retry the search next call.
    /// </summary>
    private void UpdateAnim()
    {
        if(_anim==null)
        {
            _anim = gameObject.GetComponentInChildren<SkeletonAnimation>();
        }
    }
}
