/*
 * Spine view for a multi-color bomb whose look depends on model.subType: 1 and 2 have four colors,
 * 3 has five and 4 has six. ElimWaitingColors drains every color the model has queued; for each it
 * plays the subtype's eliminate animation, hides that color's attachment and spawns a break effect
 * at the color's slot position. When an eliminate animation completes, OnAnimCompleteDelegate
 * replays it while model.ReadyToBomb() is true and otherwise returns to the still animation.
 * DestroySelf only starts the final animation, and the model and base teardown run when that
 * animation completes.
 */
using UnityEngine;
using QuabeRex.Actions;

public class MultiColorBombView : Element
{
	public MultiColorBombView()
    {
    }

    /// <summary>
    /// Cast of the base model; null if the bound model is some other type.
    /// </summary>
    public MultiColorBombModel model { get { return _model as MultiColorBombModel; } }

    /// <summary>
    /// Every refresh restarts the still animation; only the first one resets the skeleton.
    /// </summary>
    public override void UpdateView(bool isFirst = false)
    {
        ShowMultiColorBombStillAnim(isFirst);
    }

    /// <summary>
    /// reset zeroes the mix time and snaps the slots to setup pose before the subtype's still
    /// animation starts on track 0; a subType outside 1 to 4 leaves the current animation playing.
    /// </summary>
    private void ShowMultiColorBombStillAnim(bool reset)
    {
        // 恢复初始状态（不知道有没有用……）
        if (reset)
        {
            anim.state.Data.DefaultMix = 0;
            anim.loop = false;
            anim.Skeleton.SetSlotsToSetupPose();
        }

        if (model.subType == 1) { // IceBagPlus4 4色
            anim.state.SetAnimation(0, "dangao4_2_1", false);
        }
        else if (model.subType == 2) {
            anim.state.SetAnimation(0, "dangao4_1_1", false);
        }
        else if (model.subType == 3) { // IcePackPlus 5色
            anim.state.SetAnimation(0, "dangao5_1", false);
        }
        else if (model.subType == 4) { // IceBlockPlus 6色
            anim.state.SetAnimation(0, "dangao6_1", false);
        }
    }

    public void ElimWaitingColors()
    {
        ElementColor color;
        int waitingColorNum;
        // The model yields each pending color with its waiting index, and the index picks the slot
        // position in fourPoss, fivePoss or sixPoss; for example subType 3 with index 2 centers
        // the effect at (-0.5, 1).
        while (model.TryElimNextColor(out color, out waitingColorNum))
        {
            string disappearAttachmentName = null;
            Vector2 centerPos = new Vector2();
            if (model.subType == 1 || model.subType == 2) // 两个四色都是这套动画
            {
                if (model.subType == 1) {
                    anim.state.SetAnimation(0, "dangao4_2_2", false);
                }
                else {
                    anim.state.SetAnimation(0, "dangao4_1_2", false);
                }
                centerPos = fourPoss[waitingColorNum];
                switch (color)
                {
                    case ElementColor.Red: disappearAttachmentName = "hong4_1"; break;
                    case ElementColor.Yellow: disappearAttachmentName = "huang4_1"; break;
                    case ElementColor.Blue: disappearAttachmentName = "lan4_1"; break;
                    case ElementColor.Popcorn: disappearAttachmentName = "bai4_1"; break;
                    case ElementColor.Green: disappearAttachmentName = "lv4_1"; break;
                }
            }
            else if (model.subType == 3) {
                anim.state.SetAnimation(0, "dangao5_2", false);
                centerPos = fivePoss[waitingColorNum];
                switch (color)
                {
                    case ElementColor.Red: disappearAttachmentName = "hong5_1"; break;
                    case ElementColor.Yellow: disappearAttachmentName = "huang5_1"; break;
                    case ElementColor.Blue: disappearAttachmentName = "lan5_1"; break;
                    case ElementColor.Purple: disappearAttachmentName = "zi5_1"; break;
                    case ElementColor.Green: disappearAttachmentName = "lv5_1"; break;
                }
            }
            else if (model.subType == 4) {
                anim.state.SetAnimation(0, "dangao6_2", false);
                centerPos = sixPoss[waitingColorNum];
                switch (color)
                {
                    case ElementColor.Red: disappearAttachmentName = "hong6_1"; break;
                    case ElementColor.Yellow: disappearAttachmentName = "huang6_1"; break;
                    case ElementColor.Blue: disappearAttachmentName = "lan6_1"; break;
                    case ElementColor.Brown: disappearAttachmentName = "zong6_1"; break;
                    case ElementColor.Purple: disappearAttachmentName = "zi6_1"; break;
                    case ElementColor.Green: disappearAttachmentName = "lv6_1"; break;
                }
            }
            // Setting the attachment to null empties the named slot, hiding that color's piece.
            anim.skeleton.SetAttachment(disappearAttachmentName, null);

            // 生成当前颜色的碎散特效
            string effectName = null;
            switch (color)
            {
                case ElementColor.Red: effectName = "hongsui"; break;
                case ElementColor.Yellow: effectName = "huangsui"; break;
                case ElementColor.Blue: effectName = "lansui"; break;
                case ElementColor.Popcorn: effectName = "baisui"; break;
                case ElementColor.Brown: effectName = "hesui"; break;
                case ElementColor.Purple: effectName = "zisui"; break;
                case ElementColor.Green: effectName = "lvsui"; break;
            }
            GameObject effect = AssetUtility.InstantiatePrefab("Level/Elements/SpineMultiColorBombBreak");
            // The z offset is slightly negative, and SetParent with false keeps these values as
            // local coordinates under the anim transform.
            effect.transform.localPosition = new Vector3(centerPos.x, centerPos.y, -0.0001f);
            effect.transform.SetParent(this.anim.transform, false);
            Spine.Unity.SkeletonAnimation effectAnim = effect.GetComponent<Spine.Unity.SkeletonAnimation>();
            effectAnim.loop = false;
            effectAnim.AnimationName = effectName;
            // 延迟一秒过后移除thisEffect
            effect.RunActions(
                new MTDelayTime(1),
                new MTCallFunc(() => UnityEngine.Object.Destroy(effect))
            );
        }
    }

    /// <summary>
    /// Only starts the final animation; the base teardown runs from OnAnimCompleteDelegate once it
    /// finishes, so the object lives until then.
    /// </summary>
    protected override void DestroySelf()
    {
        // 恢复初始状态（不知道有没有用……）
        anim.Skeleton.SetSlotsToSetupPose();

        anim.state.SetAnimation(0, "dadangaoposui", false);
    }

    /// <summary>
    /// Slot centers in local space, indexed by the model's waiting-color number; the four, five and
    /// six entries match the subtypes' color counts.
    /// </summary>
    private static Vector2[] fourPoss = {
        new Vector2(0, -0.5f),
        new Vector2(-0.9f, 0.3f),
        new Vector2(0, 0.9f),
        new Vector2(0.9f, 0.3f)
    };

    private static Vector2[] fivePoss = {
        new Vector2(0.1f, -0.5f),
        new Vector2(-1, 0.05f),
        new Vector2(-0.5f, 1),
        new Vector2(0.6f, 1),
        new Vector2(1, 0.05f),
    };

    private static Vector2[] sixPoss = {
        new Vector2(0, -0.5f),
        new Vector2(-0.9f, -0.05f),
        new Vector2(-0.9f, 0.75f),
        new Vector2(0, 1.1f),
        new Vector2(0.8f, 0.75f),
        new Vector2(0.9f, -0.1f)
    };

    /// <summary>
    /// Runs on every Spine completion; animation names not listed here, such as the still ones, are
    /// ignored.
    /// </summary>
    public override void OnAnimCompleteDelegate(Spine.TrackEntry entry)
    {
        string animName = entry.animation.name;
        if (animName == "dangao4_2_2" || animName == "dangao4_1_2" || animName == "dangao5_2" || animName == "dangao6_2") // 消除一个颜色结束
        {
            // 如果需要继续消除下一个颜色，继续触发当前动画，否则显示静态动画
            if (model.ReadyToBomb()) {
                anim.state.SetAnimation(0, animName, false);
            }
            else {
                ShowMultiColorBombStillAnim(false);
            }
        }
        else if (animName == "dadangaoposui") // 爆炸彻底完成 彻底地毁灭自己
        {
            // Model cleanup comes before base.DestroySelf, which the override above defers to this
            // point.
            model.OnDestroy();
            base.DestroySelf();
        }
    }
}
