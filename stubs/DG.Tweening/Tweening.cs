// Small working replacement for the DOTween library: tweens of position, scale and material colour or alpha, with ease,
// delay and completion callback, started at once and run each frame by the engine, and killed by their target.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only four of DOTween's eases exist here; DOTween defines many more, such as the sine,
    /// elastic and bounce families.
    /// </summary>
    public enum Ease
    {
        Linear,
        InQuad,
        OutQuad,
        InCubic
    }

    public class Tween
    {
        private static readonly List<Tween> running = new List<Tween>();

        private readonly Object target;
        private readonly Func<Action<float>> begin;
        private readonly float duration;
        private Action<float> apply;
        private Ease ease = Ease.OutQuad;
        private float delay;
        private float elapsed;
        private TweenCallback onComplete;

        static Tween()
        {
            Engine.FrameEnding += UpdateAll;
        }

        /// <summary>
        /// begin reads the start value when the tween starts, after its delay, and gives back what to apply at each
        /// eased fraction from 0 to 1.
        /// </summary>
        internal Tween(Object target, float duration, Func<Action<float>> begin)
        {
            this.target = target;
            this.duration = duration;
            this.begin = begin;
            running.Add(this);
        }

        internal Tween SetEaseType(Ease value) { ease = value; return this; }
        internal Tween SetDelayTime(float value) { delay = value; return this; }
        internal Tween SetOnComplete(TweenCallback value) { onComplete = value; return this; }

        internal static int Kill(Object target)
        {
            return running.RemoveAll(tween => tween.target == target);
        }

        private static void UpdateAll()
        {
            foreach (Tween tween in running.ToArray())
            {
                if (tween.target == null || tween.Advance(Time.deltaTime))
                {
                    running.Remove(tween);
                }
            }
        }

        private bool Advance(float deltaTime)
        {
            if (delay > 0)
            {
                delay -= deltaTime;
                return false;
            }
            if (apply == null)
            {
                apply = begin();
            }
            elapsed += deltaTime;
            float t = duration > 0 ? Mathf.Clamp01(elapsed / duration) : 1;
            apply(Evaluate(ease, t));
            if (t < 1)
            {
                return false;
            }
            if (onComplete != null)
            {
                onComplete();
            }
            return true;
        }

        private static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InQuad: return t * t;
                case Ease.OutQuad: return t * (2 - t);
                case Ease.InCubic: return t * t * t;
                default: return t;
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T tween, Ease ease) where T : Tween { tween.SetEaseType(ease); return tween; }
        public static T SetDelay<T>(this T tween, float delay) where T : Tween { tween.SetDelayTime(delay); return tween; }
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween { tween.SetOnComplete(action); return tween; }

        /// <summary>
        /// Tweens start on their own; Play only hands the tween back.
        /// </summary>
        public static T Play<T>(this T tween) where T : Tween { return tween; }
    }

    public static class ShortcutExtensions
    {
        private static Tween To(Transform target, float duration, Func<Vector3> get, Action<Vector3> set, Func<Vector3, Vector3> end)
        {
            return new Tween(target, duration, () =>
            {
                Vector3 from = get();
                Vector3 to = end(from);
                return t => set(from + (to - from) * t);
            });
        }

        public static Tween DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.position, v => target.position = v, from => endValue);
        }

        public static Tween DOMoveY(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => target.position, v => target.position = v, from => new Vector3(from.x, endValue, from.z));
        }

        public static Tween DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.localPosition, v => target.localPosition = v, from => endValue);
        }

        public static Tween DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.localScale, v => target.localScale = v, from => endValue);
        }

        public static Tween DOScaleY(this Transform target, float endValue, float duration)
        {
            return To(target, duration, () => target.localScale, v => target.localScale = v, from => new Vector3(from.x, endValue, from.z));
        }

        public static Tween DOColor(this Material target, Color endValue, float duration)
        {
            return new Tween(target, duration, () =>
            {
                Color from = target.color;
                return t => target.color = Color.Lerp(from, endValue, t);
            });
        }

        public static int DOKill(this Material target)
        {
            return Tween.Kill(target);
        }

        public static Tween DOFade(this Material target, float endValue, float duration)
        {
            return new Tween(target, duration, () =>
            {
                Color from = target.color;
                Color to = from;
                to.a = endValue;
                return t => target.color = Color.Lerp(from, to, t);
            });
        }
    }
}
