/*
 * Named Rect variable, reporting its kind as NamedVariableType.Rect.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名矩形变量
    /// </summary>
    [Serializable]
    public class NRect : NamedVariable<Rect>
    {
        public override NamedVariableType Type => NamedVariableType.Rect;
    }
}
