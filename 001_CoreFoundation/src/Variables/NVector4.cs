/*
 * Named Vector4 variable, reporting its kind as NamedVariableType.Vector4.
 */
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
    }
}
