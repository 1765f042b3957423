using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名四维矢量变量
    /// </summary>
    [Serializable]
    public class NVector4 : NamedVariable<Vector4>
    {
        public override NamedVariableType Type => NamedVariableType.Vector4;

        public NVector4()
        {
        }

        public NVector4(Vector4 value) : base(value)
        {
        }

        public NVector4(NVector4 source) : base(source)
        {
        }

        public override NamedVariable Clone()
        {
            return new NVector4(this);
        }
    }
}
