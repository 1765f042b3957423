using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 命名变量。id小于0时使用本地值，大于0时读写Database中该id的变量，等于0时为空。
    /// </summary>
    [Serializable]
    public abstract class NamedVariable
    {
        /// <summary>
        /// Negative by default, so a new variable keeps its own value.
        /// </summary>
        [SerializeField]
        protected int id = -1;

        /// <summary>
        /// The database that a positive id is looked up in; whoever owns the variable sets it.
        /// </summary>
        public INamedDatabase Database { get; set; }

        public abstract NamedVariableType Type { get; }

        public abstract Type ValueType { get; }

        protected NamedVariable()
        {
        }

        /// <summary>
        /// Copies the source through the virtual Copy, so a derived copy constructor gets the value
        /// too.
        /// </summary>
        protected NamedVariable(NamedVariable source)
        {
            Copy(source);
        }

        /// <summary>
        /// A new variable of the same type that Copy fills from this one.
        /// </summary>
        public virtual NamedVariable Clone()
        {
            NamedVariable copy = (NamedVariable) Activator.CreateInstance(GetType());
            copy.Copy(this);
            return copy;
        }

        public abstract int CompareTo(object target);

        public virtual void Copy(NamedVariable source)
        {
            if (source != null)
            {
                id = source.id;
                Database = source.Database;
            }
        }

        /// <summary>
        /// Sets the value through IValue; the value must be of the variable's value type.
        /// </summary>
        public void SetValue(object value)
        {
            IValue iValue = this as IValue;
            if (iValue != null)
            {
                iValue.Value = value;
            }
        }

        /// <summary>
        /// Orders comparable values (numbers, strings, enums of one type); any other equal value
        /// gives 0, and null, other types or unequal values give Int32.MinValue.
        /// </summary>
        protected static int CompareValue<T>(T value, object other)
        {
            if (!(other is T))
            {
                return Int32.MinValue;
            }

            IComparable comparable = value as IComparable;
            if (comparable != null && value.GetType() == other.GetType())
            {
                return comparable.CompareTo(other);
            }

            return object.Equals(value, other) ? 0 : Int32.MinValue;
        }

        /// <summary>
        /// The variable this one is linked to, or null when id is not positive or nothing is found.
        /// </summary>
        protected NamedVariable GetLinkedVariable()
        {
            if (id <= 0 || Database == null)
            {
                return null;
            }

            return Database.GetVariable(id);
        }
    }

    /// <summary>
    /// A named variable of one value type, with the same id rule as NBool: a positive id reads and
    /// writes the linked variable's value, zero reads the default and ignores writes.
    /// </summary>
    [Serializable]
    public abstract class NamedVariable<T> : NamedVariable, IValue<T>, IValue
    {
        [SerializeField]
        protected T value;

        public T Value
        {
            get
            {
                if (id < 0)
                {
                    return value;
                }

                NamedVariable<T> linkedVariable = GetLinkedVariable() as NamedVariable<T>;
                return linkedVariable != null ? linkedVariable.value : default(T);
            }
            set
            {
                if (id < 0)
                {
                    this.value = value;
                }
                else if (id > 0)
                {
                    NamedVariable<T> linkedVariable = GetLinkedVariable() as NamedVariable<T>;
                    if (linkedVariable != null)
                    {
                        linkedVariable.value = value;
                    }
                }
            }
        }

        public override Type ValueType => typeof(T);

        protected NamedVariable()
        {
        }

        protected NamedVariable(T value)
        {
            this.value = value;
        }

        public override void Copy(NamedVariable source)
        {
            NamedVariable<T> v = source as NamedVariable<T>;
            if (v == null)
            {
                return;
            }

            base.Copy(source);
            value = v.value;
        }

        public override int CompareTo(object target)
        {
            NamedVariable<T> v = target as NamedVariable<T>;
            return CompareValue(Value, v != null ? v.Value : target);
        }

        public override string ToString()
        {
            return value == null ? "Null" : value.ToString();
        }

        public static implicit operator T(NamedVariable<T> variable)
        {
            return variable.Value;
        }

        object IValue.Value
        {
            get => Value;
            set => Value = (T) value;
        }
    }
}
