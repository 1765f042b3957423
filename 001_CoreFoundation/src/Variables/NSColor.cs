/*
 * Scalable Color variable of kind Color; its constructor supplies a fresh ScalableColor as the
 * local scalable value.
 */
using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 可缩放的命名颜色变量（基于ScalableColor），可按时间取值
    /// </summary>
    [Serializable]
    public class NSColor : NamedScalableVariable<UnityEngine.Color, ScalableColor>
    {
        public override NamedVariableType Type => NamedVariableType.Color;

        public NSColor() : base(new ScalableColor())
        {
        }
    }
}
