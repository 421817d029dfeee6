/*
 * Plays a pop on a level target view: it scales the view to 1.7 times its base scale in 0.15 s and
 * back in 0.35 s, at most once per 0.06 s. The tag marks the running action so ResetView can stop
 * it and restore the base scale captured in SetView.
 */
using UnityEngine;
using QuabeRex.Actions;

public class TargetCollectEffect
{
    //关卡目标收集特效
    private float _lastAnimTime = 0;
    private Vector3 _scale;
    private GameObject _view;

    public int tag = 100001;

    public void SetView(GameObject value)
    {
        if (_view != value)
        {
            ResetView();

            _view = value;
            _lastAnimTime = 0;
            _scale = _view.transform.localScale;
        }
    }
    public void ShowAnimCollected()
    {
        if (_view != null)
        {
            float currTime = Time.time;
            if (currTime - _lastAnimTime >= 0.06f)
            {
                _lastAnimTime = currTime;

                // Resetting first restarts the pop from the base scale, so rapid collects do not
                // compound the 1.7 factor.
                ResetView();
                var action = new MTSequence(
                        new MTScaleTo(0.15f, _scale * 1.7f),
                        new MTScaleTo(0.35f, _scale));
                action.Tag = tag;
                _view.RunAction(action);
            }
        }
    }
    private void ResetView()
    {
        if (_view != null)
        {
            var actionState = _view.GetActionState(tag);
            if (actionState != null)
            {
                MTActionManager.StopAction(actionState);
                _view.transform.localScale = _scale;
            }
        }
    }
}
