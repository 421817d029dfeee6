using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A named flight shape: its curves give, over normalised time 0..1, the share of the distance
/// travelled and the share of the scale change applied. Without curves the flight is a straight
/// line at even speed that keeps the start scale.
/// </summary>
public class AnimCurveTemplate : MonoBehaviour
{
    public AnimationCurve animX;
    public AnimationCurve animY;
    public AnimationCurve animScaleX;
    public AnimationCurve animScaleY;

    private List<AnimCurveInfo> _infos = new List<AnimCurveInfo>();

    public void AddInfo(AnimCurveInfo info)
    {
        info.elapsed = 0;
        _infos.Add(info);
    }

    static float Eval(AnimationCurve curve, float t, float def)
    {
        return curve != null && curve.length > 0 ? curve.Evaluate(t) : def;
    }

    void Update()
    {
        for (int i = _infos.Count - 1; i >= 0; i--)
        {
            AnimCurveInfo info = _infos[i];
            info.elapsed += Time.deltaTime;
            float t = info.duration > 0 ? Mathf.Clamp01(info.elapsed / info.duration) : 1f;
            if (info.target != null)
            {
                Vector3 pos = info.startPos + new Vector3(Eval(animX, t, t) * info.distanceX, Eval(animY, t, t) * info.distanceY, 0);
                if (info.useLocal) info.target.transform.localPosition = pos;
                else info.target.transform.position = pos;
                info.target.transform.localScale = info.startScale +
                    new Vector3(Eval(animScaleX, t, 0) * info.scaleX, Eval(animScaleY, t, 0) * info.scaleY, 0);
            }
            if (t >= 1f)
            {
                _infos.RemoveAt(i);
                if (info.endCallBack != null) info.endCallBack();
            }
        }
    }
}
