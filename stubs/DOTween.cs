// Stand-in for DOTween (not served): tweens of floats and transforms that advance each frame of the engine
// loop by Time.deltaTime, with the eases the code uses, delays, start and complete callbacks, and killing
// a target's tweens.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void DOSetter<in T>(T value);

    /// <summary>
    /// This stub defines only these seven eases, while DOTween's Ease has many more, such as the
    /// Sine, Expo, Elastic and Bounce families.
    /// </summary>
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, InOutCubic, InCirc }

    public class Tween
    {
        internal float duration, delay, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool started;
        internal object target;
        internal TweenCallback onStart, onComplete;
        internal Action begin;
        internal Action<float> apply;
        internal Func<bool> targetGone = () => false;
        internal readonly int createdFrame = Time.frameCount;

        /// <summary>True when the tween has finished and is to be removed.</summary>
        internal bool Tick(float dt)
        {
            if (targetGone()) return true;
            elapsed += dt;
            if (elapsed < delay) return false;
            if (!started)
            {
                started = true;
                begin?.Invoke();
                onStart?.Invoke();
            }
            var t = duration <= 0 ? 1f : Mathf.Clamp01((elapsed - delay) / duration);
            apply(Evaluate(ease, t));
            if (t < 1f) return false;
            onComplete?.Invoke();
            return true;
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - (float)Math.Pow(-2 * t + 2, 2) / 2;
                case Ease.InOutCubic: return t < 0.5f ? 4 * t * t * t : 1 - (float)Math.Pow(-2 * t + 2, 3) / 2;
                case Ease.InCirc: return 1 - Mathf.Sqrt(1 - t * t);
                default: return t * (2 - t);
            }
        }
    }

    public class Tweener : Tween { }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween()
        {
            Engine.TweenTick += Update;
            Engine.Resetting += () => tweens.Clear();
        }

        private static void Update(float dt)
        {
            // A tween made during a frame first moves on the next one.
            foreach (var t in tweens.Where(t => t.createdFrame < Time.frameCount).ToArray())
            {
                bool done;
                try { done = t.Tick(dt); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) tweens.Remove(t);
            }
        }

        internal static Tweener Add(float duration, Action begin, Action<float> apply, Func<bool> targetGone = null)
        {
            var t = new Tweener { duration = duration, begin = begin, apply = apply };
            if (targetGone != null) t.targetGone = targetGone;
            tweens.Add(t);
            return t;
        }

        /// <summary>Removes the target's tweens where they stand.</summary>
        public static int Kill(object target) => tweens.RemoveAll(t => t.target == target);

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration) =>
            Add(duration, null, k => setter(startValue + (endValue - startValue) * k));
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            var from = Vector3.zero;
            return DOTween.Add(duration, () => from = target.position, k => target.position = Vector3.Lerp(from, endValue, k), () => target == null);
        }

        public static Tweener DORotateQuaternion(this Transform target, Quaternion endValue, float duration)
        {
            var from = Quaternion.identity;
            return DOTween.Add(duration, () => from = target.rotation, k => target.rotation = Quaternion.Slerp(from, endValue, k), () => target == null);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration) =>
            target.DORotateQuaternion(Quaternion.Euler(endValue), duration);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease == Ease.Unset ? Ease.OutQuad : ease; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }
}
