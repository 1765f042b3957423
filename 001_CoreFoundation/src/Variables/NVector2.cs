/*
 * Named Vector2 variable, reporting its kind as NamedVariableType.Vector2.
 */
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
    }
}
