// Stand-in for the iTween visual editor's event component (iTweenEvent), with the game's own
// SetTargetPos: Values holds the tween's settings ("time" in seconds, 1 unless set, as iTween's
// default; "path" names a path drawn in the editor, which does not exist here). Play moves the
// object's local position from where it is to the target set by SetTargetPos over that time, in a
// straight line, on the engine's clock (through the DOTween stand-in's runner).
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class iTweenEvent : MonoBehaviour
{
    public bool playAutomatically = true;
    public Dictionary<string, object> Values = new Dictionary<string, object> { { "time", 1f } };
    Vector3? target;

    /// <summary>Sets where the path ends, relative to the object's parent; mirrored tells that the path is flipped to the left.</summary>
    public void SetTargetPos(Vector3 targetPos, bool mirrored) => target = targetPos;

    public void Play()
    {
        float time = Values.TryGetValue("time", out var t) ? System.Convert.ToSingle(t) : 1f;
        transform.DOLocalMove(target ?? transform.localPosition, time).SetEase(Ease.Linear);
    }
}
