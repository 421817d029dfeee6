using UnityEngine;
using Spine.Unity;

/// <summary>
/// View of a dye rug under a cell.
/// </summary>
public class DyeRugView : MonoBehaviour
{
    public DyeRug model;
    public SkeletonAnimation anim;
}
