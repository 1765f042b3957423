using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 可缩放的命名颜色变量（基于ScalableColor），可按时间取值
    /// </summary>
    [Serializable]
    public class NSColor : NamedVariable, IScalableValue<Color>, IValue<Color>, IValue
    {
        [SerializeField] private ScalableColor value = new ScalableColor();

        /// <summary>
        /// The local scalable value's Value, or the linked NColor's value when id is positive.
        /// </summary>
        public Color Value
        {
            get
            {
                if (id < 0)
                {
                    return value.Value;
                }

                NamedVariable<Color> linkedVariable = GetLinkedVariable() as NamedVariable<Color>;
                return linkedVariable != null ? linkedVariable.Value : default(Color);
            }
            set
            {
                if (id < 0)
                {
                    this.value.Value = value;
                }
                else if (id > 0)
                {
                    NamedVariable<Color> linkedVariable = GetLinkedVariable() as NamedVariable<Color>;
                    if (linkedVariable != null)
                    {
                        linkedVariable.Value = value;
                    }
                }
            }
        }

        public override NamedVariableType Type => NamedVariableType.Color;

        public override Type ValueType => typeof(Color);

        public NSColor()
        {
        }

        public NSColor(Color value)
        {
            this.value = new ScalableColor(value);
        }

        public NSColor(NSColor source) : base(source)
        {
        }

        /// <summary>
        /// Samples the local scalable value at time (0 to 1 over a clip); a linked variable gives
        /// its plain value.
        /// </summary>
        public Color GetValue(float time)
        {
            return id < 0 ? value.GetValue(time) : Value;
        }

        public override NamedVariable Clone()
        {
            return new NSColor(this);
        }

        public override void Copy(NamedVariable source)
        {
            NSColor s = source as NSColor;
            if (s == null)
            {
                return;
            }

            base.Copy(source);
            value = new ScalableColor(s.value);
        }

        public override int CompareTo(object target)
        {
            object other = target is NSColor ? ((NSColor) target).Value : target is NamedVariable<Color> ? ((NamedVariable<Color>) target).Value : target;
            if (!(other is Color))
            {
                return Int32.MinValue;
            }

            return Value.Equals(other) ? 0 : Int32.MinValue;
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        object IValue.Value
        {
            get => Value;
            set => Value = (Color) value;
        }
    }
}
