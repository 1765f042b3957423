using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名二维矢量变量
    /// </summary>
    [Serializable]
    public class NVector2 : NamedVariable<Vector2>
    {
        public override NamedVariableType Type => NamedVariableType.Vector2;

        public NVector2()
        {
        }

        public NVector2(Vector2 value) : base(value)
        {
        }

        public NVector2(NVector2 source) : base(source)
        {
        }

        public override NamedVariable Clone()
        {
            return new NVector2(this);
        }
    }
}
