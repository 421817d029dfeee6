using UnityEngine;

/// <summary>
/// A customer standing for one level goal: shows its prop, gets worried when moves run low,
/// is satisfied once its goal is complete and cheers or is sad at the end.
/// </summary>
public class CartoonCustomerView : CustomerAnimator
{
    private TargetModel _target;
    private MixedCustomerType _type;
    private GameObject _prop;
    private bool _satisfied;

    public MixedCustomerType CustomerType { get { return _type; } }

    public Transform Prop { get { return _prop != null ? _prop.transform : transform; } }

    /// <summary>
    /// True once the customer has shown it is satisfied with its finished goal.
    /// </summary>
    public bool HasCompleteSatisfiedAnim { get { return _satisfied; } }

    public void Init(TargetModel target, MixedCustomerType type, GameObject prop)
    {
        _target = target;
        _type = type;
        _prop = prop;
        _satisfied = false;
    }

    public override void Refresh()
    {
        if (_target != null && _target.isComplete)
        {
            if (!_satisfied)
            {
                _satisfied = true;
                Play("satisfied");
            }
            return;
        }
        base.Refresh();
    }

    public Vector3 GetThrowStartPos()
    {
        return Prop.position;
    }

    public void PlayThrowAnim() { Play("throw"); }
    public void ShowDrinkAnim() { Play("drink"); }
    public void ShowCheersAnim(int index) { Play("cheer" + index); }
    public void OnCheatWin() { _satisfied = true; Play("cheer0"); }

    public void ShowProp()
    {
        if (_prop != null) _prop.SetActive(true);
    }
}
