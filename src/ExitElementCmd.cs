/*
 * Moves an element off the board. Start detaches its view from the grid, reparents it under the UI
 * effects holder, and slides it along its cell's direction over 0.2 s before it either fades out
 * or flies to a target. Update completes the command on its first call, so the animations carry on
 * after the command has finished.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;

public class ExitElementCmd : BaseCommand
{
    private ElementModel _element;
    private Element _view;
    private int _targetIndex;

    public ExitElementCmd(ElementModel element, int targetIndex)
    {
        _element = element;
        _view = LevelController.Current.currGridView.GetElement(_element);
        _targetIndex = targetIndex;
    }

    public override ElementColor GetColor(int idx)
    {
        return ElementColor.None;
    }

    public override int GetElimCount()
    {
        return 0;
    }

    public override void Start()
    {
        base.Start();

        _view.ShowStillAnim(false);
        LevelController.Current.currGridView.RemoveFromMap(_view);
        EffectController.Current.uiEffectsHolder.AddChild(_view.transform, true);
        _view.transform.SetPositionZ(0, true);

        CellModel cell = LevelController.Current.level.currentGrid.GetCellAt(_element.row, _element.col);
        Vector3 oldPos = _view.transform.localPosition;
        // The slide target is the view's local position offset by the cell's direction vector.
        oldPos.x += cell.direction.x;
        oldPos.y += cell.direction.y;

        float duration = 0.2f;
		MTMoveTo moveAction = new MTMoveTo(duration, oldPos, false);
        // A target index of -1 means fade out after the slide; any other index flies the view to
        // that target.
        if (_targetIndex == -1)
        {
            MTSpineFadeOut fade = new MTSpineFadeOut(0.234f);
            _view.RunActions(moveAction, fade);
        }
        else
        {
            MTCallFunc fly = new MTCallFunc(FlyToTarget);
            _view.RunActions(moveAction, fly);
        }
        SoundManager.Instance.MusicExit();
    }

    public override void Update(float deltaTime)
    {
        base.Update(deltaTime);
        Done();
    }

    protected override void Done()
    {
        base.Done();
    }

    private void FlyToTarget()
    {
        EffectController.Current.ItemFlyToTargetByAnimCurve(_view.gameObject, _targetIndex, false, false);
    }

    public override string ToString()
    {
        return "ExitElementCmd";
    }
}
