/*
 * Spawns and times the visual effects of a grid-based match game: floating score numbers, particle
 * or Spine effects chosen by element, obstacle or addition type, objects moved along iTween paths,
 * and objects flown along named animation curves to level targets, the move counter, a pig or a
 * currency position. Most one-shot effects go through ShowEffectAndDestroy, which checks the
 * particle setting, may delay through a coroutine, then instantiates, positions, scales and
 * parents the prefab and schedules its destruction. Flying objects get a displacement vector whose
 * squared length is mapped from 25..250 onto a flight time. They then go to
 * AnimCurveManager.Current, and their end callbacks pool the object and report target changes to
 * ModelBinder. Callers reach the instance through Current, which exists only between Awake and
 * OnDestroy.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using QuabeRex;
using QuabeRex.Utils;
using QuabeRex.Actions;
using Spine.Unity;
using DG.Tweening;

public class EffectController : MonoBehaviour {

    /// <summary>
    /// Holds the most recently awakened instance; a second instance would replace the first one
    /// here.
    /// </summary>
    private static EffectController current;
    /// <summary>
    /// Static access point used by callers and by this class itself. It returns null before Awake
    /// has run and after the instance is destroyed.
    /// </summary>
    public static EffectController Current {
        get {
            return current;
        }
    }


    //消除分数父节点
    public Transform uiEffectsHolder;
    /// <summary>
    /// Default parent for score numbers, ShowEffectAndDestroy, path effects and some fliers. Grid
    /// coordinates (col as x, row as y) passed to those methods become local positions under this
    /// transform.
    /// </summary>
    public Transform gridEffectsHolder;

    /// <summary>
    /// True while either holder still has any child. Effects parented elsewhere do not count, such
    /// as those given an explicit parent, the one from PlayEffect, and the one from PlaySpineAnim.
    /// </summary>
    public bool isRunning {
        get {
            return uiEffectsHolder.childCount > 0 || gridEffectsHolder.childCount > 0;
        }
    }

    /// <summary>
    /// Filled on the first GoldFlyToPigByAnimCurve call and reused for every later gold flight.
    /// </summary>
    private SkeletonAnimation pigAnim;


    private const string pigHappy = "happy_Gold";

	// Use this for initialization
	void Awake () {
        // Registers this instance so that static callers can reach it through Current.
        current = this;
	}
    private void OnDestroy() {
        // Clears the static reference unconditionally, whichever instance is currently registered.
        current = null;
    }

    #region 消除元素获得的分数
    /// <summary>
    /// 显示消除元素获得的分数
    /// </summary>
    /// <param name="row">Row.</param>
    /// <param name="col">Col.</param>
    /// <param name="score">Score.</param>
    public void ShowElimScore(float row, float col, int score, ElementColor color = ElementColor.None, int power = 1) {
        // A zero score spawns nothing at all.
        if (score == 0) {
            return;
        }
        // Prefab name comes from the enum name, so each ElementColor except None needs a matching
        // prefab under Numbers; None uses Numbers/Common.
        string fileName = "Common";
        if (color != ElementColor.None) {
            fileName = color.ToString();
        }
        var gameObj = AssetUtility.InstantiatePrefab("Numbers/" + fileName);
        TextMesh text = gameObj.GetComponent<TextMesh>();
        text.text = score.ToString();
        // Row and column are floats so a number can sit between cells; column maps to x and row to
        // y.
        gameObj.transform.localPosition = new Vector3(col, row, 0);
        // Starts almost invisible at 0.04 and grows through the scale action below.
        gameObj.transform.localScale = new Vector3(0.04f, 0.04f, 0.04f);
        gameObj.SetAlpha(1);
        // The Tutor sorting layer draws the number above grid content that sits on lower layers.
        gameObj.GetComponent<MeshRenderer>().sortingLayerName = "Tutor";
        gridEffectsHolder.AddChild(gameObj.transform);
        // Target scale rises 0.01 per power level above 1, e.g. power 1 gives 0.1 and power 4
        // gives 0.13. It is reached over 0.6 s, after which the object is destroyed.
        gameObj.RunActions(new MTScaleTo(0.6f, 0.1f + (power - 1) * 0.01f), new MTDestroy());
        // A 0.4 s wait plus a 0.2 s fade adds up to 0.6 s, the same length as the scale step that
        // ends in MTDestroy.
        gameObj.RunActions(new MTDelayTime(0.4f), new MTFontFadeTo(0.2f, 0));

    }
    #endregion 消除元素获得的分数

    #region 特效动画

    // 显示时间固定的特效动画. 1秒
    public GameObject ShowEffectAndDestroy(string path, int row, int col, float delay = 0f, float duration = 1f,
        float scale = 1f, Transform parent = null) {
        // Converts a grid cell to a local position, e.g. row 2, col 5 becomes (5, 2, 0).
        Vector3 curPos = new Vector3(col, row, 0);
        return ShowEffectAndDestroy(path, curPos, delay, duration, scale, parent);
    }

    // 显示时间可自定义的特效动画
    public GameObject ShowEffectAndDestroy(string path,
        Vector3 curPos,
        float delay = 0f, float duration = 1f, float scale = 1f,
        Transform parent = null, string sortingLayer = null, string animName = null) {
        // With particles switched off in GameConfig, nothing is created and null is returned;
        // callers that use the result check for null.
        if (!GameConfig.Instance.ParticleSystemOn) {
            return null;
        }
        // A delayed effect does not exist yet, so null is returned and the caller cannot adjust
        // it. The coroutine runs on this MonoBehaviour and stops if its GameObject is destroyed or
        // deactivated first.
        if (delay > 0) {
            StartCoroutine(DelayShowEffectAndDestroy(path, curPos, delay, duration, scale, parent, sortingLayer, animName));
            return null;
        } else {
            return DoShowEffectAndDestroy(path, curPos, duration, scale, parent, sortingLayer, animName);
        }
    }

    /// <summary>
    /// Waits the delay in scaled game time, then spawns the effect and discards the returned
    /// object.
    /// </summary>
    IEnumerator DelayShowEffectAndDestroy(string path,
        Vector3 curPos,
        float delay = 0f, float duration = 1f, float scale = 1f,
        Transform parent = null, string sortingLayer = null, string animName = null) {
        yield return new WaitForSeconds(delay);
        DoShowEffectAndDestroy(path, curPos, duration, scale, parent, sortingLayer, animName);
    }

    /// <summary>
    /// Does the actual spawning for both the immediate and the delayed paths; a prefab that fails
    /// to load yields null.
    /// </summary>
    GameObject DoShowEffectAndDestroy(string path,
        Vector3 curPos,
        float duration = 1f, float scale = 1f,
        Transform parent = null, string sortingLayer = null, string animName = null) {
        var effect = AssetUtility.InstantiatePrefab(path);
        if (effect == null) {
            return effect;
        }
        // The position is written before the object is attached under its parent with AddChild.
        effect.transform.localPosition = curPos;
        // The sorting layer is set only on the first Renderer under the first SkeletonRenderer
        // found. Other renderers in the prefab, such as particle systems, keep their own layers.
        if (sortingLayer != null) {
            SkeletonRenderer skeletonRenderer = effect.GetComponentInChildren<SkeletonRenderer>();
            if (skeletonRenderer != null) {
                Renderer renderer = skeletonRenderer.gameObject.GetComponentInChildren<Renderer>();
                if (renderer != null) {
                    renderer.sortingLayerName = sortingLayer;
                }
            }
        }
        // Plays animName once on track 0, and the immediate Update applies its first pose before
        // the next frame. Prefabs given an animName must carry a SkeletonAnimation on their root
        // object.
        if (animName != null) {
            SkeletonAnimation anim = effect.GetComponent<SkeletonAnimation>();
            anim.AnimationState.SetAnimation(0, animName, false);
            anim.Update();
        }

        // Kept so the scheduled clean-up can restore the prefab's own scale, e.g. an origin of
        // (1,1,1) scaled by 0.6 becomes (0.6,0.6,0.6) and later goes back to (1,1,1).
        var originScale = effect.transform.localScale;
        if (scale != 1) {
            effect.transform.localScale = new Vector3(originScale.x * scale, originScale.y * scale, originScale.z * scale);
        }
        // Without an explicit parent the effect goes under gridEffectsHolder and counts toward
        // isRunning.
        if (parent == null) {
            gridEffectsHolder.AddChild(effect.transform);
        } else {
            parent.AddChild(effect.transform);
        }

        // Particle start sizes are multiplied by the same factor as the transform, through
        // ScaleParticle.
        ScaleParticle(effect.transform, scale);
        // A duration of zero or less schedules no destruction; the caller then owns the object and
        // can remove it with DestroyEffect.
        if (duration > 0) {
            effect.RunActions(
                new MTDelayTime(duration),
                new MTCallFunc(() => {
                    if (effect != null) {
                        effect.transform.localScale = originScale;
                        ScaleParticle(effect.transform, 1f / scale);
                    }
                }),
                new MTDestroy()
                );
        }
        
        return effect;
    }

    /// <summary>
    /// Multiplies startSize of every ParticleSystem on the descendants of curTransform, depth
    /// first. A ParticleSystem on curTransform itself is not touched, and a factor of 1 returns at
    /// once.
    /// </summary>
    private void ScaleParticle(Transform curTransform, float scale = 1) {
        if (scale == 1) {
            return;
        }
        var childCount = curTransform.childCount;
        for (var i = 0; i < childCount; i++) {
            var child = curTransform.GetChild(i);
            var emitter = child.gameObject.GetComponent<ParticleSystem>();
            if (emitter != null) {
                emitter.startSize *= scale;
            }
            // Recurses into the child so grandchildren at any depth are scaled as well.
            ScaleParticle(child, scale);
        }
    }
    /// <summary>
    /// Removes an effect that was created with no auto-destroy. It first divides the transform
    /// scale and particle sizes by the scale used at creation, e.g. a localScale of 0.6 with scale
    /// 0.6 returns to 1, and then pools the object immediately.
    /// </summary>
    public void DestroyEffect(UnityEngine.GameObject effect, float scale = 1) {
        if (scale != 1) {
            var a = effect.transform.localScale / scale;
            effect.transform.localScale = a;
            ScaleParticle(effect.transform, 1f / scale);
        }
        ObjectPool.PoolDestroy(effect, 0, string.Empty);
    }

    /// <summary>
    /// Builds three levels under gridEffectsHolder: an empty offset object at start, the iTween
    /// mover prefab at its origin, and the given effect at the mover's origin. The path therefore
    /// animates relative to start.
    /// </summary>
    public float AddItweenPathEffectToEffectWithCallBack(GameObject effectPathGO, string itweenPath, string flyPath,
        Vector3 start, Vector3 end, bool refect, MTCallFunc callBack) {
        var effectMove = AssetUtility.InstantiatePrefab(itweenPath);

        var effectOffset = new GameObject();
        gridEffectsHolder.AddChild(effectOffset.transform);
        effectOffset.transform.localPosition = start;

        effectOffset.transform.AddChild(effectMove.transform);
        effectMove.transform.localPosition = Vector3.zero;

        effectMove.transform.AddChild(effectPathGO.transform);
        effectPathGO.transform.localPosition = Vector3.zero;

        // Without an iTweenEvent the duration stays 0, so the callback runs and the offset object
        // is destroyed almost at once, taking its children with it.
        iTweenEvent ite = effectMove.GetComponent<iTweenEvent>();
        float duration = 0;
        if (ite != null) {
            ite.Values["path"] = flyPath;
            ite.SetTargetPos(end, refect);
            // The stored time must be a boxed float; unboxing any other type throws
            // InvalidCastException.
            duration = (float)ite.Values["time"];
            ite.Play();
        }

        // callBack runs after the path time and before the offset object, with the mover and
        // effect under it, is destroyed.
        effectOffset.RunActions(new MTDelayTime(duration), callBack, new MTDestroy());
        return duration;
    }

    /// <summary>
    /// 在指定格子创建一个飞行元素
    /// </summary>
    public Element CreateCloverAsMissile(int row, int col, ElementColor color) {
        var gfModel = ElementModel.CreateFish(color, BombType.None);
        gfModel.SetPosition(row, col);
        Element gfElement = AssetUtility.CreateElement(gfModel);
        gridEffectsHolder.AddChild(gfElement.transform);
        return gfElement;
    }

    /// <summary>
    /// 添加itween特效（路径特效）
    /// </summary>
    /// <returns>持续时间</returns>
    public float AddItweenPathEffect(string itweenPath,
        string flyPath,
        string effectPath,
        Vector3 start, Vector3 end, bool refect) {
        // Instantiates the effect prefab from its path and hands it to the GameObject overload.
        return AddItweenPathEffect(itweenPath, flyPath, 
            AssetUtility.InstantiatePrefab(effectPath), start, end, refect);
    }

    /// <summary>
    /// Same hierarchy as the callback variant, but the only scheduled action is destroying the
    /// offset object after the path time.
    /// </summary>
    public float AddItweenPathEffect(string itweenPath, 
        string flyPath, 
        GameObject effectObj, 
        Vector3 start, Vector3 end, 
        bool refect, bool isWorldPos = false) {
        var effectMove = AssetUtility.InstantiatePrefab(itweenPath);
        GameObject effect = effectObj;

        var effectOffset = new GameObject();
        gridEffectsHolder.AddChild(effectOffset.transform);
        effectOffset.transform.localPosition = start;
        // Start is first applied as a local position; when isWorldPos is true it is overwritten as
        // a world position, so the object keeps the holder as parent but sits at world start.
        if (isWorldPos) {
            effectOffset.transform.position = start;
        }

        effectOffset.transform.AddChild(effectMove.transform);
        effectMove.transform.localPosition = Vector3.zero;

        effectMove.transform.AddChild(effect.transform);
        effect.transform.localPosition = Vector3.zero;

        iTweenEvent ite = effectMove.GetComponent<iTweenEvent>();
        float duration = 0;
        if (ite != null) {
            ite.Values["path"] = flyPath;
            ite.SetTargetPos(end, refect);
            duration = (float)ite.Values["time"];
            ite.Play();
        }

        effectOffset.RunActions(new MTDelayTime(duration), new MTDestroy());
        return duration;
    }
    /// <summary>
    /// Converts the grid start cell to a vector with col as x and row as y, then uses the Vector3
    /// overload.
    /// </summary>
    public float PlayTriggerFlyAnim(GridPosition startPos, GridPosition endPos, ElementModel element, Vector3 offset = new Vector3()) {
        return PlayTriggerFlyAnim(new Vector3(startPos.col, startPos.row, 0), endPos, element, offset);
    }

    /// <summary>
    /// Picks a flying prefab by element type and a path name by horizontal distance. Types without
    /// a case leave effect null, so nothing flies and 0 is returned.
    /// </summary>
    public float PlayTriggerFlyAnim(Vector3 startPos, GridPosition endPos, ElementModel element, Vector3 offset = new Vector3()) {
        UnityEngine.GameObject effect = null;
        Vector3 startWithOffset = startPos + offset;
        // Horizontal distance is measured from the offset start, e.g. start col 3 with end col 4
        // gives 1, under 2, so flying_path2 is chosen.
        Vector3 curentOffsetVec = new Vector3(endPos.col - startWithOffset.x, endPos.row - startWithOffset.y, 0);
        string curentPath = "flying_path1";
        switch (element.type) {
            case ElementType.JamJar:
                if (Mathf.Abs(curentOffsetVec.x) < 2f) {
                    curentPath = "flying_path2";
                }
                effect = AssetUtility.InstantiatePrefab("Effects/Particle/jam/jam_flying");
                break;
            case ElementType.PopcornBucket:
                if (Mathf.Abs(curentOffsetVec.x) < 2f) {
                    curentPath = "flying_path2";
                }
                effect = AssetUtility.InstantiatePrefab("Effects/Particle/popcorn_flying/popcorn_flying");
                break;
            case ElementType.Candy:
                if (Mathf.Abs(curentOffsetVec.x) < 2f) {
                    curentPath = "flying_path2";
                }
                // The candy prefab name ends in the color's integer enum value.
                effect = AssetUtility.InstantiatePrefab("Effects/Particle/candy_flying/candy_flying_" + (int)element.color);
                break;
            default:
                break;
        }
        // The original startPos is passed on; the offset is added again in the GameObject
        // overload.
        return PlayTriggerFlyAnim(startPos, endPos, effect, curentPath, offset);
    }
    /// <summary>
    /// Moves an existing object along the named path and returns the path time, or 0 when element
    /// is null.
    /// </summary>
    public float PlayTriggerFlyAnim(Vector3 startPos, GridPosition endPos, GameObject element, 
        string path = "flying_path1", Vector3 offset = new Vector3(), bool isWorldPos = false,
        string itweenPath = "Effects/Path/flying_GameObject_1") {
        float duration = 0;
        if (element != null) {
            Vector3 startWithOffset = startPos + offset;
            // The end vector is the displacement from the offset start to the target cell, not an
            // absolute position. A negative x (target to the left) sets the flag passed as refect.
            Vector3 curentOffsetVec = new Vector3(endPos.col - startWithOffset.x, endPos.row - startWithOffset.y, 0);
            duration = AddItweenPathEffect(itweenPath, path, element, startWithOffset, curentOffsetVec, curentOffsetVec.x < 0,
                isWorldPos);
        }

        return duration;
    }

    //消除障碍
    public void PlayBreakObstacleEffect(Obstacle view) {
        ObstacleModel obModel = view.obstacle;
        string fileName = null;
        string otherParam = null;

        switch (obModel.type) {
            case ObstacleType.Pretzel:
                SoundManager.Instance.BreakPretzel();
                fileName = "Effects/Particle/cookie_block/cookie_block_break";
                break;
            case ObstacleType.Bubble:
                SoundManager.Instance.CollectBubble();
                fileName = "Effects/Particle/bubble/bubble_break";
                break;
            case ObstacleType.Cream:
                SoundManager.Instance.BreakCream();
                fileName = "Effects/Particle/cream/cream";
                // The cream animation name is built from hp + 1, with an extra _1 when hp reaches
                // 0, e.g. hp 1 gives naiyou2_2 and hp 0 gives naiyou1_2_1.
                otherParam = "naiyou" + (obModel.hp + 1) + "_2";
                if (obModel.hp == 0) {
                    otherParam += "_1";
                }
                break;
            default:
                break;
        }
        if (fileName != null) {
            // The view's local position is reused as the effect's local position under
            // gridEffectsHolder.
            ShowEffectAndDestroy(fileName, view.transform.localPosition, animName: otherParam);
        }
    }

    /// <summary>
    /// Chooses sound, prefab, duration and Spine animation from the element type and its hp or
    /// subType, then centres the effect on the element's span. isForce matters only for
    /// RewardObstacle.
    /// </summary>
    public void PlayElimElementEffect(Element view, bool isForce = false) {
        ElementModel eleModel = view.element;
        string fileName = null;

        // Stays -1 unless a type sets its own length, and then falls back to the 1 s default.
        float durationTime = -1;
        // power starts as hp; the WeeksCollection case may lower it to 0 before it is used in a
        // prefab name.
        int power = eleModel.hp;
        //蛋糕的有多个动画,苹果气球有两个动画
        string otherParam = null;

        switch (eleModel.type) {
            case ElementType.Jelly:
                fileName = "Effects/Particle/brick_eliminate/brick"
                    + (int)eleModel.color + "_eliminate";
                break;
            case ElementType.CupCake:
                SoundManager.Instance.ElimCupCake();
                fileName = "Effects/Particle/cake/cake_break";
                durationTime = 1.4f;
                break;
            case ElementType.Waffle:
                SoundManager.Instance.ElimWaffle();
                // For subType 0, hp 3 or more selects waffle{hp+1}_break, e.g. hp 3 gives
                // waffle4_break; any lower hp uses waffle1_3_break. Other subTypes besides 0 and 1
                // play the sound with no effect.
                if (eleModel.subType == 0) {//华夫饼
                    fileName = "Effects/Particle/waffle/waffle" + (eleModel.hp >= 3 ? (eleModel.hp + 1).ToString() : "1_3") + "_break";
                } else if (eleModel.subType == 1) {
                    // For subType 1, power 1 uses the leaf effect; any other power selects
                    // lemon_break_{power}.
                    if (power == 1) {     //柠檬片
                        fileName = "Effects/Particle/ice_lemon/lemon_leef";
                    } else {      //碎冰块
                        fileName = "Effects/Particle/ice_lemon/lemon_break_" + power;
                    }
                }
                break;
            case ElementType.FireWork:
                // Only hp 2 produces the strike effect and its sound; any other hp shows nothing.
                if (eleModel.hp == 2) {
                    fileName = "Effects/Particle/angry_birds/angry_birds_strike";
                    durationTime = 1.5f;
                    SoundManager.Instance.AngryBirdShowSelf();
                }
                break;
            case ElementType.HoneyJar:
                SoundManager.Instance.BreakHoneyJar();
                fileName = "Effects/Particle/honeyJar/honey_jar_break";
                break;
            case ElementType.JamJar:
                SoundManager.Instance.JamJarGrowUp();
                fileName = "Effects/Particle/jam/jam_jar_strike";
                break;
            case ElementType.PopcornBucket:
                SoundManager.Instance.PopcornBucketGrowUp();
                fileName = "Effects/Particle/popcorn_bucket_strike/popcorn_bucket_strike";
                break;
            case ElementType.BubbleNozzle:
                SoundManager.Instance.BubbleNozzleGrowUp();
                fileName = "Effects/Particle/bubble_nozzle/bubble_nozzle_strike";
                break;
            case ElementType.FlyMob:
                // At hp 0 the element view itself is moved under gridEffectsHolder, so it counts
                // toward isRunning while it remains there.
                if (eleModel.hp == 0) {
                    gridEffectsHolder.AddChild(view.transform);
                     fileName = "Effects/Particle/fly_mob/eliminate_effect_" + (int)eleModel.color;
                }
                break;
            case ElementType.Rabbit:
                break;
            case ElementType.CottonCandy:
                SoundManager.Instance.ElimCotton();
                fileName = "Effects/Particle/cotton_candy_break/cotton_candyNO_0_break";
                break;
            case ElementType.Candy:
                fileName = "Effects/Particle/gift/gift_eliminate_" + (int)eleModel.color;
                break;
            case ElementType.WeeksCollection:
                // Powers below 2 all map to lemon_break_0, e.g. hp 1 gives lemon_break_0 and hp 3
                // gives lemon_break_3.
                if (power < 2) {
                    power = 0;
                }
                fileName = "Effects/Particle/ice_lemon/lemon_break_" + power;
                break;
            case ElementType.AddStep:
                fileName = "Effects/Particle/addStep_cakeCandle/addStep_cakeCandle";
                otherParam = "dangaolazhu2_" + eleModel.subType;
                break;
            case ElementType.RewardObstacle:
                // Without isForce, this needs lastHp above half of maxHp in integer division
                // together with isHalfHp, e.g. maxHp 5 halves to 2, so lastHp 3 qualifies.
                if (isForce ||(eleModel.lastHp > eleModel.maxHp / 2 && eleModel.isHalfHp)) {
                    fileName = "Effects/Particle/ice_lemon/lemon_break_0";
                }
                break;
            case ElementType.Maize:
                fileName = "Effects/Particle/maize/maize";
                otherParam = "yumitang" + (eleModel.hp + 1);
                break;
            default:
                break;
        }
        if (fileName != null) {
            Vector3 curPos = view.transform.localPosition;
            // Shifts to the centre of a multi-cell element by half the extra span, e.g. colSpan 2
            // adds 0.5 and colSpan 1 adds 0.
            curPos.x += eleModel.colSpan / 2f - 0.5f;
            curPos.y += eleModel.rowSpan / 2f - 0.5f;
            // Both calls use no delay and scale 1; only the duration differs.
            if (durationTime >= 0) {
                ShowEffectAndDestroy(fileName, curPos, 0, durationTime, 1, animName: otherParam);
            } else {
                ShowEffectAndDestroy(fileName, curPos, 0, 1, 1, animName: otherParam);
            }
        }
    }

    /// <summary>
    /// Only IceLayer and Honey additions have a sound and effect; other types do nothing.
    /// </summary>
    public void PlayCrushAdditionEffect(Addition view) {
        AdditionModel addiModel = view.addition;
        string fileName = null;
        switch (addiModel.type) {
            case AdditionType.IceLayer:
                SoundManager.Instance.CrushIceLayer();
                fileName = "Effects/Particle/ice_layer/ice_layer_break";
                break;
            case AdditionType.Honey:
                SoundManager.Instance.CrushHoney();
                fileName = "Effects/Particle/honey/honey_break";
                break;
            default:
                break;
        }
        if (fileName != null) {
            ShowEffectAndDestroy(fileName, view.transform.localPosition);
        }
    }

    /// <summary>
    /// Honey spread is delayed 0.2 s, so it goes through the coroutine path and nothing is
    /// returned.
    /// </summary>
    public void PlayAddAdditionEffect(Addition view) {
        float delay = 0;
        AdditionModel addiModel = view.addition;
        string fileName = null;

        switch (addiModel.type) {
            case AdditionType.Honey:
                fileName = "Effects/Particle/honey/honey_spread";
                delay = 0.2f;
                break;
            default:
                break;
        }
        if (fileName != null) {
            ShowEffectAndDestroy(fileName, view.transform.localPosition, delay);
        }
    }

    #endregion 特效动画

    #region 特效动画 - 集中管理项目自身的特效动画

    /// <summary>
    /// Plays the creation sound for bomb subtypes and for Fish, and the bomb effect only for Bomb.
    /// ShowBombAnim is called on the view in every case.
    /// </summary>
    public void PlayComplexBornEffect(Element view) {
        ElementModel eleModel = view.element;
        string fileName = null;
        switch (eleModel.type) {
            case ElementType.Bomb:
                fileName = "Effects/Particle/bomb/bomb";
                // subType is read as a BombType; subtypes without a case here play no sound.
                switch ((BombType)eleModel.subType) {
                    case BombType.Horizontal:
                    case BombType.Vertical:
                        SoundManager.Instance.CreateStripedBomb();
                        break;
                    case BombType.Square:
                        SoundManager.Instance.CreateSquareBomb();
                        break;
                    case BombType.Color:
                        SoundManager.Instance.CreateColorBomb();
                        break;
                }
                break;
            case ElementType.Fish:
                SoundManager.Instance.CreateQuadBomb();
                break;
        }
        if (fileName != null) {
            // Parented to the element view at z -0.001, just in front of it. The effect therefore
            // follows the view and is not counted by isRunning.
            Vector3 curPos = new Vector3(0, 0, -0.001f);
            ShowEffectAndDestroy(fileName, curPos, 0, 1, 1f, view.transform);
        }
        view.ShowBombAnim();
    }

    public void ShowBombFormEffect(int row, int col, Transform parent = null) {
        string fileName = "Effects/Particle/bomb/bomb";
        ShowEffectAndDestroy(fileName, row, col, parent : parent);
    }

    public void ShowJamSpreadEffect(int row, int col) {
        string resPath = "Effects/Particle/jam/jam_spread";
        // The spread effect lasts 5 s; its sound plays even when particles are disabled.
        ShowEffectAndDestroy(resPath, row, col, duration: 5);
        SoundManager.Instance.SprawJam();
    }

    /// <summary>
    /// The prefab name uses the color's integer enum value.
    /// </summary>
    public void ShowJellyElimEffect(ElementColor color, int row, int col) {
        string resPath = "Effects/Particle/brick_eliminate/brick" + (int)color + "_eliminate";
        ShowEffectAndDestroy(resPath, row, col);
    }

    public void ShowGiftElimEffect(ElementColor color, int row, int col) {
        string resPath = "Effects/Particle/gift/gift_eliminate_" + (int)color;
        ShowEffectAndDestroy(resPath, row, col);
    }

    // 特效偏移, 放到方法外
    public void ShowHBombEffect(ElementColor color, Vector3 curPos, float scale = 1f) {
        // Striped-bomb effects last 2 s, and a scale other than 1 also scales particle sizes.
        string resPath = "Effects/Particle/explode_striped/brick" + (int)color + "_horizontal";
        ShowEffectAndDestroy(resPath, curPos, duration: 2, scale: scale);
    }

    public void ShowVBombEffect(ElementColor color, Vector3 curPos, float scale = 1f) {
        string resPath = "Effects/Particle/explode_striped/brick" + (int)color + "_vertical";
        ShowEffectAndDestroy(resPath, curPos, duration: 2, scale: scale);
    }

    public void ShowHBombEffect(ElementColor color, int row, int col, float scale = 1f) {
        string resPath = "Effects/Particle/explode_striped/brick" + (int)color + "_horizontal";
        ShowEffectAndDestroy(resPath, row, col, duration: 2, scale: scale);
    }

    public void ShowVBombEffect(ElementColor color, int row, int col, float scale = 1f) {
        string resPath = "Effects/Particle/explode_striped/brick" + (int)color + "_vertical";
        ShowEffectAndDestroy(resPath, row, col, duration: 2, scale: scale);
    }

    public void ShowSBombEffect(ElementColor color, int row, int col) {
        string resPath = "Effects/Particle/explode_square/brick" + (int)color + "_square";
        ShowEffectAndDestroy(resPath, row, col, duration: 2);
    }

    /// <summary>
    /// 展示彩色糖+彩色糖的组合形态消除
    /// </summary>
    /// <param name="curPos"></param>
    public void ShowColorWithColorCombination(Vector3 curPos) {
        string resPath = "Effects/Particle/move_combination/move_combination_2";
        // The 0.2 s delay routes through the coroutine, so the effect cannot be reached after the
        // call.
        ShowEffectAndDestroy(resPath, curPos, delay: 0.2f, duration: 3);
    }

    /// <summary>
    /// 展示飞镖的特效
    /// </summary>
    /// <param name="curPos"></param>
    public void ShowCommonCombination(Vector3 curPos) {
        string resPath = "Effects/Particle/move_combination/move_combination_1";
        ShowEffectAndDestroy(resPath, curPos, duration: 3);
    }

    /// <summary>
    /// 两个彩糖合成的爆炸效果
    /// </summary>
    /// <param name="curPos"></param>
    public void ShowColorWithColorExplosion(Vector3 curPos) {
        string resPath = "Effects/Particle/color_color/color_color";
        // Waits 0.8 s before the explosion; the MagicMirror variant below plays the same prefab
        // with no delay.
        ShowEffectAndDestroy(resPath, curPos, delay: 0.8f, duration: 2);
    }

    /// <summary>
    /// 两个彩糖合成的爆炸效果
    /// </summary>
    /// <param name="curPos"></param>
    public void ShowColorWithColorExplosionMagicMirror(Vector3 curPos) {
        string resPath = "Effects/Particle/color_color/color_color";
        ShowEffectAndDestroy(resPath, curPos, duration: 2);
    }
    /// <summary>
    /// state picks the prefab suffix (3 by default). The result is null when delayed or when
    /// particles are disabled.
    /// </summary>
    public GameObject ShowCBombEffect(int row, int col, int state = 3, float delay = 0, float duration = 1, Transform parent = null) {
        string resPath = "Effects/Particle/explode_color/explode_color_" + state;
        return ShowEffectAndDestroy(resPath, row, col, delay, duration, parent : parent);
    }

    public GameObject ShowCBombEffect(Vector3 pos, int state = 3, float delay = 0, float duration = 1, Transform parent = null) {
        string resPath = "Effects/Particle/explode_color/explode_color_" + state;
        return ShowEffectAndDestroy(resPath, pos, delay, duration, parent : parent);
    }

    public void ShowSquareWithSquare(Vector3 curPos, ElementColor color) {
        string resPath = "Effects/Particle/explode_square/brick" + (int)color + "_square";
        // Scale 1.67 enlarges both the transform and the particle start sizes; both are undone
        // before destruction.
        ShowEffectAndDestroy(resPath, curPos, duration: 1, scale: 1.67f);
    }

    public void ShowSquareWithSquare(int row1, int col1, int row2, int col2, ElementColor color) {
        string resPath = "Effects/Particle/explode_square/brick" + (int)color + "_square";
        // Centres on the midpoint of the two cells, e.g. (2,3) and (2,4) give (3.5, 2, 0).
        Vector3 pos = new Vector3((col1 + col2) / 2f, (row1 + row2) / 2f, 0);
        ShowEffectAndDestroy(resPath, pos, duration: 1, scale: 1.67f);
    }

    public void ShowSplashHoneyEffect(int row, int col, int angle) {
        // Spawns two 1.08 s copies at scale 0.61 on the same cell and rotates both by angle
        // degrees around z.
        GameObject honeyEffect1 = ShowEffectAndDestroy("Level/Effect/HoneyExplode", row, col, 0, 1.08f, 0.61f);
        if (honeyEffect1 != null) {
            honeyEffect1.ShowSpineAnim("honey_jar_horizontal", false);
            Vector3 scale = honeyEffect1.transform.localScale;
            // Negating x mirrors the first copy so the two play mirror images of the same
            // animation. The restore step in DoShowEffectAndDestroy resets localScale, which also
            // removes this flip before destruction.
            scale.x = -scale.x;
            honeyEffect1.transform.localScale = scale;
            honeyEffect1.transform.localRotation = Quaternion.Euler(0, 0, angle);
        }

        GameObject honeyEffect2 = ShowEffectAndDestroy("Level/Effect/HoneyExplode", row, col, 0, 1.08f, 0.61f);
        if (honeyEffect2 != null) {
            honeyEffect2.ShowSpineAnim("honey_jar_horizontal", false);
            honeyEffect2.transform.localRotation = Quaternion.Euler(0, 0, angle);
        }
    }

    /// <summary>
    /// 炸弹洗牌
    /// </summary>
    /// <param name="pos"></param>
    public void ShowShuffleElim(Vector3 pos) {
        string resPath = "Level/Grid/shuffle_top";

        // Lasts 2.5 s at scale 0.6, with its Spine renderer on the AboveGrid sorting layer.
        var effect = ShowEffectAndDestroy(resPath, pos, 0, 2.5f, 0.6f, sortingLayer : "AboveGrid");
        if (effect != null) {
            var anim = effect.GetComponentInChildren<SkeletonAnimation>();
            if (anim != null) {
                // Re-initializes the SkeletonAnimation found under the spawned effect, with true
                // as the overwrite argument.
                anim.Initialize(true);
            }
        }
    }

    /// <summary>
    /// 炸弹洗牌时，最远处的洞开启
    /// </summary>
    /// <param name="pos"></param>
    public void ShowShuffleHoleElim(Vector3 pos) {
        string resPath = "Effects/Particle/shuffle_bottom/shuffle_bottom";
        ShowEffectAndDestroy(resPath, pos, duration: 4, scale: 0.6f, sortingLayer: "AboveGrid");
    }

    /// <summary>
    /// 飞向目标点，目标点是闯关的某个目标点，
    /// 但是飞行曲线是默认的
    /// </summary>
    /// <param name="item"></param>
    /// <param name="targetIndex"></param>
    public void ItemFlyToTarget(GameObject item, int targetIndex, Transform parent, float scaleRate = 1) {
        // targetIndex must be a valid index into the level's targets; the destination is that
        // target's position in the top bar.
        var targetInfo = LevelController.Current.level.targets[targetIndex];
        Vector3 targetPos = LevelTopBar.Current.GetRequireTargetPos(targetIndex);
        float time = 0.8f;
        // Builds a 0.8 s Bezier from the item's current world position to the target, parented to
        // the given transform.
        MTBezierTo bezier = EffectUtil.CreateBesizeAction(parent, item.transform.position, targetPos, time,
            bazierControl1: new BesizeControlConfig(30, 50, -0.3f, -0.2f),
            bazierControl2: new BesizeControlConfig(30, 40, 0.4f, 0.5f));

        // Moves the Spine renderer to EffectAboveUI so the item is drawn over interface elements
        // while flying.
        var renderer = item.GetComponentInChildren<SkeletonRenderer>();
        if (renderer != null) {
            var meshRenderer = renderer.gameObject.GetComponentInChildren<Renderer>();
            if (meshRenderer != null) {
                meshRenderer.sortingLayerName = "EffectAboveUI";
            }
        }

        // Reparenting keeps the world position, and z is flattened to 0 before the flight.
        item.transform.SetParent(parent, true);
        item.transform.SetPositionZ(0);
        // The Bezier and a two-step scale (up to 1.4 then down to 1.1 of scaleRate, 0.4 s each)
        // are combined in an MTSpawn. The object is destroyed afterwards.
        item.RunActions(new MTSpawn(bezier,
            new MTSequence(
                new MTScaleTo(time * 0.5f, 1.4f * scaleRate),
                new MTScaleTo(time * 0.5f, 1.1f * scaleRate))),
            new MTDestroy()
            );

        // Hands ModelBinder the target change along with the same 0.8 s flight time.
        ModelBinder.OnPropChanged(ModelPropKey.LevelTargets.ToString(), 
            new TargetModelChangeInfo(targetInfo, -1, true, false), time);
    }

    /// <summary>
    /// 集合物品飞向目标点
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="targetIndex"></param>
    public void CollectionFlyToTargetByAnimCurve(GameObject obj, int targetIndex, bool onPropChanged = true) {
        // Flies a collected object from its current position to a level target with
        // AnimCurveManager and pools it on arrival. It can also skip the ModelBinder notification.
        var targetInfo = LevelController.Current.level.targets[targetIndex];
        Vector2 targetPos = LevelTopBar.Current.GetRequireTargetPos(targetIndex);

        var renderer = obj.GetComponentInChildren<SkeletonRenderer>();
        if (renderer != null) {
            var meshRenderer = renderer.gameObject.GetComponentInChildren<Renderer>();
            if (meshRenderer != null) {
                meshRenderer.sortingLayerName = "EffectAboveUI";
            }
        }

        obj.transform.SetParent(uiEffectsHolder, true);
        obj.transform.SetPositionZ(0);
        // Displacement is measured in world x and y after reparenting to uiEffectsHolder.
        Vector2 disVec = targetPos - new Vector2(obj.transform.position.x, obj.transform.position.y);
        float interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
        // Squared distance 25 (length 5) or less gives 0.7 s and 250 or more gives 1.2 s. For
        // example, length 10 gives a squared distance of 100, interpolation 75/225 ≈ 0.33, and
        // about 0.87 s.
        float flyTime = Mathf.Lerp(0.7f, 1.2f, interpolateValue);

        // The scale arguments are the current scale minus 0.3, with startScale set to 0.3.
        Vector2 targetScale = new Vector2(0.3f, 0.3f);
        float sizeX = obj.transform.localScale.x - targetScale.x;
        float sizeY = obj.transform.localScale.y - targetScale.y;
        AnimCurveInfo info = new AnimCurveInfo(obj, disVec.x, disVec.y, sizeX, sizeY, flyTime, false);
        info.startScale = targetScale;
        info.endCallBack = delegate () {
            ObjectPool.PoolDestroy(obj, 0, string.Empty);
        };
        string curveName = "CollectionFlyCurve";
        // For element targets of subType 113, the flight ends 2 units left of and 1 unit above
        // customer prop 0, and uses the RabbitFlyToHat curve.
        if (targetInfo.type == ItemType.Element && targetInfo.subType == 113) {
            var hatTransform = LevelController.Current.GetCustomerProp(0);
            float x = hatTransform.position.x - 2f - obj.transform.position.x;
            float y = hatTransform.position.y + 1f - obj.transform.position.y;
            info.distanceX = x;
            info.distanceY = y;
            curveName = "RabbitFlyToHat";
            // info was already built with the earlier time, so this longer time only affects the
            // ModelBinder delay below.
            flyTime = Mathf.Lerp(0.8f, 1.4f, interpolateValue);
        }        
        AnimCurveManager.Current.CurveFlyTo(info, curveName);
        if (onPropChanged) {
            ModelBinder.OnPropChanged(ModelPropKey.LevelTargets.ToString(),
                new TargetModelChangeInfo(targetInfo, -1, true, false), flyTime);
        }
    }

    /// <summary>
    /// Runs a shake on the collected object, then hands it to CollectionFlyToTargetByAnimCurve
    /// through Current. Element targets of subType 113 first get the tuzi animation.
    /// </summary>
    private void PlayCollectionAnim(GameObject collectionView, int curIndex) {
        var anim = collectionView.GetComponent<SkeletonAnimation>();
        if (anim) {
            var targetInfo = LevelController.Current.level.targets[curIndex];
            if (targetInfo.type == ItemType.Element && targetInfo.subType == 113) {
                anim.AnimationState.SetAnimation(0, "tuzi", false);
                anim.Update(0);
            }
        }

        // Total shake length is 0.1 s delay + 0.4 s + five steps of 0.2 s = 1.5 s.
        float delayTime = 0.1f;
        float state1Time = 0.4f;
        float state2Time = 0.2f;

        float originScaleX = collectionView.transform.localScale.x;
        int backAngle = -90;
        // With the -90 base, the absolute z angles swing 10, -15, 5, -10, 0 and -5 degrees. Scale
        // goes 1.8, 1.0, 1.5, 1.15, 1.4 and 1.2 times the original x scale, a swing that narrows
        // with each pair of steps.
        MTSpawn anticlockwise1 = CreateCollectionShake(100 + backAngle, state1Time, 1.8f * originScaleX);
        MTSpawn clockwise1 = CreateCollectionShake(75 + backAngle, state2Time, 1.0f * originScaleX);
        MTSpawn anticlockwise2 = CreateCollectionShake(95 + backAngle, state2Time, 1.5f * originScaleX);
        MTSpawn clockwise2 = CreateCollectionShake(80 + backAngle, state2Time, 1.15f * originScaleX);
        MTSpawn anticlockwise3 = CreateCollectionShake(90 + backAngle, state2Time, 1.4f * originScaleX);
        MTSpawn clockwise3 = CreateCollectionShake(85 + backAngle, state2Time, 1.2f * originScaleX);

        // The delay comes first, and each rotate-and-scale step starts after the previous one.
        MTSequence actionsCollectionShake = new MTSequence(new MTDelayTime(delayTime),
                                                    anticlockwise1, clockwise1,
                                                    anticlockwise2, clockwise2,
                                                    anticlockwise3, clockwise3);

        // The fly-away call runs only after the whole shake sequence.
        collectionView.RunActions(actionsCollectionShake,
                                new MTCallFunc(delegate () {
                                    Debug.Log("[CollectionFlyToTargetByAnimCurve] curIndex : " + curIndex);
                                    Current.CollectionFlyToTargetByAnimCurve(collectionView.gameObject, curIndex);
                                }));
    }

    /// <summary>
    /// Pairs an absolute z rotation with a uniform scale over the same duration.
    /// </summary>
    private MTSpawn CreateCollectionShake(int angle, float duration, float scale) {
        MTRotateTo rotate = new MTRotateTo(duration, Vector3.forward * angle);
        MTScaleTo scaleTo = new MTScaleTo(duration, scale);
        MTSpawn spawn = new MTSpawn(rotate, scaleTo);
        return spawn;
    }

    /// <summary>
    /// 物品飞向目标点
    /// </summary>
    /// <param name="item"></param>
    /// <param name="targetIndex"></param>
    public void ItemFlyToTargetByAnimCurve(GameObject item, int targetIndex, bool randomPos = false, bool isWeekProp = false) {
        // Moves the Spine renderer to EffectAboveUI before any flight starts.
        var renderer = item.GetComponentInChildren<SkeletonRenderer>();
        if (renderer != null) {
            var meshRenderer = renderer.gameObject.GetComponentInChildren<Renderer>();
            if (meshRenderer != null) {
                meshRenderer.sortingLayerName = "EffectAboveUI";
            }
        }

        var targetInfo = LevelController.Current.level.targets[targetIndex];
        // Element targets of subType 113 take the shake-then-fly route instead, and nothing below
        // runs.
        if (targetInfo.type == ItemType.Element && targetInfo.subType == 113) {
            PlayCollectionAnim(item, targetIndex);
            return;
        }
        Vector2 targetPos = (Vector2)item.transform.position;
        // With randomPos the first hop goes to a random point near the item, up to 1.5 units left
        // or right and 0 to 1.5 units up. The real target is reached in a second flight from the
        // end callback.
        if (randomPos) {
            targetPos.x += UnityEngine.Random.Range(-1.5f, 1.5f);
            targetPos.y += UnityEngine.Random.Range(0f, 1.5f);
        }
        else {
            // Without randomPos the target is either the weekly prop's world position or the level
            // target in the top bar.
            targetPos = (Vector2)(isWeekProp ? LevelWeeksProp.Current.transform.position :
                 LevelTopBar.Current.GetRequireTargetPos(targetIndex));
        }
        item.transform.SetParent(uiEffectsHolder, true);
        item.transform.SetPositionZ(0);
        Vector2 disVec = targetPos - new Vector2(item.transform.position.x, item.transform.position.y);
        float interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
        // Maps squared distance 25..250 onto 1..1.5 s.
        float flyTime = Mathf.Lerp(1, 1.5f, interpolateValue);

        AnimCurveInfo info = new AnimCurveInfo(item, disVec.x, disVec.y, 
            item.transform.localScale.x, item.transform.localScale.y, flyTime, false);
        // The callback changes the captured flyTime, targetPos, disVec and info. With randomPos it
        // starts the second flight, otherwise it reports and pools immediately.
        info.endCallBack = delegate () {
           // Reset to 0 so that, without randomPos, the item is pooled and the target reported the
           // moment the first flight ends.
           flyTime = 0; 
           if (randomPos)
            {
                targetPos = Vector2.zero;
                if (isWeekProp) {
                    targetPos = (Vector2)LevelWeeksProp.Current.transform.position;
                }
                else {
                    targetPos = (Vector2)LevelTopBar.Current.GetRequireTargetPos(targetIndex);
                }


                // This interpolation uses the first hop's disVec, because it runs before disVec is
                // reassigned to the real target.
                interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
                disVec = targetPos - new Vector2(item.transform.position.x, item.transform.position.y);
                flyTime = Mathf.Lerp(1, 1.5f, interpolateValue);
                // The new info has no end callback; the item's removal is instead scheduled below
                // with the second flight's time.
                info = new AnimCurveInfo(item, disVec.x, disVec.y,
                    item.transform.localScale.x, item.transform.localScale.y, flyTime, false);
                string curveName = "ItemFlyCurve3";
                AnimCurveManager.Current.CurveFlyTo(info, curveName);
            }


                // Reports the target change with the second flight's time, or 0 when there was no
                // second flight.
                ModelBinder.OnPropChanged(ModelPropKey.LevelTargets.ToString(), 
                    new TargetModelChangeInfo(targetInfo, -1, true, isWeekProp), flyTime);
                ObjectPool.PoolDestroy(item, flyTime);
        };
        // Later checks override earlier ones: near-vertical flights with |dx| below 1 use
        // ItemFlyCurve2, weekly props use ItemFlyCurve3, and target subType 16 uses BatFly.
        string curveName1 = "ItemFlyCurve1";
        if (Mathf.Abs(disVec.x) < 1) {
            curveName1 = "ItemFlyCurve2";
        }
        if (isWeekProp) {
            curveName1 = "ItemFlyCurve3";
        }
        if (targetInfo.subType == 16) {
            curveName1 = "BatFly";
        }
        AnimCurveManager.Current.CurveFlyTo(info, curveName1);
        // The instant variant is reported at launch with delay 0, separately from the LevelTargets
        // report made when the flight ends.
        ModelBinder.OnPropChanged(ModelPropKey.LevelTargetsInstantly.ToString(),
                   new TargetModelChangeInfo(targetInfo, -1, true, isWeekProp), 0);
    }

    /// <summary>
    /// Flies an item to the moves label and adds element.subType to the level's moves on arrival.
    /// It returns the flight time so the caller can wait for it.
    /// </summary>
    public float ItemFlyToStepByAnimCurve(GameObject item, ElementModel element) {
        int step = element.subType;
        // The destination is the world position of the top bar's remaining-moves label.
        Vector2 targetPos = (Vector2)LevelTopBar.Current.stepLeftLabel.transform.position;

        var anim = item.GetComponent<SkeletonAnimation>();
        if (anim) {
            // Loops the animation whose name ends in the step count.
            anim.AnimationState.SetAnimation(0, "dangaolazhu3_" + step, true);
            anim.Update();
        }

        var renderer = item.GetComponentInChildren<SkeletonRenderer>();
        if (renderer != null) {
            var meshRenderer = renderer.gameObject.GetComponentInChildren<Renderer>();
            if (meshRenderer != null) {
                meshRenderer.sortingLayerName = "EffectAboveUI";
            }
        }

        item.transform.SetParent(uiEffectsHolder, true);
        item.transform.SetPositionZ(0);
        Vector2 disVec = targetPos - new Vector2(item.transform.position.x, item.transform.position.y);
        float interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
        // Maps squared distance 25..250 onto 1.2..2 s.
        float flyTime = Mathf.Lerp(1.2f, 2f, interpolateValue);

        AnimCurveInfo info = new AnimCurveInfo(item, disVec.x, disVec.y, item.transform.localScale.x, item.transform.localScale.y, flyTime, false);
        // Moves are added only when the flight ends, and the item is pooled at the same moment.
        info.endCallBack = delegate () {
            LevelController.Current.level.moves += step;
            ObjectPool.PoolDestroy(item, 0, string.Empty);
        };
        string curveName = "ItemFlyCurve1";
        if (Mathf.Abs(disVec.x) < 1) {
            curveName = "ItemFlyCurve2";
        }
        AnimCurveManager.Current.CurveFlyTo(info, curveName);
        return flyTime;
    }

    public void LevelFreeGiftBoxFlyByAnimCurve(GameObject freeGiftBox) {
        // Flies a gift box to the level's free-gift position and leaves it there; nothing here
        // destroys it.
        Vector2 targetPos = (Vector2)LevelController.Current.freeGiftPos.position;

        var renderer = freeGiftBox.GetComponentInChildren<SkeletonRenderer>();
        if (renderer != null) {
            var meshRenderer = renderer.gameObject.GetComponentInChildren<Renderer>();
            if (meshRenderer != null) {
                meshRenderer.sortingLayerName = "AboveGrid";
            }
        }
        
        freeGiftBox.transform.SetParent(uiEffectsHolder, true);
        freeGiftBox.transform.SetPositionZ(0);
        Vector2 disVec = targetPos - new Vector2(freeGiftBox.transform.position.x, freeGiftBox.transform.position.y);
        float interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
        float flyTime = Mathf.Lerp(0.7f, 1.2f, interpolateValue);
        // Scale arguments are 0 with startScale set to the box's current scale.
        AnimCurveInfo info = new AnimCurveInfo(freeGiftBox, disVec.x, disVec.y, 0, 0, flyTime, false);
        info.startScale = freeGiftBox.transform.localScale;
        // On arrival the box snaps exactly to the target, loops liwuhe_huxi, and the top bar shows
        // its click area at that position.
        info.endCallBack = delegate () {
            freeGiftBox.transform.position = targetPos;
            var anim = freeGiftBox.GetComponent<SkeletonAnimation>();
            anim.state.SetAnimation(0, "liwuhe_huxi", true);
            LevelController.Current.topBar.ShowGiftBoxClickArea(targetPos);
        };
        string curveName = "ItemFlyCurve1";
        if (Mathf.Abs(disVec.x) < 1) {
            curveName = "ItemFlyCurve2";
        }

        // The flight starts after a 1 s wait run as an action on the box itself.
        float preMoveRealtimeSinceStartup = 1f;
        freeGiftBox.RunActions(
                new MTDelayTime(preMoveRealtimeSinceStartup),
                new MTCallFunc(delegate () {
                    AnimCurveManager.Current.CurveFlyTo(info, curveName);
                })
            );
    }

    /// <summary>
    /// Spawns a gold object, flies it to a point offset from the pig, then plays the pig's happy
    /// animation and fires OnCircusGoldCollect.
    /// </summary>
    public void GoldFlyToPigByAnimCurve(Vector3 start) {
        GameObject goldObj = AssetUtility.InstantiatePrefab("Level/Bg/Gold");
        goldObj.transform.position = start;
        goldObj.transform.SetParent(uiEffectsHolder, true);
        goldObj.transform.SetPositionZ(0);
        var anim = goldObj.GetComponent<SkeletonAnimation>();
        anim.AnimationState.SetAnimation(0, "flying", false);
        anim.Update();

        // The pig is looked up once under bgHolder by the name pig and cached, so bgHolder must
        // contain it on the first call.
        if (pigAnim == null) {
            GameObject pig = LevelController.Current.bgHolder.Find("pig").gameObject;
            pigAnim = pig.GetComponent<SkeletonAnimation>();
        }
        // Aims 4 units right of and 1 unit above the pig's world position.
        Vector3 pigEndPos = pigAnim.transform.position + new Vector3(4,1);
        Vector3 disVec = pigEndPos - new Vector3(goldObj.transform.position.x, goldObj.transform.position.y);
        float interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
        // Maps squared distance 25..250 onto 1.2..1.5 s.
        float flyTime = Mathf.Lerp(1.2f, 1.5f, interpolateValue);

        AnimCurveInfo info = new AnimCurveInfo(goldObj, disVec.x, disVec.y, 1, 1, flyTime, false);
        info.startScale = goldObj.transform.localScale;
        // Gold is pooled before the pig reacts, and the event fires last.
        info.endCallBack = delegate () {
            ObjectPool.PoolDestroy(goldObj, 0, string.Empty);
            pigAnim.AnimationState.SetAnimation(0, pigHappy, false);
            pigAnim.Update();
            EventManager.ExecuteEvent(TTEvent.OnCircusGoldCollect.ToString());
        };
        string curveName = "Gold";
        AnimCurveManager.Current.CurveFlyTo(info, curveName);
    }

    /// <summary>
    /// 用动画曲线飞行道具
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="startPos"></param>
    /// <param name="targetPos"></param>
    /// <param name="callback"></param>
    /// <param name="isWorldPos"></param>
    /// <param name="delayDestroy"></param>
    public float StartFlyToTarget(GameObject obj, Vector3 startPos, Vector3 targetPos,
        List<string> curves, List<float> flyTimes, Action callback = null,
        bool isWorldPos = true,float delayDestroy = 0, bool isAnimation = true) {
        // Resets the object's scale to one and places it at startPos in world space under
        // gridEffectsHolder.
        gridEffectsHolder.AddChild(obj.transform);
        obj.transform.position = startPos;
        obj.transform.localScale = Vector3.one;
        Vector3 disVec = targetPos - startPos;
        string curveName = curves[0];
        float flyTime = flyTimes[0];
        float interpolateValue = Mathf.InverseLerp(25, 250, disVec.sqrMagnitude);
        SkeletonAnimation anim = obj.GetComponent<SkeletonAnimation>();

        // Selects a curve by distance band. With two curves the second is used when interpolation
        // exceeds 0.5; with three, the bands are split at one third and two thirds. For example, a
        // squared distance of 200 gives 175/225 ≈ 0.78, so the third curve is used. Any other
        // count uses the first curve. flyTimes must have at least as many entries as curves.
        int index = 1;
        if (curves.Count == 2) {
            if (interpolateValue > 0.5f) {
                index = 2;
            }
        } else if (curves.Count == 3) {
            if (interpolateValue > 1.0f / 3.0f * 2) {
                index = 3;
            } else if (interpolateValue > 1.0f / 3.0f) {
                index = 2;
            }
        }
        curveName = curves[index - 1];
        flyTime = flyTimes[index - 1];
        DebugEx.Log("StartFlyToTarget", string.Format("interpolateValue=={0}  index=={1}  curveName=={2}  flyTime=={3}  ",
            interpolateValue,index, curveName, flyTime));
        // The band also picks the Spine clip, e.g. index 3 plays color_fly3 once.
        if (isAnimation && anim != null) {
            anim.AnimationState.SetAnimation(0, "color_fly" + index, false);
        }
        // isWorldPos is passed through to the curve flight.
        AnimCurveInfo info = new AnimCurveInfo(obj, disVec.x, disVec.y, 1, 1, flyTime, isWorldPos);
        info.endCallBack = delegate (){
            if (callback != null) {
                callback();
            }
            // The caller's callback runs before the object is pooled, and pooling waits
            // delayDestroy seconds.
            ObjectPool.PoolDestroy(obj, delayDestroy, string.Empty); 
        };

        AnimCurveManager.Current.CurveFlyTo(info, curveName);
        return flyTime;
    }

    public void RequireFlyDisposeElim(Vector3 targetPos, float scaleTo = 1) {
        // Converts a world point into gridEffectsHolder's local space and flattens z to 0. The 5 s
        // cloud effect is then spawned there at the given scale.
        targetPos = gridEffectsHolder.InverseTransformPoint(targetPos);
        targetPos.z = 0;
        string fileName = "Effects/Particle/cloud/cloud";
        ShowEffectAndDestroy(fileName, targetPos, duration : 5, scale : scaleTo);
    }

    /// <summary>
    /// Spawns a view prefab and a particle prefab under a new parent object inside
    /// gridEffectsHolder and plays a sound. The two share x and y but sit at different z values (-1
    /// and -5 by default). The whole group is destroyed after destroyDelay.
    /// </summary>
    public void PlayEffectAnim(string viewPath, string parPath, string soundPath,
        Action<GameObject, GameObject> action = null,
        Vector3 position = new Vector3(), float scaleRatio = 0.6f, float destroyDelay = 5f,
        float viewZ = -1, float parZ = -5) {

        // 设置资源
        var view = AssetUtility.InstantiatePrefab(viewPath);
        var par = AssetUtility.InstantiatePrefab(parPath);
        // The extra parent lets one MTDestroy remove both the view and the particle object
        // together.
        var parent = new GameObject("parent");

        // 播放声音 
        SoundManager.Instance.PlaySound(soundPath, 0);

        // 设置层级
        view.transform.SetParent(parent.transform);
        // gridEffectsHolder here is read from Current, not from this instance's own field.
        par.transform.SetParent(parent.transform);
        var gridEffectsHolder = EffectController.Current.gridEffectsHolder;
        gridEffectsHolder.AddChild(parent.transform);

        // 设置位置, 展示特效
        var viewTrans = view.transform;
        viewTrans.localScale = Vector3.one * scaleRatio;
        // position is a value-type copy, so changing its z leaves the caller's vector unchanged.
        position.z = viewZ;
        viewTrans.position = position;

        var parTrans = par.transform;
        parTrans.localScale = Vector3.one * scaleRatio;
        position.z = parZ;
        parTrans.position = position;

        // The optional action receives both objects after they have been positioned, for per-call
        // adjustments.
        if (action != null) {
            action(view, par);
        }

        // 隐藏自动销毁.
        parent.RunActions(new MTDelayTime(destroyDelay), new MTDestroy());
    }

    /// <summary>
    /// Places an effect at a world position without parenting it and pools it after destroyTime. It
    /// is not counted by isRunning and ignores the particle setting.
    /// </summary>
    public void PlayEffect(string path, Vector3 pos, float destroyTime = 2f) {
        var effect = AssetUtility.InstantiatePrefab(path);
        effect.transform.position = pos;
        ObjectPool.PoolDestroy(effect, destroyTime, string.Empty);
    }

    /// <summary>
    /// Static helper that needs no instance. It plays animName on track 0, applies it at once, and
    /// pools the object after duration.
    /// </summary>
    public static GameObject PlaySpineAnim(string path, Vector3 pos, string animName, float duration, bool isLoop = false) {
        var effect = AssetUtility.InstantiatePrefab(path);
        effect.transform.position = pos;
        var anim = effect.GetComponent<SkeletonAnimation>();
        anim.AnimationState.SetAnimation(0, animName, isLoop);
        anim.Update();
        ObjectPool.PoolDestroy(effect, duration, string.Empty);
        return effect;
    }

    /// <summary>
    /// Two-phase flight: a 0.7 s curve hop to a random point near pos, then a DOTween move to
    /// targetPos with InCubic easing after delay, while the scale shrinks to 0.6.
    /// </summary>
    public static GameObject DiamondFlyToMoney(string path, Vector3 pos, Vector3 targetPos, string animName, float duration, bool isLoop, float delay, float randomRange, out float flyTimes) {
        float flyTimeA = 0.7f;
        // Second-phase time is a tenth of the distance, clamped to 0.5..2 s. For example, a
        // distance of 12 gives 1.2 s, 3 gives 0.5 s and 30 gives 2 s.
        float flyTimeB = Mathf.Clamp((pos - targetPos).magnitude * 0.1f, 0.5f, 2);
        // Pooling is scheduled for delay + 0.7 + flyTimeB + 0.1 s, e.g. delay + 2.0 s for a
        // distance of 12.
        GameObject obj = PlaySpineAnim(path, pos, animName, delay + flyTimeA + flyTimeB + 0.1f, isLoop);
        pos.x += UnityEngine.Random.Range(-randomRange, randomRange);
        pos.y += UnityEngine.Random.Range(0f, randomRange);
        // The object still sits at the original pos, so disVec is just the random offset applied
        // above.
        Vector3 disVec = pos - obj.transform.position;
        AnimCurveInfo info = new AnimCurveInfo(obj, disVec.x, disVec.y, obj.transform.localScale.x, obj.transform.localScale.y, flyTimeA, true);
        info.endCallBack = delegate () {
            // The move and the scale share the same delay and length, so they finish together.
            obj.transform.DOMove(targetPos, flyTimeB).SetEase(Ease.InCubic).SetDelay(delay);
            obj.transform.DOScale(Vector3.one * 0.6f, flyTimeB).SetDelay(delay);
        };
        string curveName = "DiamondRandomPos";
        AnimCurveManager.Current.CurveFlyTo(info, curveName);

        // Reports 0.7 + flyTimeB + 0.3 s, e.g. 2.2 s for a distance of 12; the delay is not
        // included.
        flyTimes = flyTimeA + flyTimeB + 0.3f;
        return obj;
    }
    #endregion 其他杂项特效
}
