/*
 * Animates item icons flying from a screen point to a counter. FlyPropsManager spawns up to twenty
 * copies of a prototype under its own transform. Each FlyProp then waits a staggered delay, jumps
 * out in a random direction, pauses, flies to the target with easing and destroys itself. The
 * copies' completion callbacks share one countdown, so the model property change and the caller's
 * flyOver run once, after the last copy lands. SetProperty must be called after the copy is
 * parented, because it converts positions into the parent's local space.
 */
using System;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using UnityEngine;
using UnityEngine.UI;

public class FlyPropsManager : MonoBehaviour
{
    /// <summary>
    /// Upper bound on icons per call; larger counts are clamped to it.
    /// </summary>
    const int MAX_FLY_COUNT = 20;

    [SerializeField]
    GameObject _prototype;

    static FlyPropsManager _current;

    /// <summary>
    /// Created lazily on first access from the flyPropsHolder resource and placed in the UI Effect
    /// holder with its position and scale reset, so no scene has to contain one beforehand.
    /// </summary>
    public static FlyPropsManager current
    {
        get
        {
            if (_current == null)
            {
                _current = GameObject.Instantiate(ResourceUtils.Load<FlyPropsManager>("flyPropsHolder"));
                var rect = _current.GetComponent<RectTransform>();
                UIManager.Instance.AddToHolder(UIHolderType.Effect, rect, false);
                rect.anchoredPosition = Vector2.zero;
                rect.localScale = Vector3.one;
            }
            return _current;
        }
    }

    //scale is indicated as a param rather than being determined by type.
    public void FlyProps(SysteItemType type, int subType, Vector3 from, Vector3 to, int count, float scale = 1f, Action flyOver = null)
    {
        count = Mathf.Clamp(count, 0, MAX_FLY_COUNT);
        // Each copy starts its jump 0.3 s / count after the previous one, so the burst is spread
        // over less than 0.3 s; for count 5 the delays are 0, 0.06, 0.12, 0.18 and 0.24 s.
        var interval = 0.3f / count;
        for (var i = 0; i < count; i++)
        {
            var p = GameObject.Instantiate(_prototype);
            // Parenting must come before SetProperty, which converts from and to into this
            // parent's local space.
            p.transform.SetParent(this.transform);
            p.transform.localScale = Vector3.one * scale;
            p.GetComponent<FlyProp>().SetProperty(type, subType, interval * i, 0.5f, from, to,
                ()=>
                {
                    // All callbacks capture the same count variable, so it counts down as copies
                    // land and only the last one reaches zero and fires the notifications below.
                    count--;
                    if (count == 0)
                    {
                        if (type == SysteItemType.Diamond)
                        {
                            ModelBinder.OnPropChanged(ModelPropKey.UserCash.ToString(), GameManager.Instance.User.Cash);
                        }
                        else if (type == SysteItemType.Prop)
                        {
                            ModelBinder.OnPropChanged(ModelPropKey.UserProps.ToString(), null);
                        }
                        else if (type == SysteItemType.StartProp)
                        {
                            ModelBinder.OnPropChanged(ModelPropKey.UserStartProps.ToString(), null);
                        }
                        if (flyOver != null)
                        {
                            flyOver();
                        }
                    }
                });
        }
    }

    public RectTransform propLife;
    public RectTransform cash;
    public RectTransform props;

    /// <summary>
    /// Picks the destination from the matching counter's RectTransform: diamonds go to cash, energy
    /// to propLife and both prop kinds to props, while types not listed keep Vector3.zero as the
    /// target.
    /// </summary>
    public void FlyProps(SysteItemType type, int subType, Vector3 from, int count, float scale = 1f, Action flyOver = null)
    {
        var to = Vector3.zero;
        switch (type)
        {
            case SysteItemType.Diamond:
                to = cash.position;
                break;
            case SysteItemType.Energy:
                to = propLife.position;
                break;
            case SysteItemType.UnlimitEnergy:
                to = propLife.position;
                return;
            case SysteItemType.StartProp:
                to = props.position;
                break;
            case SysteItemType.Prop:
                to = props.position;
                break;
        }

        FlyProps(type, subType, from, to, count, scale, flyOver);
    }
}

/// <summary>
/// One flying icon driven by a state machine: Update runs down the two timed waits, while the jump
/// and flight states advance through callbacks at the end of their action sequences.
/// </summary>
class FlyProp : MonoBehaviour
{
    private Action _flyOver;
    enum State
    {
        WaitingBeforeJump,
        JumpOut,
        WaitingBeforeFly,
        FlyToTarget,
        Over
    }
    State _state;
    SysteItemType _type;
    int _subtype;
    float _waitingBeforeJumpTime;
    float _waitingBeforeFlyTime;
    Vector3 _from;
    Vector3 _to;
    int standForPropCount;

    public void SetProperty(SysteItemType type, int subType, float waitingBeforeJumpTime, float waitingBeforeFlyTime, Vector3 from, Vector3 to, Action flyOver = null)
    {
        _type = type;
        _subtype = subType;
        _waitingBeforeJumpTime = waitingBeforeJumpTime;
        _waitingBeforeFlyTime = waitingBeforeFlyTime;
        // Both points are stored in parent-local space so the move actions, which are given local
        // positions, can use them directly.
        _from = transform.parent.InverseTransformPoint(from);
        _to = transform.parent.InverseTransformPoint(to);
        _flyOver = flyOver;

        transform.localPosition = _from;
        transform.localScale = Vector3.one;
        // Starts invisible; the jump fades it in.
        gameObject.SetAlpha(0f);

        SetState(State.WaitingBeforeJump);

        switch (_type)
        {
            case SysteItemType.Diamond:
                GetComponent<Image>().sprite = AssetUtility.CreateDiamondImage(0);
                // Diamonds also get a particle trail parented to the icon, so it follows the icon
                // and is destroyed with it.
                var pars = AssetUtility.InstantiatePrefab("Effects/Particle/target/target_flying3");
                pars.transform.SetParent(this.transform);
                pars.transform.localPosition = Vector3.zero;
                break;
            case SysteItemType.Prop:
                GetComponent<Image>().sprite = AssetUtility.CreateGamePropImage((PropsType)_subtype);
                break;

            case SysteItemType.StartProp:
                GetComponent<Image>().sprite = AssetUtility.CreateStartPropImage((StartPropType)_subtype);
                break;
            case SysteItemType.Energy:
                GetComponent<Image>().sprite = AssetUtility.CreateEnergyImage();
                break;
            default:
                break;
        }
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (_state == State.Over)
        {
            return;
        }

        switch (_state)
        {
            case State.WaitingBeforeJump:
                _waitingBeforeJumpTime -= Time.deltaTime;
                if (_waitingBeforeJumpTime <= 0)
                {
                    SetState(State.JumpOut);
                }
                break;
            // JumpOut and FlyToTarget do nothing here; their action sequences call SetState when
            // they finish.
            case State.JumpOut:
                break;
            case State.WaitingBeforeFly:
                _waitingBeforeFlyTime -= Time.deltaTime;
                if (_waitingBeforeFlyTime <= 0)
                {
                    SetState(State.FlyToTarget);
                }
                break;
            case State.FlyToTarget:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Stops running actions so no pending callback advances the state of a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        this.gameObject.StopAllActions();
    }

    void SetState(State s)
    {
        _state = s;
        switch (s)
        {
            case State.WaitingBeforeJump:
                break;
            case State.JumpOut:
                // The jump covers 50 to 79 units (the integer Range excludes 80) in a random
                // direction in the XY plane and takes 0.004 s per unit, so 60 units take 0.24 s
                // while the icon fades in and scales to 2.
                var r = UnityEngine.Random.Range(50, 80) * 1.0f;
                Vector3 p = Quaternion.AngleAxis(UnityEngine.Random.Range(0, 360), Vector3.forward) * Vector3.up;
                p *= r;
                var jumpTime = r * 0.004f;
                this.RunActions(
                    new MTEaseInOut(new MTMoveTo(jumpTime, transform.localPosition + p, false), 1),
                    new MTCallFunc(() =>
                    {
                        // Unity's overloaded equality reports a destroyed component as null, so a
                        // callback that arrives after destruction stops here.
                        if (this == null)
                        {
                            return;
                        }
                        SetState(State.WaitingBeforeFly);
                    })
                    );
                this.RunAction(new MTFadeIn(jumpTime));
                this.RunAction(new MTScaleTo(jumpTime, 2f));
                break;
            case State.WaitingBeforeFly:
                break;
            case State.FlyToTarget:
                // Flight time grows with distance at 0.0006 s per unit. For 1000 units the move
                // takes 0.6 s, the fade-out starts at 0.12 s and lasts 0.48 s, and the shrink to
                // 0.3 starts at 0.42 s.
                var distance = (_from - _to).magnitude;
                var flyTime = distance * 0.0006f;
                this.RunActions(
                    new MTEaseInOut(new MTMoveTo(flyTime, _to, false), 1),
                    new MTCallFunc(()=>
                    {
                        if (this == null)
                        {
                            return;
                        }
                        SetState(State.Over);
                    })
                );
                this.RunActions(new MTDelayTime(flyTime * 0.2f), new MTFadeOut(flyTime * 0.8f));
                this.RunActions(new MTDelayTime(flyTime * 0.7f), new MTScaleTo(flyTime * 0.4f, 0.3f));
                break;
            case State.Over:
                // Runs the manager's countdown callback before the icon is destroyed.
                if (_flyOver != null)
                {
                    _flyOver();
                }
                Destroy(gameObject);
                break;
            default:
                break;
        }
    }
}
