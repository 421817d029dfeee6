/*
 * Throws a new element view from a world position onto a target cell along a curved path, then
 * puts its model into the cell. Start reserves the cell with WaitToReceive and launches the
 * animation, whose end callback calls Done. Done destroys the cell's previous element view, swaps
 * in the new model, plays a landing animation, blocks the cell from receiving and triggers side
 * shakes.
 */
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;

public class CreateHoneyJarCmd : BaseCommand {
    private ElementModel _elementModel;
    private CellModel _target;
    private Vector2 _worldStartPos;

    private Element _view;

    public CreateHoneyJarCmd(ElementModel elementModel, CellModel target, Vector2 worldStartPos) {
        _elementModel = elementModel;
        _target = target;
        _worldStartPos = worldStartPos;
    }

    public override ElementColor GetColor(int idx) { return ElementColor.None; }

    public override int GetElimCount() {
        return 0;
    }

    public override void Start() {
        base.Start();

        _target.WaitToReceive();

        _view = AssetUtility.CreateElement(_elementModel, false);
        var grid = LevelController.Current.currGridView;
        grid.AddItem(_view);
        var holder = EffectController.Current.gridEffectsHolder;
        TransformUtil.AddChild(holder, _view.transform, true);
        _view.transform.position = _worldStartPos;

        // Local z is zeroed after the world placement, so only x and y come from the start
        // position.
        _view.transform.localPosition = new Vector3(_view.transform.localPosition.x, _view.transform.localPosition.y, 0);
        // Offset from the view to the target cell in the holder's local coordinates, with cells at
        // (col, row).
        var deltaF = new Vector2(_target.col - _view.transform.localPosition.x, _target.row - _view.transform.localPosition.y);

        float sqrD = deltaF.sqrMagnitude;
        // Jump height grows with squared distance: 25 or less gives 0.7, 250 or more gives 1.2. A
        // 10-cell throw (100) gives t=75/225≈0.33 and a height of about 0.87.
        float gt = Mathf.InverseLerp(25f, 250f, sqrD);
        float jumpHeight = Mathf.Lerp(0.7f, 1.2f, gt);

        AnimCurveInfo anim = new AnimCurveInfo(_view.gameObject, deltaF.x, deltaF.y, _view.transform.localScale.x, _view.transform.localScale.y, jumpHeight, false);
        anim.endCallBack = () => {
            Done();
        };
        SoundManager.Instance.CreateHoneyJar();
        AnimCurveManager.Current.CurveFlyTo(anim, "ThrowFlyCurve");

    }

    protected override void Done() {

        var gridView = LevelController.Current.currGridView;
        Engine eg = Engine.Instance;
        eg.TryAddSideShake(_target.pos, null, 0.1f, 0.2f);
        if (gridView != null) {
            // The old element's view is removed before ReplaceElement, while _target.element still
            // refers to it.
            gridView.DestroyItem(gridView.GetElement(_target.element));
        }
        _target.ReplaceElement(_elementModel);
        _elementModel.SetPosition(_target.row, _target.col);
        if (_view != null) {
            _view.transform.localScale = Vector3.one;
            _view.ResetPosition();
            _view.isGridMasked = true;
            _view.ShowDroppedAnim(Vector2.down);
        }
       

        _target.ForbidToReceive();
        eg.StartSideShake();

        base.Done();
    }

    public override string ToString() {
        return "CreateHoneyJarCmd";
    }
}
