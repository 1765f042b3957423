/*
 * Named float variable of kind Float; built empty its local value is 0, otherwise the given value.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名浮点变量
    /// </summary>
    [Serializable]
    public class NFloat : NamedVariable<float>
    {
        public override NamedVariableType Type => NamedVariableType.Float;

        public NFloat()
        {
        }

        public NFloat(float value) : base(value)
        {
        }
    }
}
