/*
 * Holds a Color that is either a constant or is read from one or two Gradients, chosen by
 * SourceType. GetValue takes a progress value and, for gradient sources, uses LoopMode to decide
 * which gradient point to read once progress passes 1. The Value property gives the constant, or a
 * random point on gradient1 for RandomInGradient, and setting it switches the source back to
 * Constant. It is serializable so both gradients and the settings can be edited and saved with the
 * owning object.
 */
using System;

using UnityEngine;
using LitJson;

namespace CoreFoundation
{
    [Serializable]
    public class ScalableColor : IScalableValue<Color>
    {
        public enum SourceType
        {
            Constant = 0,
            Gradient = 1,
            RandomInGradient = 2,
            RandomBetweenTwoGradients = 3,
        }

        [SerializeField]
        public SourceType type = SourceType.Constant;

        /// <summary>
        /// Only consulted by GetGradientColor when the progress is above 1.
        /// </summary>
        [SerializeField]
        public LoopMode mode = LoopMode.Clamp;

        [SerializeField]
        private Color value = Color.white;
        [SerializeField]
        private Gradient gradient1 = null;
        [SerializeField]
        private Gradient gradient2 = null;

        public ScalableColor() { }

        public ScalableColor(Color color)
        {
            this.value = color;
            this.type = SourceType.Constant;
        }

        /// <summary>
        /// Gradients are reference types, so the copy shares gradient1 and gradient2 with the
        /// source instead of owning new ones.
        /// </summary>
        public ScalableColor(ScalableColor source)
        {
            this.value = source.value;
            this.type = source.type;
            this.mode = source.mode;
            this.gradient1 = source.gradient1;
            this.gradient2 = source.gradient2;
        }

        #region Normal
        /// <summary>
        /// Gradient reads gradient1 at the progress value; RandomBetweenTwoGradients reads both
        /// gradients there and blends them by a random factor; every other source, RandomInGradient
        /// included, goes through Value.
        /// </summary>
        public Color GetValue(float percentage)
        {
            if(type == SourceType.Gradient)
            {
                return this.GetGradientColor(this.gradient1, percentage);
            }
            else if(type == SourceType.RandomBetweenTwoGradients)
            {
                var c1 = GetGradientColor(this.gradient1, percentage);
                var c2 = GetGradientColor(this.gradient2, percentage);
                return this.GetRandomColor(c1, c2);
            }
            else
            {
                return this.Value;
            }
        }

        private Color GetRandomColor(Gradient gradient)
        {
            var t = UnityEngine.Random.Range(0f, 1f);
            return gradient.Evaluate(t);
        }

        private Color GetRandomColor(Color color1, Color color2)
        {
            var t = UnityEngine.Random.Range(0f, 1f);
            return Color.Lerp(color1, color2, t);
        }

        /// <summary>
        /// Progress up to 1 is read directly; above 1 the LoopMode picks the point, e.g. Loop turns
        /// 1.25 into 0.25, Clamp reads the end colour and Once reads the start colour.
        /// </summary>
        private Color GetGradientColor(Gradient gradient, float t)
        {
            var r = gradient.Evaluate(t);

            if (t > 1)
            {
                if (this.mode == LoopMode.Once)
                {
                    r = gradient.Evaluate(0);
                }
                else if (this.mode == LoopMode.Loop)
                {
                    r = gradient.Evaluate(t % 1);
                }
                else if (this.mode == LoopMode.PingPong)
                {
                    // PingPong example: t 1.3 gives up 2 (even) so t becomes 0.7, running
                    // backwards; t 2.3 gives up 3 (odd) so t becomes 0.3, running forwards.
                    var up = Mathf.CeilToInt(t);
                    var low = Mathf.FloorToInt(t);
                    if (up % 2 == 0)
                    {
                        t = up - t;
                    }
                    else
                    {
                        t = t - low;
                    }

                    r = gradient.Evaluate(t);
                }
                else if (this.mode == LoopMode.Clamp)
                {
                    r = gradient.Evaluate(1);
                }
            }

            return r;
        }
        #endregion

        #region Public
        public Color Value
        {
            get
            {
                // A fresh random point on gradient1 is read on every get, so two reads usually
                // differ.
                if(this.type == SourceType.RandomInGradient)
                {
                    float offset = UnityEngine.Random.Range(0f, 1f);
                    return this.gradient1.Evaluate(offset);
                }

                return this.value;
            }
            // Assigning a colour drops any gradient source, so GetValue returns this constant
            // afterwards.
            set
            {
                this.value = value;
                type = SourceType.Constant;
            }
        }

        object IValue.Value
        {
            get
            {
                return this.Value;
            }
            set
            {
                // The unboxing cast throws InvalidCastException unless the object is a boxed
                // Color.
                this.Value = (Color)value;
            }
        }
        #endregion
    }
}
