/*
 * Named int variable of kind Int; built empty its local value is 0, otherwise the given value.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名整型变量
    /// </summary>
    [Serializable]
    public class NInt : NamedVariable<int>
    {
        public override NamedVariableType Type => NamedVariableType.Int;

        public NInt()
        {
        }

        public NInt(int value) : base(value)
        {
        }
    }
}
