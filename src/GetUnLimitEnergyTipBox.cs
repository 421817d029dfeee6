/*
 * Plays a one-shot animation for gaining unlimited energy. It is a lazily created singleton placed
 * in the UI effect holder. Show plays a Spine animation once, and on completion the icon shakes
 * through a rotate-and-scale sequence. The icon then flies along a named curve to the energy
 * target. When the flight ends, OnClose resets the unlimited timer, destroys the object and clears
 * both statics, so the next access builds a fresh instance.
 */
using DG.Tweening;
using QuabeRex;
using QuabeRex.Actions;
using QuabeRex.Utils;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;


public class GetUnLimitEnergyTipBox : MonoBehaviour
{

    private static GetUnLimitEnergyTipBox _current;
    [SerializeField]
    private SkeletonAnimation _unLimitEffect;

    [SerializeField]
    private Transform _energyTargetTran;

    [SerializeField]
    private GameObject _unLimitEnergyIcon;

    /// <summary>
    /// Static guard against overlapping plays, kept true from Show until OnClose.
    /// </summary>
    private static bool _isShow = false;

    public static GetUnLimitEnergyTipBox current
    {
        get
        {
            if (_current == null)
            {
                // The first access loads the prefab, parents it under the Effect holder and resets
                // its anchored position and scale.
                _current = GameObject.Instantiate(ResourceUtils.Load<GetUnLimitEnergyTipBox>("GetUnLimitEnergyTipBox"));
                _current.gameObject.SetActive(true);
                RectTransform prt = _current.GetComponent<RectTransform>();
                QuabeRex.Singleton<UIManager>.Instance.AddToHolder(UIHolderType.Effect, prt.transform, false);
                prt.anchoredPosition = Vector2.zero;
                prt.localScale = Vector3.one;
            }
            return _current;
        }
    }

    public void Show()
    {
        var friendCountAwardConfig = FriendCountAwardConfig.Current;
        var currLang = LangConfig.Current;

        if (_isShow)
        {
            return;
        }
        // Since repeat calls return early until OnClose destroys this instance, the Complete
        // handler below is added once per instance.
        _isShow = true;
        
        if(null != _unLimitEffect)
        {
            _unLimitEffect.AnimationName = "animation";
            _unLimitEffect.loop = false;
            // Reset reapplies the animation name, so the non-looping clip plays from the start.
            _unLimitEffect.Reset();
            _unLimitEffect.state.Complete += (Spine.TrackEntry obj)=>
            {
                PlayPlayAnim();
            };
        }
    }

    public void OnClose()
    {
        GameManager.Instance.User.EnergyStatus.ReSetUnLimtTime();
        // Both statics are cleared after destruction so that current creates a new box next time.
        DestroyImmediate(gameObject);
        _isShow = false;
        _current = null;
    }



    private void PlayPlayAnim()
    {
        _unLimitEffect.gameObject.SetActive(false);
        // Reparenting puts the icon in the same space as the target, so FlyToTarget can subtract
        // their local positions directly.
        _unLimitEnergyIcon.transform.parent = _energyTargetTran.parent;
        _unLimitEnergyIcon.SetActive(true);

        float delay = 0.1f;
        float scaleDuration = 0.4f;
        float rotateDuration = 0.2f;
        // Shake scales are relative to the icon's starting x scale; with 1, the steps go 1.8, 1,
        // 1.5, 1.15, 1.4 and 1.2.
        float scale = _unLimitEnergyIcon.transform.localScale.x;
        MTSpawn scaleTareAngle10 = CreateIconShake(10, scaleDuration, 1.8f * scale);
        MTSpawn scaleTareAngleN15 = CreateIconShake(-15, rotateDuration, 1f * scale);
        MTSpawn scaleTareAngle5 = CreateIconShake(-5, rotateDuration, 1.5f * scale);
        MTSpawn scaleTareAngleN10 = CreateIconShake(-10, rotateDuration, 1.15f * scale);
        MTSpawn scaleTareAngle0 = CreateIconShake(0, rotateDuration, 1.4f * scale);
        MTSpawn scaleTareAngle5N = CreateIconShake(-5, rotateDuration, 1.2f * scale);
        // The timeline is a 0.1 s delay, one 0.4 s step and five 0.2 s steps, 1.5 s in all.
        MTSequence sequence = new MTSequence(new MTDelayTime(delay), scaleTareAngle10, scaleTareAngleN15, scaleTareAngle5, scaleTareAngleN10, scaleTareAngle0, scaleTareAngle5N);

        // The fly-to-target step is passed to RunActions together with the shake sequence.
        _unLimitEnergyIcon.RunActions(sequence, new MTCallFunc(()=> {
            FlyToTarget(_unLimitEnergyIcon);
        }));
    }


    private void FlyToTarget(GameObject obj)
    {
        obj.transform.SetPositionZ(0);
        
        var fromPos = new Vector2(_unLimitEnergyIcon.transform.localPosition.x, _unLimitEnergyIcon.transform.localPosition.y);
        Vector2 targetPos = new Vector2(_energyTargetTran.localPosition.x, _energyTargetTran.localPosition.y);
        Vector2 flyOffset = targetPos - fromPos;

        // The squared local distance is mapped onto 25–250 and clamped, so the duration runs from
        // 0.7 to 1.2 s. A value of 137.5 gives 0.5 and 0.95 s, and anything at or above 250 gives
        // 1.2 s.
        float flyOffsetS = Mathf.InverseLerp(25, 250, flyOffset.sqrMagnitude);
        float duration = Mathf.Lerp(0.7f, 1.2f , flyOffsetS);
        
        Vector2 midScale = new Vector2(0.5f, 0.5f);
        // The flight starts at scale 0.5, and these offsets carry it back to the icon's current
        // scale.
        float offsetScaleX = _unLimitEnergyIcon.transform.localScale.x - midScale.x;
        float offsetScaleY = _unLimitEnergyIcon.transform.localScale.y - midScale.y;
        
        AnimCurveInfo curveInfo = new AnimCurveInfo(_unLimitEnergyIcon, flyOffset.x, flyOffset.y, offsetScaleX, offsetScaleY, duration);
        curveInfo.startScale = midScale;
        curveInfo.endCallBack = () => 
        {
            // Finishing the flight is the only path shown that calls OnClose.
            this.OnClose();
        };
        string animCurveKey = "CollectionFlyCurve";
        AnimCurveManager.Current.CurveFlyTo(curveInfo, animCurveKey);
    }

    private MTSpawn CreateIconShake(int angle, float duration, float scale)
    {
        // Pairs a z-axis rotation to the given angle with a uniform scale, both over the same
        // duration.
        MTRotateTo rotateTo = new MTRotateTo(duration, Vector3.forward * angle);
        MTScaleTo scaleTo = new MTScaleTo(duration, scale);
        MTSpawn ret = new MTSpawn(rotateTo, scaleTo);
        return ret;
    }
}
