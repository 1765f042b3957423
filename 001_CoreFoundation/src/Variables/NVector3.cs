/*
 * Named Vector3 variable of kind Vector3; built empty its local value is the zero vector,
 * otherwise the given vector.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名三维矢量变量
    /// </summary>
    [Serializable]
    public class NVector3 : NamedVariable<Vector3>
    {
        public override NamedVariableType Type => NamedVariableType.Vector3;

        public NVector3()
        {
        }

        public NVector3(Vector3 value) : base(value)
        {
        }
    }
}
