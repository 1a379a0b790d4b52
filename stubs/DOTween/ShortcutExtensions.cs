// Stand-in for DOTween (not here): the DO- shortcuts on transforms and UI, and DOVirtual.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>a to b by p; b itself at the end, so end values are reached exactly.</summary>
        static float L(float a, float b, float p) { return p == 1f ? b : a + (b - a) * p; }

        static Vector3 L(Vector3 a, Vector3 b, float p) { return new Vector3(L(a.x, b.x, p), L(a.y, b.y, p), L(a.z, b.z, p)); }

        internal static Tweener To(object target, float duration, Func<Action<float>> startup)
        {
            return TweenManager.Add(new Tweener { target = target, duration = duration, startup = startup });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => { var a = target.localScale; return p => target.localScale = L(a, endValue, p); });
        }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return To(target, duration, () =>
            {
                var a = target.position;
                return p =>
                {
                    var v = L(a, endValue, p);
                    target.position = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
                };
            });
        }

        /// <summary>
        /// DOTween's DOAnchorPos and DOAnchorPosY accept an optional snapping flag, but these two
        /// do not.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return To(target, duration, () =>
            {
                var a = target.anchoredPosition;
                return p => target.anchoredPosition = new Vector2(L(a.x, endValue.x, p), L(a.y, endValue.y, p));
            });
        }

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return To(target, duration, () =>
            {
                float a = target.anchoredPosition.y;
                return p => target.anchoredPosition = new Vector2(target.anchoredPosition.x, L(a, endValue, p));
            });
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return To(target, duration, () =>
            {
                float a = target.color.a;
                return p => { var c = target.color; c.a = L(a, endValue, p); target.color = c; };
            });
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return To(target, duration, () => { float a = target.alpha; return p => target.alpha = L(a, endValue, p); });
        }

        /// <summary>Kills the tweens whose target is this component, without their completion callbacks.</summary>
        public static int DOKill(this Component target)
        {
            // This takes no complete flag, unlike DOTween's DOKill(bool complete = false), so
            // callers cannot ask for the tweens to be finished first.
            return TweenManager.Kill(target);
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return ShortcutExtensions.To(null, duration, () => p => onVirtualUpdate(p == 1f ? to : from + (to - from) * p));
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return TweenManager.Add(new Tween { duration = delay, ignoreTimeScale = ignoreTimeScale, onComplete = callback });
        }
    }
}
