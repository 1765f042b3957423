// Stand-in for the tween library (DG.Tweening: DOTween.ToAlpha, Tweener, SetDelay, OnComplete): a small working
// tween. A hidden driver object, kept across scene loads, steps every running tween each frame by the engine's
// deltaTime; after its delay a tween reads its start value, eases to the end value (out-quad, the library's default
// ease) over its duration, and then calls its completion callback.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public delegate void TweenCallback();

    /// <summary>A colour's alpha, tweened from its value when the tween starts to the end value.</summary>
    public sealed class Tweener
    {
        private readonly DOGetter<Color> getter;
        private readonly DOSetter<Color> setter;
        private readonly float endAlpha;
        private readonly float duration;
        private float startAlpha;
        private float elapsed;
        private bool started;
        internal float delay;
        internal TweenCallback onComplete;

        internal Tweener(DOGetter<Color> getter, DOSetter<Color> setter, float endAlpha, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endAlpha = endAlpha;
            this.duration = duration;
        }

        /// <summary>Advances by dt seconds; false once complete.</summary>
        internal bool Step(float dt)
        {
            this.elapsed += dt;
            if (this.elapsed < this.delay)
            {
                return true;
            }

            if (!this.started)
            {
                this.started = true;
                this.startAlpha = this.getter().a;
            }

            float ratio = this.duration <= 0f ? 1f : Mathf.Clamp01((this.elapsed - this.delay) / this.duration);
            Color color = this.getter();
            color.a = Mathf.Lerp(this.startAlpha, this.endAlpha, ratio * (2f - ratio));
            this.setter(color);
            if (ratio < 1f)
            {
                return true;
            }

            if (this.onComplete != null)
            {
                this.onComplete();
            }

            return false;
        }
    }

    public static class DOTween
    {
        private static DOTweenDriver driver;

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            Tweener tween = new Tweener(getter, setter, endValue, duration);
            if (driver == null)
            {
                GameObject go = new GameObject("[DOTween]");
                go.hideFlags = HideFlags.HideAndDontSave;
                Object.DontDestroyOnLoad(go);
                driver = go.AddComponent<DOTweenDriver>();
            }

            driver.tweens.Add(tween);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static Tweener SetDelay(this Tweener t, float delay)
        {
            t.delay = delay;
            return t;
        }

        public static Tweener OnComplete(this Tweener t, TweenCallback action)
        {
            t.onComplete = action;
            return t;
        }
    }

    /// <summary>The hidden component that steps the running tweens each frame.</summary>
    internal sealed class DOTweenDriver : MonoBehaviour
    {
        internal readonly List<Tweener> tweens = new List<Tweener>();

        private void Update()
        {
            foreach (Tweener tween in this.tweens.ToArray())
            {
                if (!tween.Step(Time.deltaTime))
                {
                    this.tweens.Remove(tween);
                }
            }
        }
    }
}
