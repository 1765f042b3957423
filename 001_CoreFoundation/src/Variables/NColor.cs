/*
 * Named Color variable, reporting its kind as NamedVariableType.Color.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名颜色变量
    /// </summary>
    [Serializable]
    public class NColor : NamedVariable<Color>
    {
        public override NamedVariableType Type => NamedVariableType.Color;
    }
}
