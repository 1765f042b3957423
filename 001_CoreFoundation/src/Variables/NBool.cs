/*
 * Stores a boolean variable that either holds its own value or reads and writes through a linked
 * NBool, depending on the sign of id.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Variables
{
    [Serializable]
    public class NBool : NamedVariable, IValue<bool>, IValue
    {
        [SerializeField] private bool value = false;

        public bool Value
        {
            get
            {
                // Negative id uses the local field and positive id goes to the linked variable.
                // Zero id reads false, and the setter ignores writes.
                if (id < 0)
                {
                    return value;
                }
                else if (id > 0)
                {
                    NamedVariable linkedVariable = GetLinkedVariable();
                    if (linkedVariable != null)
                    {
                        NBool n = linkedVariable as NBool;
                        if (n != null)
                        {
                            // Reads the linked NBool's field directly, so only one link is
                            // followed; a missing or non-NBool link reads false.
                            return n.value;
                        }
                    }

                    return false;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (id > 0)
                {
                    NamedVariable linkedVariable = GetLinkedVariable();
                    if (linkedVariable != null)
                    {
                        NBool n = linkedVariable as NBool;
                        if (n != null)
                        {
                            n.value = value;
                        }
                    }
                }
                else if (id != 0)
                {
                    this.value = value;
                }
            }
        }

        public override NamedVariableType Type => NamedVariableType.Bool;

        public override Type ValueType => typeof(bool);

        public NBool()
        {
        }

        public NBool(bool value)
        {
            this.value = value;
        }

        public NBool(NBool source) : base(source)
        {
        }

        public override NamedVariable Clone()
        {
            return new NBool(this);
        }

        /// <summary>
        /// Sources that are not NBool are ignored; base state is copied before the value.
        /// </summary>
        public override void Copy(NamedVariable source)
        {
            NBool b = source as NBool;
            if (b == null)
            {
                return;
            }

            base.Copy(source);
            value = b.value;
        }

        /// <summary>
        /// Compares against another NBool or a boxed bool, with false ordered before true. Anything
        /// else, including null, gives Int32.MinValue.
        /// </summary>
        public override int CompareTo(object target)
        {
            if (target == null)
            {
                return Int32.MinValue;
            }

            NBool b = target as NBool;
            if (b != null)
            {
                return Value.CompareTo(b.Value);
            }

            if (target.GetType() == typeof(bool))
            {
                return Value.CompareTo((bool) target);
            }

            return Int32.MinValue;
        }

        public override string ToString()
        {
            return value.ToString();
        }

        /// <summary>
        /// A null NBool throws NullReferenceException.
        /// </summary>
        public static implicit operator bool(NBool value)
        {
            return value.Value;
        }

        object IValue.Value
        {
            get => Value;
            set => Value = (bool) value;
        }
    }
}
