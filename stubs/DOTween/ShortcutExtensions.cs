// Stand-in for DOTween's shortcut extension methods (DG.Tweening.ShortcutExtensions): DO* tweens on
// transforms, and DOKill.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        internal static float Lerp(float a, float b, float k) => a + (b - a) * k;
        static Vector3 Lerp(Vector3 a, Vector3 b, float k) => new Vector3(Lerp(a.x, b.x, k), Lerp(a.y, b.y, k), Lerp(a.z, b.z, k));

        internal static Tweener Make(object target, float duration, Func<Action<float>> startup) => DOTween.Add(new Tweener(target, duration, startup));

        static Tweener V3(object target, float duration, Func<Vector3> get, Action<Vector3> set, Vector3 end)
            => Make(target, duration, () => { var from = get(); return k => set(Lerp(from, end, k)); });

        internal static Tweener F(object target, float duration, Func<float> get, Action<float> set, float end)
            => Make(target, duration, () => { float from = get(); return k => set(Lerp(from, end, k)); });

        /// <summary>
        /// Unlike DOTween, there is no snapping argument, so positions are never rounded to whole
        /// values. The same holds for the other move tweens here.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
            => V3(target, duration, () => target.position, v => target.position = v, endValue);

        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
            => F(target, duration, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
            => F(target, duration, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration)
            => V3(target, duration, () => target.localPosition, v => target.localPosition = v, endValue);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => F(target, duration, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration)
            => F(target, duration, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => V3(target, duration, () => target.localScale, v => target.localScale = v, endValue);

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => F(target, duration, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => F(target, duration, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue);

        /// <summary>Shakes the scale around its start: vibrato half-swings up and down dying out by the end;
        /// the swings below the start are scaled by elasticity (0..1).</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
            => Make(target, duration, () =>
            {
                var from = target.localScale;
                elasticity = Math.Max(0f, Math.Min(1f, elasticity));
                return k =>
                {
                    float wave = (float)Math.Sin(Math.PI * k * (2 * Math.Max(vibrato, 1) - 1)) * (1f - k);
                    if (wave < 0f) wave *= elasticity;
                    target.localScale = new Vector3(from.x + punch.x * wave, from.y + punch.y * wave, from.z + punch.z * wave);
                };
            });

        /// <summary>Fast turns each axis the short way (at most 180 degrees); FastBeyond360 goes from the
        /// current angles straight to the given ones, whole turns included.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Make(target, duration, () =>
            {
                var from = target.localEulerAngles;
                var to = endValue;
                if (mode == RotateMode.Fast)
                    to = new Vector3(from.x + ShortDelta(from.x, to.x), from.y + ShortDelta(from.y, to.y), from.z + ShortDelta(from.z, to.z));
                return k => target.localEulerAngles = Lerp(from, to, k);
            });

        static float ShortDelta(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        /// <summary>Kills the tweens of this target (completing them first if asked); answers how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);
    }
}
