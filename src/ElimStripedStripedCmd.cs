/*
 * Combines two striped bombs into a cross-shaped sweep from the first element's cell. Start only
 * plays the combine animation, and Update waits 0.333 s before calling the inherited Start, after
 * which the inherited sweep runs. The horizontal color comes from the second element when it is
 * horizontal, otherwise from the first; the vertical color comes from the first when it is
 * vertical, otherwise from the second.
 */
using UnityEngine;
using QuabeRex.Actions;
using QuabeRex.Utils;

public class ElimStripedStripedCmd : ElimStripedCmd
{
    private ElementModel _element2;
    private Element _view2;
    private bool _isCombineDone;

    public ElimStripedStripedCmd(ElementModel element1, ElementModel element2)
        : base(element1)
    {
        _element2 = element2;
        _view2 = _gridView.GetElement(_element2);
        _bombType = BombType.Cross;
        _hColor = _element2.subType == (int)BombType.Horizontal ? _element2.color : _element.color;
        _vColor = _element.subType == (int)BombType.Vertical ? _element.color : _element2.color;
    }

    public override void Start()
    {
        _timeCount = 0;
        _isCombineDone = false;
        Combine();
    }

    public override void Update(float deltaTime)
    {
        if (!_isCombineDone)
        {
            _timeCount += deltaTime;
            if (_timeCount >= 0.333f)
            {
                _isCombineDone = true;
                _timeCount = 0;
                // The inherited Start resets the timer, sets the sweep flags and plays the cross
                // effect.
                base.Start();
            }
            return;
        }
        base.Update(deltaTime);
    }

    protected override void Done()
    {
        // Also removes the second element's view.
        _gridView.DestroyItem(_view2);
        base.Done();
    }

    private void Combine()
    {
        _view2.RunActions(
            new MTScaleTo(0.333f, 0f)
        );
        Vector3 pos = new Vector3(_element.col, _element.row, 0f);
        EffectController.Current.ShowCommonCombination(pos);
    }
}
