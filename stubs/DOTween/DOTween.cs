// Stand-in for DOTween (DG.Tweening): tweens that run on the frame loop in scaled time and kill themselves when done.
using System;
using System.Collections.Generic;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        OutQuad
    }

    // Starts on the next frame update from the property's value then, eases (OutQuad) to the end value over the duration
    // and is killed at the end, or when its target is destroyed.
    public class Tweener
    {
        private static readonly List<Tweener> running = new List<Tweener>();

        private readonly UnityEngine.Object target;
        private readonly Func<float> getter;
        private readonly Action<float> setter;
        private readonly float end;
        private readonly float duration;
        private float start;
        private float elapsed = -1;

        static Tweener()
        {
            EngineLoop.FrameUpdated += () =>
            {
                foreach (Tweener t in running.ToArray())
                {
                    t.Step();
                }
            };
            EngineLoop.Resetting += running.Clear;
        }

        internal Tweener(UnityEngine.Object target, Func<float> getter, Action<float> setter, float end, float duration)
        {
            this.target = target;
            this.getter = getter;
            this.setter = setter;
            this.end = end;
            this.duration = duration;
            running.Add(this);
        }

        public void Kill() => running.Remove(this);

        private void Step()
        {
            if (target == null)
            {
                Kill();
                return;
            }
            if (elapsed < 0)
            {
                start = getter();
                elapsed = 0;
            }
            elapsed = Mathf.Min(elapsed + Time.deltaTime, duration);
            setter(start + (end - start) * EaseManager.Evaluate(Ease.OutQuad, elapsed, duration));
            if (elapsed >= duration)
            {
                Kill();
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) =>
            new Tweener(target, () => target.alpha, a => target.alpha = a, endValue, duration);
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        // Eased progress (0..1) at `time` of `duration`.
        public static float Evaluate(Ease ease, float time, float duration)
        {
            float t = duration > 0 ? Mathf.Clamp01(time / duration) : 1;
            return ease == Ease.Linear ? t : t * (2 - t);
        }
    }
}
