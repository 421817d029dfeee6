/*
 * Item view for a bubble-emitting nozzle: UpdateView rotates it to face the model's direction, and
 * ShowPopAnim plays the launch animation while sending a bubble and a particle effect upward.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;
using Spine;

/// <summary>
/// 出泡泡的喷口 View
/// </summary>
public class OutBubbleNozzle : ItemView
{
    public OutBubbleNozzle() { }

    /// <summary>
    /// 对应的Model
    /// </summary>
    public OutBubbleNozzleModel nozzle { get { return _model as OutBubbleNozzleModel; } }

    public override void UpdateView(bool isFirst = false)
    {
        OnDirectionChange();
    }

    private void OnDirectionChange()
    {
        var direction = nozzle.direction;
        Vector3 localE = new Vector3(0, 0, 0);
        // Up is the unrotated pose; down, left and right turn the nozzle by 180, 90 and 270
        // degrees about z, and any other vector leaves it at 0.
        if (direction == Vector2.down) localE.z = 180;
        else if (direction == Vector2.left) localE.z = 90;
        else if (direction == Vector2.right) localE.z = 270;
        transform.localEulerAngles = localE;
    }

    public void ShowPopAnim()
    {
        float height = 1; // 向上飞的距离
        Vector3 fromPos = new Vector3(0, 0, -0.01f); // 发射位置相对于泡泡龙位置的偏移
        Vector3 toPos = new Vector3(0, height, fromPos.z); // 泡泡飞到的位置相对于泡泡龙位置的偏移

        ShowAnim("launch");

        float delayTime = 0.1f; // 向上飞之前的延时
        // With a 0.1 s delay the flight lasts 0.3 s, so the rise ends 0.4 s after the call.
        float duration = 0.4f - delayTime; // 向上飞的时间/ 发射泡泡放大的时间

        GameObject thisObj = AssetUtility.CreateBubble(true); // 创建被发射的泡泡
        Vector3 scale = thisObj.transform.localScale;
        float fromScale = 0.1f;
        thisObj.transform.localScale = new Vector3(scale.x * fromScale, scale.y * fromScale, scale.z * fromScale); // 泡泡初始大小为龙口处的10%
        thisObj.transform.localPosition = fromPos;
        // MTScaleBy multiplies by 1/0.1 = 10, bringing the bubble from 10% back to its prefab
        // scale while it rises one unit.
        var spawn = new MTSpawn(new MTMoveTo(duration, toPos, false), new MTScaleBy(duration, 1 / fromScale)); // 动画：向上飞且变大到原来的正常大小
        thisObj.RunActions(new MTDelayTime(delayTime), spawn, new MTDestroy(0));

        TransformUtil.AddChild(transform, thisObj.transform, false);

        // The particle target is transform.position + toPos in world space, so it rises along
        // world up whatever the nozzle's rotation, while the child bubble moves in rotated local
        // space.
        fromPos.z = 0;
        toPos.z = 0;

        GameObject thisGameObj = AssetUtility.InstantiatePrefab("Effects/Particle/bubble/bubble_flying"); // 创建泡泡粒子
        thisGameObj.transform.position = this.transform.position;
        thisGameObj.RunActions(new MTDelayTime(delayTime), new MTMoveTo(duration, transform.position + toPos, true), new MTDelayTime(0.1f), new MTDestroy(0)); // 向上飞，到达泡泡初始位置之后粒子立即消失

    }
}
