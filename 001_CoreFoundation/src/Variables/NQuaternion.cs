/*
 * Named Quaternion variable, reporting its kind as NamedVariableType.Quaternion.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名四元数变量
    /// </summary>
    [Serializable]
    public class NQuaternion : NamedVariable<Quaternion>
    {
        public override NamedVariableType Type => NamedVariableType.Quaternion;
    }
}
