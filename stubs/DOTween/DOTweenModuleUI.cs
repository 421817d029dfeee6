// Stand-in for DOTween's UI module (DG.Tweening.DOTweenModuleUI): fades and colour tweens on UI
// graphics and canvas groups.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        static float L(float a, float b, float k) => ShortcutExtensions.Lerp(a, b, k);

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => ShortcutExtensions.F(target, duration, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => ShortcutExtensions.F(target, duration, () => target.alpha, a => target.alpha = a, endValue);

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
            => ShortcutExtensions.Make(target, duration, () =>
            {
                var from = target.color;
                return k => target.color = new Color(L(from.r, endValue.r, k), L(from.g, endValue.g, k), L(from.b, endValue.b, k), L(from.a, endValue.a, k));
            });
    }
}
