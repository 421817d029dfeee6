using System;
using QuabeRex.Actions;
using UnityEngine;

namespace QuabeRex.Utils
{
    /// <summary>Ready-made actions: bezier flights and the scale effects of UI items (relative to their scale now).</summary>
    public static class EffectUtil
    {
        /// <summary>
        /// A flight from start to end (world positions) as a bezier in parent's local space. The
        /// control points come from the configs; with one config both control points are the same.
        /// </summary>
        public static MTBezierTo CreateBesizeAction(Transform parent, Vector3 start, Vector3 end, float time,
            BesizeControlConfig bazierControl1, BesizeControlConfig bazierControl2 = null)
        {
            Vector3 from = parent != null ? parent.InverseTransformPoint(start) : start;
            Vector3 to = parent != null ? parent.InverseTransformPoint(end) : end;
            MTBezierConfig config = new MTBezierConfig();
            config.ControlPoint1 = ControlPoint(from, to, bazierControl1);
            config.ControlPoint2 = bazierControl2 != null ? ControlPoint(from, to, bazierControl2) : config.ControlPoint1;
            config.EndPosition = to;
            return new MTBezierTo(time, config);
        }

        private static Vector3 ControlPoint(Vector3 from, Vector3 to, BesizeControlConfig c)
        {
            float angle = MTRandom.GetRandomFloat(c.minAngle, c.maxAngle);
            float percent = MTRandom.GetRandomFloat(c.minPosPercent, c.maxPosPercent);
            return from + Quaternion.Euler(0f, 0f, angle) * (to - from) * percent;
        }

        /// <summary>A squash-and-stretch wobble that ends at the scale it started from.</summary>
        public static MTFiniteTimeAction CreateJellyAction(GameObject go)
        {
            Vector3 s = go.transform.localScale;
            return new MTSequence(
                Scale(0.1f, s, 1.15f, 0.85f),
                Scale(0.1f, s, 0.9f, 1.1f),
                Scale(0.08f, s, 1.05f, 0.95f),
                Scale(0.07f, s, 1f, 1f));
        }

        /// <summary>Appears after the delay: from nothing it overshoots and settles at its scale, then calls back.</summary>
        public static MTFiniteTimeAction CreateJellyPopAction(GameObject go, float delay, Action onComplete = null)
        {
            Vector3 s = go.transform.localScale;
            return new MTSequence(
                Scale(0f, s, 0.01f, 0.01f),
                new MTDelayTime(delay),
                Scale(0.15f, s, 1.15f, 1.15f),
                Scale(0.08f, s, 0.95f, 0.95f),
                Scale(0.07f, s, 1f, 1f),
                new MTCallFunc(() => { if (onComplete != null) onComplete(); }));
        }

        /// <summary>After the delay it swells a little and shrinks to nothing.</summary>
        public static MTFiniteTimeAction CreateJellyPopOutAction(GameObject go, float delay)
        {
            Vector3 s = go.transform.localScale;
            return new MTSequence(
                new MTDelayTime(delay),
                Scale(0.08f, s, 1.1f, 1.1f),
                Scale(0.12f, s, 0f, 0f));
        }

        /// <summary>Breathes for ever between min and max scale, one breath per period seconds, eased.</summary>
        public static MTFiniteTimeAction CreateBreatheEffect(GameObject go, float minScale, float maxScale, float period)
        {
            Vector3 s = go.transform.localScale;
            return new Forever(new MTSequence(
                new MTEaseInOut(Scale(period * 0.5f, s, maxScale, maxScale), 2f),
                new MTEaseInOut(Scale(period * 0.5f, s, minScale, minScale), 2f)));
        }

        /// <summary>Pulses for ever between min and max scale at an even pace, one pulse per period seconds.</summary>
        public static MTFiniteTimeAction CreateScaleEffct(GameObject go, float minScale, float maxScale, float period)
        {
            Vector3 s = go.transform.localScale;
            return new Forever(new MTSequence(
                Scale(period * 0.5f, s, maxScale, maxScale),
                Scale(period * 0.5f, s, minScale, minScale)));
        }

        /// <summary>A quick double pulse every two seconds, for ever.</summary>
        public static MTFiniteTimeAction CreateNoticeAction(GameObject go)
        {
            Vector3 s = go.transform.localScale;
            return new Forever(new MTSequence(
                Scale(0.1f, s, 1.15f, 1.15f),
                Scale(0.1f, s, 1f, 1f),
                Scale(0.1f, s, 1.15f, 1.15f),
                Scale(0.1f, s, 1f, 1f),
                new MTDelayTime(1.6f)));
        }

        /// <summary>Hops up by height (local units) and back, then waits interval seconds, for ever.</summary>
        public static MTFiniteTimeAction CreateNoticeJumpAction(GameObject go, float interval, int height)
        {
            return new Forever(new MTSequence(
                new MTMoveBy(0.15f, new Vector3(0f, height, 0f)),
                new MTMoveBy(0.15f, new Vector3(0f, -height, 0f)),
                new MTDelayTime(interval)));
        }

        private static MTScaleTo Scale(float time, Vector3 s, float x, float y)
        {
            return new MTScaleTo(time, s.x * x, s.y * y, s.z);
        }

        /// <summary>MTRepeatForever as a finite-time action (one that never ends until stopped), so it can carry a tag.</summary>
        private class Forever : MTFiniteTimeAction
        {
            private readonly MTRepeatForever _repeat;

            public Forever(MTFiniteTimeAction action) : base(float.PositiveInfinity)
            {
                _repeat = new MTRepeatForever(action);
            }

            public override void StartWithTarget(GameObject t)
            {
                base.StartWithTarget(t);
                _repeat.StartWithTarget(t);
            }

            public override float Step(float dt)
            {
                return done ? dt : _repeat.Step(dt);
            }

            public override void Stop()
            {
                base.Stop();
                _repeat.Stop();
            }
        }
    }
}
