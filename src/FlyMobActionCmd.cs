/*
 * Flies a fly-mob element onto a target cell along a prefab path animation, then settles the
 * models. Start reserves the target, wraps the mob view inside a path prefab under the effects
 * holder, and schedules Done after the path's duration; without a view, Done runs at once. Done
 * removes the target's element, moves the mob into the target cell and closes that cell to further
 * drops.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;
public class FlyMobActionCmd : BaseCommand {
    #region 实现

    private ElementModel _flyMob;

    private CellModel _form, _target;

    private Element _flyMobView;

    public FlyMobActionCmd (ElementModel flyMob, CellModel form, CellModel target) {
        _flyMob = flyMob;
        _form = form;
        _target = target;
    }

    public override ElementColor GetColor (int idx) {
        return ElementColor.None;
    }

    public override int GetElimCount () {
        return 0;
    }

    public override void Start () {
        base.Start ();
        // The target is reserved before any animation so that it waits for the mob.
        _target.WaitToReceive ();
        _flyMobView = LevelController.Current.currGridView.GetElement (_flyMob);

        if (_flyMobView != null) {
            Transform holder = EffectController.Current.gridEffectsHolder;
            holder.AddChild(_flyMobView.transform, true);
            var fromPos = _flyMobView.transform.localPosition;
            fromPos.z = 0;
            // Offset from the mob's current spot to the target cell, x as column and y as row; the
            // path prefab is placed at the start point, so the tween works in this relative frame.
            var targetPoss = new Vector3(_target.col - fromPos.x, _target.row - fromPos.y, -10f);
            // Direction in degrees folded into 0..360: atan2 gives -180..180, and adding 360 and
            // taking the remainder maps, for example, an offset of (1, -1) from -45 to 315.
            var roundAngle = ((Mathf.Atan2(targetPoss.y, targetPoss.x)) / Mathf.PI * 180 + 360) % 360;

            string pathName = "FlyMob_path_m";
            string pathAnimName = "FlyMob_GameObject_m";

            // In the upper half, within 10 degrees of straight up uses the 'u' path, up to 80
            // degrees off uses 'ru', and near-horizontal keeps 'm'; the lower half does the same
            // around 270. For (1, 1), 45 is 45 away from 90, giving 'ru'. Leftward targets reuse
            // these names, with targetPoss.x < 0 passed to SetTargetPos.
            if (roundAngle < 180) {
                roundAngle = Mathf.Abs(roundAngle - 90);
                if (roundAngle < 10) {
                    pathName = "FlyMob_path_u";
                    pathAnimName = "FlyMob_GameObject_u";
                }
                else if (roundAngle < 90 - 10) {
                    pathName = "FlyMob_path_ru";
                    pathAnimName = "FlyMob_GameObject_ru";
                }
            }
            else {
                roundAngle = Mathf.Abs(roundAngle - 270);
                if (roundAngle < 10) {
                    pathName = "FlyMob_path_d";
                    pathAnimName = "FlyMob_GameObject_d";
                }
                else if (roundAngle < 90 - 10) {
                    pathName = "FlyMob_path_rd";
                    pathAnimName = "FlyMob_GameObject_rd";
                }
            }
            var viceFlymobView = new GameObject();
            var pathAnim = AssetUtility.InstantiatePrefab("Effects/Path/" + pathAnimName);

            holder.AddChild(viceFlymobView.transform, false);
            viceFlymobView.transform.localPosition = fromPos;
            viceFlymobView.transform.AddChild (pathAnim.transform, false);
            pathAnim.transform.localPosition = Vector3.zero;
            pathAnim.transform.AddChild (_flyMobView.transform, false);
            _flyMobView.transform.localPosition = Vector3.zero;
            var animations = pathAnim.GetComponent<iTweenEvent>();
            float animTime = 0;
            if (animations != null) {
                animations.Values["path"] = pathName;
                animations.SetTargetPos(targetPoss, targetPoss.x < 0);
                animTime = (float)animations.Values["time"];
                animations.Play();
            }
            pathAnim.AddComponent<RotionController>();
            // Done is queued before MTDestroy, so it moves the mob view with UpdateItemHolder
            // before the wrapper object is destroyed; animTime stays 0 when the prefab has no
            // iTweenEvent.
            viceFlymobView.RunActions(new MTDelayTime(animTime), new MTCallFunc(Done), new MTDestroy(0));
            _flyMobView.ShowAnim("flying", true);
            SoundManager.Instance.MonsterFly();
            var flyMobParticle = _flyMobView.GetComponentInChildren<FlyMobAnimParticleController>();
            if (flyMobParticle != null) {
                flyMobParticle.OnShowFlyAnim(_flyMob.color, animTime);
            }
        }
        else {
            Done();
        }
    }

    protected override void Done () {
        var gridView = LevelController.Current.currGridView;
        Engine engine = Engine.Instance;
        if (_flyMobView != null) {
            gridView.UpdateItemHolder(_flyMobView);
            _flyMobView.ShowAnim ("landing");
        }
        SoundManager.Instance.MonsterEat();

        Engine.Instance.TryAddSideShake (_target.pos);
        // The target's current element disappears first; a mob that came from a cell then swaps
        // into the target and its old cell reopens, while a mob with no source cell is placed
        // directly.
        Engine.Instance.ElementDisappear (_target);

        if (_form != null) {
            engine.SwapCell(_form, _target);
            _form.AllowToReceive ();
        }
        else {
            _target.ReplaceElement (_flyMob);
            _flyMob.SetPosition (_target.row, _target.col);
        }
        gridView.GetElement (_target.element).ResetPosition ();
        _target.ForbidToReceive ();

        Engine.Instance.StartSideShake();

        base.Done ();
    }

    public override string ToString () {
        return "FlyMobActionCmd";
    }

    #endregion
}
