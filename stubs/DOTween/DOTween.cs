// Stands in for DG.Tweening.DOTween, ShortcutExtensions, TweenSettingsExtensions and the UI module's DOFade.
// Working replacement: the shortcuts start tweens run by TweenManager.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>Global tween control.</summary>
    public static class DOTween
    {
        /// <summary>Stops every tween; with complete, finite tweens first reach their end and call back. Returns how many were killed.</summary>
        public static int KillAll(bool complete = false)
        {
            return TweenManager.KillAll(complete);
        }
    }

    /// <summary>Tween shortcuts on Transform.</summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.position;
                return t =>
                {
                    Vector3 v = Vector3.LerpUnclamped(start, endValue, t);
                    target.position = snapping ? new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z)) : v;
                };
            });
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return t => target.localScale = Vector3.LerpUnclamped(start, endValue, t);
            });
        }

        public static Tweener DOScaleZ(this Transform target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.localScale.z;
                return t =>
                {
                    Vector3 s = target.localScale;
                    s.z = Mathf.LerpUnclamped(start, endValue, t);
                    target.localScale = s;
                };
            });
        }

        /// <summary>Shakes the scale by up to punch around its start value, vibrato times, ending where it began.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var tween = new Tweener(target, duration, () =>
            {
                Vector3 start = target.localScale;
                return t => target.localScale = start + punch * ((1f - t) * Mathf.Sin(t * Mathf.PI * (vibrato + 0.5f)));
            });
            tween.ease = Ease.Linear;
            return tween;
        }
    }

    /// <summary>Tween shortcuts on UI graphics (DOTween's UI module).</summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Image target, float endValue, float duration)
        {
            return new Tweener(target, duration, () =>
            {
                float start = target.color.a;
                return t =>
                {
                    Color c = target.color;
                    c.a = Mathf.LerpUnclamped(start, endValue, t);
                    target.color = c;
                };
            });
        }
    }

    /// <summary>Chained settings on a tween.</summary>
    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        /// <summary>loops: number of cycles, -1 for endless.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }
}
