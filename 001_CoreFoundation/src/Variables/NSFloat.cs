using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 可缩放的命名浮点变量（基于ScalableFloat），可按时间取值
    /// </summary>
    [Serializable]
    public class NSFloat : NamedVariable, IScalableValue<float>, IValue<float>, IValue
    {
        [SerializeField] private ScalableFloat value = new ScalableFloat();

        /// <summary>
        /// The local scalable value's Value, or the linked NFloat's value when id is positive.
        /// </summary>
        public float Value
        {
            get
            {
                if (id < 0)
                {
                    return value.Value;
                }

                NamedVariable<float> linkedVariable = GetLinkedVariable() as NamedVariable<float>;
                return linkedVariable != null ? linkedVariable.Value : default(float);
            }
            set
            {
                if (id < 0)
                {
                    this.value.Value = value;
                }
                else if (id > 0)
                {
                    NamedVariable<float> linkedVariable = GetLinkedVariable() as NamedVariable<float>;
                    if (linkedVariable != null)
                    {
                        linkedVariable.Value = value;
                    }
                }
            }
        }

        public override NamedVariableType Type => NamedVariableType.Float;

        public override Type ValueType => typeof(float);

        public NSFloat()
        {
        }

        public NSFloat(float value)
        {
            this.value = new ScalableFloat(value);
        }

        public NSFloat(NSFloat source) : base(source)
        {
        }

        /// <summary>
        /// Samples the local scalable value at time (0 to 1 over a clip); a linked variable gives
        /// its plain value.
        /// </summary>
        public float GetValue(float time)
        {
            return id < 0 ? value.GetValue(time) : Value;
        }

        public override NamedVariable Clone()
        {
            return new NSFloat(this);
        }

        public override void Copy(NamedVariable source)
        {
            NSFloat s = source as NSFloat;
            if (s == null)
            {
                return;
            }

            base.Copy(source);
            value = new ScalableFloat(s.value);
        }

        public override int CompareTo(object target)
        {
            object other = target is NSFloat ? ((NSFloat) target).Value : target is NamedVariable<float> ? ((NamedVariable<float>) target).Value : target;
            if (!(other is float))
            {
                return Int32.MinValue;
            }

            return Value.CompareTo((float) other);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        public static explicit operator NFloat(NSFloat variable)
        {
            return new NFloat(variable.Value);
        }

        object IValue.Value
        {
            get => Value;
            set => Value = (float) value;
        }
    }
}
