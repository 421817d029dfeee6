/*
 * Ease wrappers run an inner action on a reshaped clock. Each wrapper takes the inner action's
 * Duration and does the timekeeping itself through MTFiniteTimeAction.Step. It then hands
 * Ease(progress) to the inner Update. Each subclass supplies one curve, and for positive rates
 * each curve starts at 0. Elastic out swings past 1 in between.
 */
using UnityEngine;

namespace QuabeRex.Actions
{
    /// <summary>Runs an action on a reshaped clock: Ease maps the progress 0..1.</summary>
    public abstract class MTActionEase : MTFiniteTimeAction
    {
        protected readonly MTFiniteTimeAction inner;

        protected MTActionEase(MTFiniteTimeAction action) : base(action.Duration)
        {
            inner = action;
        }

        public override void StartWithTarget(GameObject t)
        {
            base.StartWithTarget(t);
            // The inner action is started so its target and state are set, but it is never
            // stepped; only its Update is called.
            inner.StartWithTarget(t);
        }

        public override void Update(float t)
        {
            // The end is forced to exactly 1 because some curves fall short: exponential out gives
            // 1 - 2^-10, about 0.999, at t = 1.
            inner.Update(t >= 1 ? 1 : Ease(t));
        }

        public override void Stop()
        {
            base.Stop();
            inner.Stop();
        }

        protected abstract float Ease(float t);
    }

    public class MTEaseIn : MTActionEase
    {
        private readonly float _rate;

        public MTEaseIn(MTFiniteTimeAction action, float rate) : base(action)
        {
            _rate = rate;
        }

        protected override float Ease(float t)
        {
            return Mathf.Pow(t, _rate);
        }
    }

    public class MTEaseOut : MTActionEase
    {
        private readonly float _rate;

        public MTEaseOut(MTFiniteTimeAction action, float rate) : base(action)
        {
            _rate = rate;
        }

        protected override float Ease(float t)
        {
            // Example with rate 2: t = 0.25 gives sqrt(0.25) = 0.5, so the motion starts fast and
            // slows down.
            return Mathf.Pow(t, 1 / _rate);
        }
    }

    public class MTEaseInOut : MTActionEase
    {
        private readonly float _rate;

        public MTEaseInOut(MTFiniteTimeAction action, float rate = 2) : base(action)
        {
            _rate = rate;
        }

        protected override float Ease(float t)
        {
            // Example with rate 2: t = 0.25 becomes 0.5 and gives 0.5*0.25 = 0.125; t = 0.75
            // becomes 1.5 and gives 1 - 0.5*0.25 = 0.875.
            t *= 2;
            return t < 1 ? 0.5f * Mathf.Pow(t, _rate) : 1 - 0.5f * Mathf.Pow(2 - t, _rate);
        }
    }

    public class MTEaseSineIn : MTActionEase
    {
        public MTEaseSineIn(MTFiniteTimeAction action) : base(action)
        {
        }

        protected override float Ease(float t)
        {
            return 1 - Mathf.Cos(t * Mathf.PI / 2);
        }
    }

    public class MTEaseSineOut : MTActionEase
    {
        public MTEaseSineOut(MTFiniteTimeAction action) : base(action)
        {
        }

        protected override float Ease(float t)
        {
            return Mathf.Sin(t * Mathf.PI / 2);
        }
    }

    public class MTEaseExponentialOut : MTActionEase
    {
        public MTEaseExponentialOut(MTFiniteTimeAction action) : base(action)
        {
        }

        protected override float Ease(float t)
        {
            return 1 - Mathf.Pow(2, -10 * t);
        }
    }

    /// <summary>Overshoots and swings round the end, settling by its end.</summary>
    public class MTEaseElasticOut : MTActionEase
    {
        private readonly float _period;

        public MTEaseElasticOut(MTFiniteTimeAction action, float period = 0.3f) : base(action)
        {
            _period = period;
        }

        protected override float Ease(float t)
        {
            if (t <= 0)
            {
                return 0;
            }
            // s = period/4 puts the sine at -1 when t = 0, so the formula would also give 0 there;
            // with period 0.3, s = 0.075.
            float s = _period / 4;
            return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - s) * Mathf.PI * 2 / _period) + 1;
        }
    }
}
