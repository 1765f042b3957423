/*
 * Holds a float that is a constant, a random value between min and max, or is read from one or two
 * AnimationCurves, chosen by SourceType. Curve results are treated as a 0..1 factor and mapped
 * onto the min..max range, while the random-between-values source uses min and max directly.
 * Setting Value switches back to Constant, and the serialized fields let the choice be edited and
 * saved with the owning object.
 */
using System;

using UnityEngine;
using LitJson;

namespace CoreFoundation
{
    [Serializable]
    public class ScalableFloat : IScalableValue<float>
    {
        public enum SourceType
        {
            Constant = 0,
            Curve = 1,
            RandomBetweenTwoValues = 2,
            RandomBetweenTwoCurves = 3,
        }

        [SerializeField]
        public SourceType type = SourceType.Constant;

        [SerializeField]
        private AnimationCurve curve1 = null;
        [SerializeField]
        private AnimationCurve curve2 = null;
        [SerializeField]
        private float value = 0;
        [SerializeField]
        private float min = 0;
        /// <summary>
        /// min and max together set the output range for both curve sources and the bounds for
        /// RandomBetweenTwoValues.
        /// </summary>
        [SerializeField]
        private float max = 1f;

        /// <summary>
        /// 构建为常量
        /// </summary>
        public ScalableFloat()
        {
        }

        /// <summary>
        /// 构建为常量
        /// </summary>
        /// <param name="value"></param>
        public ScalableFloat(float value)
        {
            this.value = value;
        }

        /// <summary>
        /// 构建为一个拷贝
        /// </summary>
        /// <param name="source"></param>
        public ScalableFloat(ScalableFloat source)
        {
            // AnimationCurve is a reference type, so the copy shares both curves with the source.
            this.value = source.value;
            this.type = source.type;
            this.curve1 = source.curve1;
            this.curve2 = source.curve2;
            this.min = source.min;
            this.max = source.max;
        }

        #region Normal
        /// <summary>
        /// A missing curve makes either curve source return 0 instead of evaluating; every other
        /// source goes through Value.
        /// </summary>
        public float GetValue(float time)
        {
            if(type == SourceType.Curve)
            {
                if(curve1 == null)
                {
                    return 0f;
                }
                // Example: min 2, max 6 and a curve value of 0.5 at this time give 2 + 4 * 0.5 =
                // 4.
                return min + ((max - min) * this.curve1.Evaluate(time));
            }
            else if(type == SourceType.RandomBetweenTwoCurves)
            {
                if(curve1 == null || curve2 == null)
                {
                    return 0f;
                }

                float lower = this.curve1.Evaluate(time);
                float higher = this.curve2.Evaluate(time);
                // A random factor between the two curve values at this time, which is then mapped
                // onto min..max the same way as a single curve.
                float random = UnityEngine.Random.Range(lower, higher);

                return min + ((max - min) * random);
            }
            else
            {
                return this.Value;
            }
        }
        #endregion

        #region Public
        public float Value
        {
            get
            {
                if(this.type == SourceType.RandomBetweenTwoValues)
                {
                    // Unlike the curve sources, this random value is taken straight from min..max
                    // with no scaling, and a new one is drawn on each read.
                    return UnityEngine.Random.Range(min, max);
                }

                return this.value;
            }
            set
            {
                // Assigning a value drops any curve or random source, so later reads return this
                // constant.
                this.value = value;
                this.type = SourceType.Constant;
            }
        }

        public float Min
        {
            get
            {
                return this.min;
            }
            set
            {
                this.min = value;
            }
        }

        public float Max
        {
            get
            {
                return this.max;
            }
            set
            {
                this.max = value;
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
                // float.
                this.Value = (float)value;
            }
        }
        #endregion
    }
}
