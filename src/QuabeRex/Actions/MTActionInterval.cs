/*
 * Tween actions for Unity objects: position, scale, rotation, an orbit, a cubic curve, alpha,
 * Spine skeleton alpha and RectTransform values. Each action reads the target's current value in
 * StartWithTarget, after calling the base, and then on every Update(t) writes a blend of that
 * start value and its end value. With the linear from + (to - from) * t form, t = 0 gives the
 * start and t = 1 the end. The "By" classes extend the "To" classes and rebuild the end value from
 * the captured start. Most Update methods do nothing while target is null.
 */
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace QuabeRex.Actions
{
    /// <summary>Moves the target to a position: its local position, or its world position when isWorld.</summary>
    public class MTMoveTo : MTFiniteTimeAction
    {
        /// <summary>
        /// from is filled by StartWithTarget; MTMoveBy overwrites to there as well.
        /// </summary>
        protected Vector3 to, from;
        protected readonly bool isWorld;

        public MTMoveTo(float duration, Vector3 pos, bool isWorld = false) : base(duration)
        {
            to = pos;
            this.isWorld = isWorld;
        }

        /// <summary>
        /// The start is read each time the action starts, so a reused instance moves from wherever
        /// the target is then; with a null target from keeps its earlier value.
        /// </summary>
        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            if (t != null)
            {
                // Reads the same space that Update writes, so world and local coordinates are
                // never mixed.
                from = isWorld ? t.transform.position : t.transform.localPosition;
            }
        }

        public override void Update(float t)
        {
            if (target == null)
            {
                return;
            }
            // Example: from (0,0,0), to (10,0,0), t = 0.25 gives (2.5,0,0).
            Vector3 p = from + (to - from) * t;
            if (isWorld)
            {
                target.transform.position = p;
            }
            else
            {
                target.transform.localPosition = p;
            }
        }
    }

    /// <summary>Moves the target's local position by an offset.</summary>
    public class MTMoveBy : MTMoveTo
    {
        private readonly Vector3 _delta;

        /// <summary>
        /// The zero end given to the base is replaced in StartWithTarget; isWorld stays false, so
        /// the offset is local.
        /// </summary>
        public MTMoveBy(float duration, Vector3 delta) : base(duration, Vector3.zero)
        {
            _delta = delta;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            // This must follow the base call, which sets from. Example: from (1,2,0) plus delta
            // (3,0,0) gives to (4,2,0).
            to = from + _delta;
        }
    }

    /// <summary>Scales the target's local scale to a value.</summary>
    public class MTScaleTo : MTFiniteTimeAction
    {
        protected Vector3 to, from;

        public MTScaleTo(float duration, Vector3 scale) : base(duration)
        {
            to = scale;
        }

        /// <summary>
        /// Uniform scale: the same value on all three axes.
        /// </summary>
        public MTScaleTo(float duration, float scale) : this(duration, new Vector3(scale, scale, scale))
        {
        }

        public MTScaleTo(float duration, float x, float y, float z) : this(duration, new Vector3(x, y, z))
        {
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            if (t != null)
            {
                from = t.transform.localScale;
            }
        }

        public override void Update(float t)
        {
            if (target != null)
            {
                target.transform.localScale = from + (to - from) * t;
            }
        }
    }

    /// <summary>Multiplies the target's local scale by a factor.</summary>
    public class MTScaleBy : MTScaleTo
    {
        private readonly float _factor;

        /// <summary>
        /// The base sets to to a uniform factor, but StartWithTarget replaces it with from *
        /// factor.
        /// </summary>
        public MTScaleBy(float duration, float factor) : base(duration, factor)
        {
            _factor = factor;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            // Scales each axis of the captured scale. Example: from (2,1,1) with factor 1.5 gives
            // to (3,1.5,1.5).
            to = from * _factor;
        }
    }

    /// <summary>Turns the target's local Euler angles to the given ones the short way round.</summary>
    public class MTRotateTo : MTFiniteTimeAction
    {
        private readonly Vector3 _to;
        private Vector3 _from, _delta;

        public MTRotateTo(float duration, Vector3 euler) : base(duration)
        {
            _to = euler;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            if (t != null)
            {
                _from = t.transform.localEulerAngles;
                // Each axis difference is wrapped into -180..180, so the turn takes the short way.
                // Example: from 350 to 10 gives d = -340, which Short turns into +20.
                _delta = new Vector3(Short(_to.x - _from.x), Short(_to.y - _from.y), Short(_to.z - _from.z));
            }
        }

        private static float Short(float d)
        {
            // C# % keeps the sign, so d ends up strictly between -360 and 360 before the wrap
            // below.
            d %= 360;
            return d > 180 ? d - 360 : (d < -180 ? d + 360 : d);
        }

        public override void Update(float t)
        {
            if (target != null)
            {
                // Adds the wrapped delta to the captured angles. With the example above, t = 0.5
                // gives 350 + 10 = 360.
                target.transform.localEulerAngles = _from + _delta * t;
            }
        }
    }

    /// <summary>
    /// Circles the target round a centre (local space): the angle runs from startAngle by deltaAngle
    /// degrees, the radius dips from radius to innerRadius halfway and back, and the target turns
    /// with its angle.
    /// </summary>
    public class MTRotateMoveRoundTo : MTFiniteTimeAction
    {
        private readonly float _innerRadius, _radius, _startAngle, _deltaAngle;
        private readonly Vector3 _center;
        private float _fromRotation;

        public MTRotateMoveRoundTo(float duration, float innerRadius, float radius, Vector3 center, float startAngle, float deltaAngle) : base(duration)
        {
            _innerRadius = innerRadius;
            _radius = radius;
            _center = center;
            _startAngle = startAngle;
            _deltaAngle = deltaAngle;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            if (t != null)
            {
                // Only the z angle is captured; Update writes x and y as 0.
                _fromRotation = t.transform.localEulerAngles.z;
            }
        }

        public override void Update(float t)
        {
            if (target == null)
            {
                return;
            }
            // Example: startAngle 0, deltaAngle 90, t = 0.5 gives 45 degrees.
            float a = (_startAngle + _deltaAngle * t) * Mathf.Deg2Rad;
            // Sin(t * PI) is 0 at t = 0 and t = 1 and 1 at t = 0.5. Example: radius 100,
            // innerRadius 60 gives 100 at both ends and 60 halfway.
            float r = _radius + (_innerRadius - _radius) * Mathf.Sin(t * Mathf.PI);
            Vector3 p = _center + new Vector3(Mathf.Cos(a) * r, Mathf.Sin(a) * r, 0);
            // Keeps the current z, so the orbit moves only x and y.
            p.z = target.transform.localPosition.z;
            target.transform.localPosition = p;
            // The spin follows the orbit: the z angle grows by the same deltaAngle from the
            // captured start.
            target.transform.localEulerAngles = new Vector3(0, 0, _fromRotation + _deltaAngle * t);
        }
    }

    /// <summary>Moves the target's local position along a cubic curve from where it starts.</summary>
    public class MTBezierTo : MTFiniteTimeAction
    {
        /// <summary>
        /// Public and read on every Update, so changing it during the action bends the rest of the
        /// path.
        /// </summary>
        public MTBezierConfig BezierConfig;
        private Vector3 _from;

        public MTBezierTo(float duration, MTBezierConfig config) : base(duration)
        {
            BezierConfig = config;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            if (t != null)
            {
                // The curve starts where the target is when the action starts, not at a point in
                // the config.
                _from = t.transform.localPosition;
            }
        }

        public override void Update(float t)
        {
            if (target == null)
            {
                return;
            }
            float u = 1 - t;
            // The four Bernstein weights add up to 1. t = 0 gives _from and t = 1 gives
            // EndPosition; the control points only pull the path. Example: t = 0.5 weights the
            // points 0.125, 0.375, 0.375 and 0.125.
            target.transform.localPosition = _from * (u * u * u) + BezierConfig.ControlPoint1 * (3 * u * u * t)
                + BezierConfig.ControlPoint2 * (3 * u * t * t) + BezierConfig.EndPosition * (t * t * t);
        }
    }

    /// <summary>Fades the target's sprites, UI graphics and text meshes to an alpha (0..1).</summary>
    public class MTFadeTo : MTFiniteTimeAction
    {
        private readonly float _to;
        private float _from;

        public MTFadeTo(float duration, float alpha) : base(duration)
        {
            _to = alpha;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            // The fade starts from the alpha the target has now, so a half-faded object continues
            // smoothly.
            _from = MTActionExtension.GetAlpha(t, false);
        }

        public override void Update(float t)
        {
            MTActionExtension.ApplyAlpha(target, _from + (_to - _from) * t);
        }
    }

    /// <summary>
    /// Fades to alpha 1 from whatever alpha the target has at start.
    /// </summary>
    public class MTFadeIn : MTFadeTo
    {
        public MTFadeIn(float duration) : base(duration, 1)
        {
        }
    }

    /// <summary>
    /// Fades to alpha 0 from whatever alpha the target has at start.
    /// </summary>
    public class MTFadeOut : MTFadeTo
    {
        public MTFadeOut(float duration) : base(duration, 0)
        {
        }
    }

    /// <summary>Fades the target's texts (UI Text and TextMesh) to an alpha.</summary>
    public class MTFontFadeTo : MTFiniteTimeAction
    {
        private readonly float _to;
        private float _from;

        public MTFontFadeTo(float duration, float alpha) : base(duration)
        {
            _to = alpha;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            _from = MTActionExtension.GetAlpha(t, true);
        }

        public override void Update(float t)
        {
            if (target == null)
            {
                return;
            }
            float a = _from + (_to - _from) * t;
            // Looks up the components again on each Update, so texts on the target and its active
            // children found then are faded too.
            foreach (var text in target.GetComponentsInChildren<Text>())
            {
                text.color = MTActionExtension.WithAlpha(text.color, a);
            }
            foreach (var mesh in target.GetComponentsInChildren<TextMesh>())
            {
                mesh.color = MTActionExtension.WithAlpha(mesh.color, a);
            }
        }
    }

    /// <summary>Fades the target's Spine skeletons to an alpha.</summary>
    public class MTSpineFadeTo : MTFiniteTimeAction
    {
        private readonly float _to;
        /// <summary>
        /// Stays 1 when the target is null or has no skeleton component.
        /// </summary>
        private float _from = 1;

        public MTSpineFadeTo(float duration, float alpha) : base(duration)
        {
            _to = alpha;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            if (t == null)
            {
                return;
            }
            var anim = t.GetComponentInChildren<SkeletonAnimation>();
            var graphic = t.GetComponentInChildren<SkeletonGraphic>();
            // A SkeletonAnimation with a skeleton takes precedence over a SkeletonGraphic. That
            // one component sets the start alpha, which Update then applies to every skeleton
            // found.
            if (anim != null && anim.skeleton != null)
            {
                _from = anim.skeleton.A;
            }
            else if (graphic != null)
            {
                _from = graphic.color.a;
            }
        }

        public override void Update(float t)
        {
            if (target == null)
            {
                return;
            }
            float a = _from + (_to - _from) * t;
            foreach (var anim in target.GetComponentsInChildren<SkeletonAnimation>())
            {
                if (anim.skeleton != null)
                {
                    anim.skeleton.A = a;
                }
            }
            foreach (var graphic in target.GetComponentsInChildren<SkeletonGraphic>())
            {
                graphic.color = MTActionExtension.WithAlpha(graphic.color, a);
            }
        }
    }

    public class MTSpineFadeIn : MTSpineFadeTo
    {
        public MTSpineFadeIn(float duration) : base(duration, 1)
        {
        }
    }

    public class MTSpineFadeOut : MTSpineFadeTo
    {
        public MTSpineFadeOut(float duration) : base(duration, 0)
        {
        }
    }

    /// <summary>Moves the target RectTransform's anchored position to a value.</summary>
    public class MTUIAnchorPositionChangeTo : MTFiniteTimeAction
    {
        private readonly Vector2 _to;
        private Vector2 _from;

        public MTUIAnchorPositionChangeTo(float duration, Vector2 pos) : base(duration)
        {
            _to = pos;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            var rt = t != null ? t.GetComponent<RectTransform>() : null;
            if (rt != null)
            {
                _from = rt.anchoredPosition;
            }
        }

        public override void Update(float t)
        {
            // The RectTransform is looked up on every call. A target without one is left
            // unchanged, and _from then keeps its default of zero.
            var rt = target != null ? target.GetComponent<RectTransform>() : null;
            if (rt != null)
            {
                rt.anchoredPosition = _from + (_to - _from) * t;
            }
        }
    }

    /// <summary>Changes the target RectTransform's size to a value.</summary>
    public class MTUISizeChangeTo : MTFiniteTimeAction
    {
        private readonly Vector2 _to;
        private Vector2 _from;

        public MTUISizeChangeTo(float duration, Vector2 size) : base(duration)
        {
            _to = size;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            var rt = t != null ? t.GetComponent<RectTransform>() : null;
            if (rt != null)
            {
                _from = rt.sizeDelta;
            }
        }

        public override void Update(float t)
        {
            var rt = target != null ? target.GetComponent<RectTransform>() : null;
            if (rt != null)
            {
                // sizeDelta equals the rectangle's size only when its anchors coincide; with
                // stretched anchors it is the amount added to the anchored area.
                rt.sizeDelta = _from + (_to - _from) * t;
            }
        }
    }
}
