/*
 * Named variable holding a System.Enum, possibly null, of kind Enum; the second constructor sets
 * its initial local value.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名枚举变量，值为System.Enum（可为null），使用时转换为具体的枚举类型
    /// </summary>
    [Serializable]
    public class NEnum : NamedVariable<Enum>
    {
        public override NamedVariableType Type => NamedVariableType.Enum;

        public NEnum()
        {
        }

        public NEnum(Enum value) : base(value)
        {
        }
    }
}
