// Stand-in for the tween library (DG.Tweening: DOTween.ToAlpha, Tween, Tweener, SetDelay, OnComplete): a small
// working tween. A hidden driver object, kept across scene loads, steps every running tween each frame by the
// engine's deltaTime; after its delay a tween reads its start value, eases to the end value (out-quad, the
// library's default ease) over its duration, and then calls its completion callback.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T value);

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal float delay;
        internal float duration;
        internal float elapsed;
        internal TweenCallback onComplete;
        internal bool started;

        internal abstract void Begin();

        internal abstract void Apply(float ratio);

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
                this.Begin();
            }

            float ratio = this.duration <= 0f ? 1f : Mathf.Clamp01((this.elapsed - this.delay) / this.duration);
            this.Apply(ratio * (2f - ratio));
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

    public abstract class Tweener : Tween
    {
    }

    internal sealed class ColorAlphaTweener : Tweener
    {
        private readonly DOGetter<Color> getter;
        private readonly DOSetter<Color> setter;
        private readonly float endAlpha;
        private float startAlpha;

        internal ColorAlphaTweener(DOGetter<Color> getter, DOSetter<Color> setter, float endAlpha, float duration)
        {
            this.getter = getter;
            this.setter = setter;
            this.endAlpha = endAlpha;
            this.duration = duration;
        }

        internal override void Begin()
        {
            this.startAlpha = this.getter().a;
        }

        internal override void Apply(float ratio)
        {
            Color color = this.getter();
            color.a = Mathf.Lerp(this.startAlpha, this.endAlpha, ratio);
            this.setter(color);
        }
    }

    public static class DOTween
    {
        private static DOTweenDriver driver;

        /// <summary>Tweens the alpha of a color from its value when the tween starts to endValue.</summary>
        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
        {
            Tweener tween = new ColorAlphaTweener(getter, setter, endValue, duration);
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
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    /// <summary>The hidden component that steps the running tweens each frame.</summary>
    internal sealed class DOTweenDriver : MonoBehaviour
    {
        internal readonly List<Tween> tweens = new List<Tween>();

        private void Update()
        {
            foreach (Tween tween in this.tweens.ToArray())
            {
                if (!tween.Step(Time.deltaTime))
                {
                    this.tweens.Remove(tween);
                }
            }
        }
    }
}
