/*
 * Named string variable of kind String; built empty its local value is null, otherwise the given
 * string.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名字符串变量
    /// </summary>
    [Serializable]
    public class NString : NamedVariable<string>
    {
        public override NamedVariableType Type => NamedVariableType.String;

        public NString()
        {
        }

        public NString(string value) : base(value)
        {
        }
    }
}
