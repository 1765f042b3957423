using System;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 可缩放的命名变量（NSFloat、NSColor的共同部分），本地值为可按时间取值的缩放值
    /// </summary>
    [Serializable]
    public abstract class NamedScalableVariable<T, TScalable> : NamedVariable, IScalableValue<T>, IValue<T>, IValue
        where TScalable : class, IScalableValue<T>
    {
        [SerializeField] private TScalable value;

        /// <summary>
        /// The local scalable value's Value, or the linked variable's value (NFloat, NColor) when id is
        /// positive.
        /// </summary>
        public T Value
        {
            get
            {
                if (id < 0)
                {
                    return (T) value.Value;
                }

                NamedVariable<T> linkedVariable = GetLinkedVariable() as NamedVariable<T>;
                return linkedVariable != null ? linkedVariable.Value : default(T);
            }
            set
            {
                if (id < 0)
                {
                    this.value.Value = value;
                }
                else if (id > 0)
                {
                    NamedVariable<T> linkedVariable = GetLinkedVariable() as NamedVariable<T>;
                    if (linkedVariable != null)
                    {
                        linkedVariable.Value = value;
                    }
                }
            }
        }

        public override Type ValueType => typeof(T);

        protected NamedScalableVariable(TScalable value)
        {
            this.value = value;
        }

        /// <summary>
        /// Samples the local scalable value at time (0 to 1 over a clip); a linked variable gives
        /// its plain value.
        /// </summary>
        public T GetValue(float time)
        {
            return id < 0 ? value.GetValue(time) : Value;
        }

        public override void Copy(NamedVariable source)
        {
            NamedScalableVariable<T, TScalable> s = source as NamedScalableVariable<T, TScalable>;
            if (s == null)
            {
                return;
            }

            base.Copy(source);
            // A member-wise copy, as the copy constructors of ScalableFloat and ScalableColor make.
            value = (TScalable) ReflectHelper.Clone(s.value);
        }

        /// <summary>
        /// Compares with a value, or with the value of this kind of variable or of the linked kind.
        /// </summary>
        public override int CompareTo(object target)
        {
            IValue<T> v = target as IValue<T>;
            return CompareValue(Value, v != null ? v.Value : target);
        }

        public override string ToString()
        {
            return Value.ToString();
        }

        object IValue.Value
        {
            get => Value;
            set => Value = (T) value;
        }
    }
}
