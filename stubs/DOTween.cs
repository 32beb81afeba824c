// Stand-in for DOTween (DG.Tweening): a tween moves its value over its duration on the frame loop
// and calls OnComplete at its end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public class Tween
    {
        internal static List<Tween> all = new List<Tween>();
        float from, elapsed;
        readonly float to, duration;
        readonly Action<float> set;
        Action complete;

        internal Tween(float from, float to, float duration, Action<float> set)
        {
            (this.from, this.to, this.duration, this.set) = (from, to, duration, set);
            all.Add(this);
        }

        public void Kill() => all.Remove(this);

        public Tween OnComplete(Action action)
        {
            complete = action;
            return this;
        }

        public Tween From(float value)
        {
            set(from = value);
            return this;
        }

        internal static void Step(float deltaTime)
        {
            foreach (Tween t in all.ToList().Where(all.Contains))
            {
                t.elapsed += deltaTime;
                float p = t.duration > 0 ? Math.Min(1, t.elapsed / t.duration) : 1;
                t.set(t.from + (t.to - t.from) * p);
                if (p < 1)
                    continue;
                all.Remove(t);
                try { t.complete?.Invoke(); } catch (Exception e) { Debug.LogError(e); }
            }
        }
    }

    public static class ShortcutExtensions
    {
        public static Tween DOValue(this Slider slider, float endValue, float duration) =>
            new Tween(slider.value, endValue, duration, v => slider.value = v);

        public static Tween DOScale(this Transform transform, Vector3 endValue, float duration)
        {
            Vector3 start = transform.localScale;
            return new Tween(0, 1, duration, p => transform.localScale = start + (endValue - start) * p);
        }

        public static Tween DOFade(this Image image, float endValue, float duration) =>
            new Tween(image.alpha, endValue, duration, v => image.alpha = v);

        public static Tween DOFillAmount(this Image image, float endValue, float duration) =>
            new Tween(image.fillAmount, endValue, duration, v => image.fillAmount = v);
    }

    public static class DOVirtual
    {
        /// <summary>
        /// ignoreTimeScale is ignored in this stub; in DOTween it makes the delay run on unscaled
        /// time, unaffected by Time.timeScale.
        /// </summary>
        public static Tween DelayedCall(float delay, Action callback, bool ignoreTimeScale = true) =>
            new Tween(0, 0, delay, _ => { }).OnComplete(callback);
    }
}
