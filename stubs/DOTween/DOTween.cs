// Stand-in for the DOTween tweening library (DG.Tweening). A tween starts on the first frame after
// it is made (after its delay), moves its value over its duration on the engine's scaled clock with
// its ease (OutQuad unless set; an AnimationCurve with no keys, i.e. placeholder data, eases
// linearly), then calls OnComplete and is gone. A hidden runner object (made on first use, kept
// across scenes) steps the tweens each frame; a tween whose target object was destroyed is dropped,
// and an exception thrown by a tween's setter or callback is logged and ends that tween.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, InCubic, OutQuad, OutBack }

    public enum RotateMode { Fast, FastBeyond360 }

    public sealed class Tweener
    {
        internal readonly object target;
        internal float duration, delay, delayElapsed, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal AnimationCurve curve;
        internal TweenCallback onComplete;
        internal bool killed;
        readonly Func<Action<float>> startup;
        Action<float> apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            this.startup = startup;
        }

        internal void Step(float dt)
        {
            if (target is UnityEngine.Object o && o == null) { killed = true; return; }
            if (delayElapsed < delay)
            {
                delayElapsed += dt;
                if (delayElapsed < delay) return;
                dt = delayElapsed - delay;
                delayElapsed = delay;
            }
            if (apply == null) apply = startup();
            elapsed += dt;
            float t = duration <= 0f ? 1f : Math.Min(elapsed / duration, 1f);
            apply(Eased(t));
            if (t >= 1f) Finish();
        }

        internal void Finish()
        {
            killed = true;
            onComplete?.Invoke();
        }

        internal void Complete()
        {
            if (apply == null) apply = startup();
            apply(Eased(1f));
            Finish();
        }

        float Eased(float t)
        {
            if (curve != null) return curve.length > 0 ? curve.Evaluate(t) : t;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutBack: { const float s = 1.70158f; float u = t - 1f; return u * u * ((s + 1f) * u + s) + 1f; }
                default: return -t * (t - 2f);
            }
        }
    }

    public static class DOTween
    {
        static readonly List<Tweener> active = new List<Tweener>();
        static DOTweenRunner runner;

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
            => Add(new Tweener(null, duration, () => { int from = getter(); return k => setter((int)Math.Round(from + (endValue - from) * (double)k)); }));

        internal static Tweener Add(Tweener tween)
        {
            if (runner == null)
            {
                active.Clear(); // tweens left from an engine run that was reset
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            active.Add(tween);
            return tween;
        }

        /// <summary>Steps every tween made before this frame; tweens made meanwhile start next frame.</summary>
        internal static void Step(float dt)
        {
            int n = active.Count;
            for (int i = 0; i < n; i++)
            {
                var tween = active[i];
                if (tween.killed) continue;
                try { tween.Step(dt); }
                catch (Exception e) { tween.killed = true; Debug.LogWarning("DOTween: a tween's setter or callback threw, the tween is killed: " + e); }
            }
            active.RemoveAll(t => t.killed);
        }

        internal static int Kill(object target, bool complete)
        {
            int count = 0;
            foreach (var tween in active.ToArray())
            {
                if (tween.killed || !ReferenceEquals(tween.target, target)) continue;
                count++;
                if (complete) tween.Complete(); else tween.killed = true;
            }
            return count;
        }
    }

    internal sealed class DOTweenRunner : MonoBehaviour
    {
        void Update() => DOTween.Step(Time.deltaTime);
    }

    public static class TweenSettingsExtensions
    {
        public static Tweener OnComplete(this Tweener t, TweenCallback action) { t.onComplete = action; return t; }
        public static Tweener SetDelay(this Tweener t, float delay) { t.delay = delay; return t; }
        public static Tweener SetEase(this Tweener t, Ease ease) { t.ease = ease; t.curve = null; return t; }
        public static Tweener SetEase(this Tweener t, AnimationCurve animCurve) { t.curve = animCurve; return t; }
    }
}
