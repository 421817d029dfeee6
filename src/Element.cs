using System.Collections;
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;

/// <summary>
/// View of an ElementModel. Each Show call asks the skeleton for an animation named after the
/// action and, for moves, the direction ("falling_d", "dropped_u"...); lastAnim keeps the last
/// one asked for, also when the art has no skeleton.
/// </summary>
public class Element : ItemView
{
    private string _lastAnim;
    private bool _isElementShaking;

    public ElementModel element { get { return _model as ElementModel; } }

    public string lastAnim { get { return _lastAnim; } }

    public bool isElementShaking { get { return _isElementShaking; } }

    void Play(string animName, bool loop = false, float startTime = 0f)
    {
        _lastAnim = animName;
        ShowAnim(animName, loop, startTime);
    }

    public override void UpdateView(bool isFirst = false)
    {
        base.UpdateView(isFirst);
        if (element != null && !element.isDead)
        {
            ShowStillAnim(isFirst);
        }
    }

    /// <summary>
    /// Only pieces that fall have falling and landing animations.
    /// </summary>
    public bool CanShowFallingOrDroppedAnim()
    {
        return element != null && element.isMovable && !element.isDead;
    }

    public virtual void ShowStillAnim(bool isFirst = false)
    {
        Play("still", true);
    }

    public void ShowIdleAnim() { Play("idle"); }
    public void ShowBombAnim() { Play("bomb"); }
    public void ShowTriggerAnim() { Play("trigger"); }
    public void ShowExplodeColor() { Play("explode"); }
    public void ShowGroup() { Play("group"); }
    public void ShowSecondrySquare() { Play("secondary"); }
    public void ShowShakeAnim() { Play("shake"); }
    public void ShowFallingAnim(Vector2 direction) { Play("falling" + GetDirectionalName(direction)); }
    public void ShowDroppedAnim(Vector2 direction) { Play("dropped" + GetDirectionalName(direction)); }
    public void ShowHintAnim(Vector2 direction) { Play("hint" + GetDirectionalName(direction), true); }
    public void ShowCombineAnim(Vector2 direction) { Play("combine" + GetDirectionalName(direction)); }
    public void ShowBorderBlockAnim(Vector2 direction) { Play("move3" + GetDirectionalName(direction)); }

    public void ShowBubbleMove(Vector2 direction, float startTime = 0)
    {
        Play("move2" + GetDirectionalName(direction, true), false, startTime);
    }

    /// <summary>
    /// active: the move to the swap target; otherwise the move back to the own cell.
    /// </summary>
    public void ShowMoveAnim(bool active, Vector2 direction, float startTime = 0)
    {
        Play((active ? "move0" : "move1") + GetDirectionalName(direction, !active), false, startTime);
    }

    public void StopAnim()
    {
        _lastAnim = null;
        if (anim != null) anim.AnimationName = null;
    }

    /// <summary>
    /// A cleared piece's view leaves the grid once the engine's step that cleared it is over: the
    /// engine still reads it there after the piece's elimination command has started (the
    /// red-green meter's fly, the diamond box's effect, a candy's replacement).
    /// </summary>
    protected override void DestroySelf()
    {
        ElementModel cleared = element;
        gameObject.RunActions(new MTCallFunc(() =>
        {
            Grid grid = LevelController.Current != null ? LevelController.Current.currGridView : null;
            if (grid != null && grid.GetElement(cleared) == this) base.DestroySelf();
        }));
    }

    public void OnTriggerCDChange()
    {
        if (element != null && element.isTrigger) Play("cd" + Mathf.Max(0, element.triggerCD));
    }

    /// <summary>
    /// Sends num copies of the collected piece to the top-bar slot of target index (none for a
    /// negative index); with randomPos they scatter first. The week race's lemons (its
    /// WeeksCollection target) fly to the weeks clock instead, and charge it. The kinds whose count
    /// TargetModel.AddNumElim leaves to the flight are counted when it lands; an ordinary piece's
    /// target was counted there at once, so its copies fly as collections that count nothing.
    /// </summary>
    public bool ShowCollectAnim(int index, int num, bool randomPos)
    {
        if (!ShowCollectAnim(index) || LevelController.Current == null) return false;
        TargetModel target = LevelController.Current.level.targets[index];
        bool isWeekProp = target.type == ItemType.Element && target.subType == (int)ElementType.WeeksCollection;
        bool flightCounts = isWeekProp || target.subType == (int)ElementType.Candy || target.subType == (int)ElementType.PopcornBucket;
        for (int i = 0; i < num; i++)
        {
            GameObject flying = AssetUtility.CreateFlyingTarget(target, element != null ? element.type : ElementType.None);
            if (flying == null) continue;
            flying.transform.position = transform.position;
            if (flightCounts) EffectController.Current.ItemFlyToTargetByAnimCurve(flying, index, randomPos, isWeekProp);
            else EffectController.Current.CollectionFlyToTargetByAnimCurve(flying, index, false);
        }
        return true;
    }

    public void SetSortingLayer(string layerName)
    {
        foreach (var r in GetComponentsInChildren<Renderer>())
        {
            r.sortingLayerName = layerName;
        }
    }

    /// <summary>
    /// Nudges the view by each shake in turn (direction times magnitude, over its time) and puts
    /// it back where it was.
    /// </summary>
    public void ShakeSlightly(ElementShakeInfo[] shakeInfos)
    {
        if (shakeInfos == null || shakeInfos.Length == 0 || _isElementShaking) return;
        StartCoroutine(Shake(shakeInfos));
    }

    IEnumerator Shake(ElementShakeInfo[] shakeInfos)
    {
        _isElementShaking = true;
        Vector3 origin = transform.localPosition, shift = Vector3.zero;
        foreach (var info in shakeInfos)
        {
            Vector3 offset = new Vector3(info.direction.x, info.direction.y, 0) * Mathf.Abs(info.magnitude);
            float half = info.time * 0.5f, t = 0;
            while (t < info.time)
            {
                // A piece that starts to fall leaves the shake, its view rid of the shake's shift (a
                // view off its line stalls a diagonal fall): its move places the view from now on.
                if (element != null && element.isMoving) { transform.localPosition -= shift; _isElementShaking = false; yield break; }
                t += Time.deltaTime;
                float k = t < half ? t / half : Mathf.Max(0, (info.time - t) / half);
                shift = offset * k;
                transform.localPosition = origin + shift;
                yield return null;
            }
        }
        if (element == null || !element.isMoving) transform.localPosition = origin;
        _isElementShaking = false;
    }
}
