using System;
using UnityEngine;

/// <summary>
/// One flight an AnimCurveTemplate plays: the target moves by (distanceX, distanceY) from
/// startPos over duration, its scale goes from startScale by (scaleX, scaleY) times the scale
/// curves, and endCallBack runs when it lands. With useLocal false positions are world ones.
/// </summary>
public class AnimCurveInfo
{
    public GameObject target;
    public float distanceX;
    public float distanceY;
    public float scaleX;
    public float scaleY;
    public float duration;
    public bool useLocal;
    public Vector3 startPos;
    public Vector3 startScale;
    public Action endCallBack;
    public float elapsed;

    public AnimCurveInfo(GameObject target, float distanceX, float distanceY, float scaleX, float scaleY, float duration, bool useLocal = true)
    {
        this.target = target;
        this.distanceX = distanceX;
        this.distanceY = distanceY;
        this.scaleX = scaleX;
        this.scaleY = scaleY;
        this.duration = duration;
        this.useLocal = useLocal;
        if (target != null)
        {
            startPos = useLocal ? target.transform.localPosition : target.transform.position;
            startScale = target.transform.localScale;
        }
    }
}
