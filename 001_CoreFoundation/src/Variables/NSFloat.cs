/*
 * Scalable float variable of kind Float, wrapping a new ScalableFloat that is either empty or
 * holds the given value.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 可缩放的命名浮点变量（基于ScalableFloat），可按时间取值
    /// </summary>
    [Serializable]
    public class NSFloat : NamedScalableVariable<float, ScalableFloat>
    {
        public override NamedVariableType Type => NamedVariableType.Float;

        public NSFloat() : base(new ScalableFloat())
        {
        }

        public NSFloat(float value) : base(new ScalableFloat(value))
        {
        }

        /// <summary>
        /// The result holds the current Value, read through any link, as its own local value; the
        /// id and the scalable data are dropped.
        /// </summary>
        public static explicit operator NFloat(NSFloat variable)
        {
            return new NFloat(variable.Value);
        }
    }
}
