/*
 * Item view for obstacles whose art depends on ObstacleModel.type: Bubble and Cream set skins, Box
 * picks a numbered animation from its hp, and Pretzel sets nothing. UpdateView refreshes through
 * the base and then plays still. OnHPChange plays the break effect, and for a Box reaching zero hp
 * it delays the base hp handling until the bohetang1-2 animation's duration has passed. The
 * directional Show methods build animation names from a prefix plus GetDirectionalName.
 */
using UnityEngine;
using QuabeRex.Actions;
using Spine;

/// <summary>
/// 障碍物（泡泡）View
/// </summary>
public class Obstacle : ItemView
{
    public Obstacle() { }

    /// <summary>
    /// 对应的Model
    /// </summary>
    public ObstacleModel obstacle { get { return _model as ObstacleModel; } }

    /// <summary>
    /// 根据障碍物类型更新皮肤
    /// </summary>
    protected override void UpdateAnimSkin(string animName = null, bool loop = false, float startTime = 0)
    {

        // A null skinName means no skin change; Pretzel and any unlisted type end with that.
        string skinName = null;
        switch (obstacle.type)
        {
            case ObstacleType.Pretzel:
                break;

            case ObstacleType.Bubble:
                skinName = "Bubble";
                break;

            case ObstacleType.Cream:
                // Cream skins are numbered by hp; at hp 1 the suffix depends on the cell at the
                // obstacle's own position, _2 when the check finds a Rabbit element there and _1
                // otherwise, giving for example naiyoutuzi1_2.
                skinName = "naiyoutuzi" + obstacle.hp;
                if (obstacle.hp == 1) {
                    CellModel nextCell = Engine.Instance.grid.GetCellAt(obstacle.row, obstacle.col);
                    if (nextCell != null && nextCell.HasElement(ElementType.None) && nextCell.element.type == ElementType.Rabbit) {
                        skinName += "_2";
                    }
                    else {
                        skinName += "_1";
                    }
                }
                break;
            case ObstacleType.Box:
                // An untouched box (hp equal to startHp, 1 to 4) plays bohetang{hp}-1; a damaged
                // one with hp 0 to 3 plays bohetang{hp+1}-2, so hp 2 after a hit gives
                // bohetang3-2. Out-of-range hp logs a warning and falls back to bohetang1-1.
                if (obstacle.hp == obstacle.startHp) {
                    if (obstacle.hp <= 4 && obstacle.hp > 0) {
                        animName = "bohetang" + obstacle.hp.ToString() + "-1";
                    }
                    else {
                        Debug.LogWarning("ObstacleType.Box wrong hp value");
                        animName = "bohetang" + "1-1";
                    }
                }
                else {
                    if (obstacle.hp < 4 && obstacle.hp >= 0) {
                        animName = "bohetang" + (obstacle.hp + 1).ToString() + "-2";
                    }
                    else {
                        Debug.LogWarning("ObstacleType.Box wrong hp value");
                        animName = "bohetang" + "1-1";
                    }
                }
                // Box returns here, so the skin step below never runs for it and the incoming
                // animName is replaced.
                ShowAnim(animName);
                return;
        }

        if (skinName != null) {
            SetAnimSkin(skinName, animName, loop, startTime);
        }
    }

    public override void OnHPChange()
    {
        EffectController.Current.PlayBreakObstacleEffect(this);

        if (obstacle.type == ObstacleType.Box && obstacle.hp == 0) { // 没血了 是盒子的话播动画
            // The animation is looked up in the skeleton data only to read its duration; if it is
            // absent the delay is zero.
            Spine.Animation anim = this.anim.skeletonDataAsset.GetSkeletonData(true).FindAnimation("bohetang1-2");
            float duration = 0;
            if (anim != null)
                duration = anim.duration;
            gameObject.RunActions(
                                // 重新设置动画
                                new MTCallFunc(()=>
                                {
                                    // base.UpdateView is called directly, skipping this class's
                                    // override and its ShowStillAnim.
                                    base.UpdateView(); 
                                }),
                                // 等待消除动画播放
                                new MTDelayTime(duration), 
                                new MTCallFunc (()=>
                                {
                                    base.OnHPChange();
                                })
                                );
        }
        else {
            base.OnHPChange();
        }
    }

    /// <summary>
    /// The base refresh runs with its default argument, then the still animation is started.
    /// </summary>
    public override void UpdateView(bool isFirst = false)
    {
        base.UpdateView();
        this.ShowStillAnim();
    }

    /// <summary>
    /// Returns false when the base refuses or no fly-out object is created. Bubble and Cream both
    /// fly a bubble object to target slot index on the UI effects holder; Pretzel flies a target
    /// icon for targets[index], scaled to 0.9, along the animation curve.
    /// </summary>
    public override bool ShowCollectAnim(int index)
    {
        if (!base.ShowCollectAnim(index))
            return false;

        if (obstacle.type == ObstacleType.Bubble) {
            GameObject thisItem = AssetUtility.CreateBubble(false);
            if (thisItem != null) {
                thisItem.transform.position = transform.position;
                EffectController.Current.ItemFlyToTarget(thisItem, index, EffectController.Current.uiEffectsHolder);
                return true;
            }
        }
        else if (obstacle.type == ObstacleType.Cream) {
            GameObject thisItem = AssetUtility.CreateBubble(false);
            if (thisItem != null) {
                thisItem.transform.position = transform.position;
                EffectController.Current.ItemFlyToTarget(thisItem, index, EffectController.Current.uiEffectsHolder);
                return true;
            }
        }
        else if (obstacle.type == ObstacleType.Pretzel)
        {
            TargetModel target = LevelController.Current.level.targets[index];
            GameObject flyingTarget = AssetUtility.CreateFlyingTarget(target, ElementType.None);
            if (flyingTarget != null)
            {
                flyingTarget.transform.position = transform.position;
                flyingTarget.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
                EffectController.Current.ItemFlyToTargetByAnimCurve(flyingTarget, index, false, false);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 显示气泡消失动画
    /// </summary>
    public void ShowDisappearAnim()
    {
        // Only bubbles react; their disappear look goes through the regular hp-change path and its
        // break effect.
        if (obstacle.type == ObstacleType.Bubble) {
            OnHPChange();
        }
    }

    /// <summary>
    /// 显示静态动画
    /// </summary>
    public void ShowStillAnim()
    {
        ShowAnim("still");
    }

    /// <summary>
    /// 显示提示动画
    /// </summary>
	public void ShowHintAnim(Vector2 direction)
    {
        if (obstacle.type == ObstacleType.Bubble)
        {
            ShowAnim("hint" + GetDirectionalName(direction), true);
        }
    }

    /// <summary>
    /// 冒泡泡的动画
    /// </summary>
    /// <param name="direction"></param>
    public void ShowBubbleMove(Vector2 direction, float startTime = 0)
    {
        // The true passed to GetDirectionalName selects its alternate naming, which ShowMoveAnim
        // also uses for the return move.
        ShowAnim("move2" + GetDirectionalName(direction, true), startTime: startTime);
    }

    /// <summary>
    /// 遇到边界导致方向变更的时候的动画
    /// </summary>
    /// <param name="direction"></param>
    public void ShowBorderBlockAnim(Vector2 direction)
    {
        ShowAnim("move3" + GetDirectionalName(direction));
    }

    /// <summary>
    /// 位置补间移动的动画
    /// </summary>
    /// <param name="active">移动到目标位置的动画 or 返回原位置的动画</param>
	public void ShowMoveAnim(bool active, Vector2 direction, float startTime = 0)
    {
        if (active)
        {
            ShowAnim("move0" + GetDirectionalName(direction), startTime: startTime);
        }
        else
        {
            ShowAnim("move1" + GetDirectionalName(direction, true), startTime: startTime);
        }
    }

    /// <summary>
    /// 准备下落
    /// </summary>
	public void ShowFallingAnim(Vector2 direction)
    {
        ShowAnim("falling" + GetDirectionalName(direction), startTime: 0);
    }

    /// <summary>
    /// 已下落
    /// </summary>
	public void ShowDroppedAnim(Vector2 direction)
    {
        ShowAnim("dropped" + GetDirectionalName(direction), startTime: 0);
    }
}
