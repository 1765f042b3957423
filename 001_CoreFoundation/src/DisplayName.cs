/*
 * Declares attribute classes that only store their constructor arguments, for code that reads them
 * by reflection. Pair tags types such as Log and Profiler with a Lua key and name. ConditionalHide
 * differs by deriving from Unity's PropertyAttribute, the base Unity uses to pick a property
 * drawer, and holds one or two comparisons against a named field.
 */
using System;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// For UI of Unity Insperctor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field, Inherited = true)]
    public sealed class DisplayName : System.Attribute
    {
        /// <summary>
        /// Set only through the constructor; the private setter keeps the value fixed after the
        /// attribute is built.
        /// </summary>
        public string Name { get; private set; }
        public DisplayName(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// For UI of Unity Insperctor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field, Inherited = true)]
    public sealed class Flag : System.Attribute
    {
        public string Name { get; private set; }
        public Flag(string name)
        {
            Name = name;
        }
    }

    /// <summary>
    /// For UI of Unity Insperctor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field, Inherited = true)]
    public sealed class Flags : System.Attribute
    {
        public string[] Names { get; private set; }

        /// <summary>
        /// params lets the names be listed directly, and passing none gives an empty array.
        /// </summary>
        public Flags(params string[] names)
        {
            Names = names;
        }
    }

    /// <summary>
    /// For UI of Unity Insperctor
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field, Inherited = true)]
    public sealed class Pair : System.Attribute
    {
        /// <summary>
        /// Typed as object, so any attribute-legal constant, typeof or array argument fits; readers
        /// must cast the values back.
        /// </summary>
        public object Key { get; private set; }
        public object Value { get; private set; }

        public Pair(object key, object value)
        {
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// Carries no data; its presence on a field is the whole signal.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class OriginalDrawer : System.Attribute
    {

        public OriginalDrawer()
        {
        }

    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public class ConditionalHide : PropertyAttribute
    {
        //The name of the bool field that will be in control
        public string Name = string.Empty;

        //The value we are comparing to
        public object Value1 = null;
        //The comparison output
        public CompareMethod Function1 = CompareMethod.Equal;

        //A second value we can have
        public bool enable2 = false;
        /// <summary>
        /// The second comparison counts only when enable2 is true, and only the five-argument
        /// constructor sets that flag.
        /// </summary>
        public object Value2 = null;
        public CompareMethod Function2 = CompareMethod.Equal;

        /// <summary>
        /// Leaves Value1 null with the Equal comparison.
        /// </summary>
        public ConditionalHide(string fieldName)
        {
            Name = fieldName;
        }

        public ConditionalHide(string fieldName, object value)
        {
            Name = fieldName;
            Value1 = value;
        }

        public ConditionalHide(string fieldName, CompareMethod func, object value)
        {
            Name = fieldName;
            Value1 = value;
            Function1 = func;
        }

        public ConditionalHide(string fieldName, CompareMethod func1, object value1, CompareMethod func2, object value2)
        {
            Name = fieldName;
            Value1 = value1;
            Function1 = func1;

            enable2 = true;
            Value2 = value2;
            Function2 = func2;
        }
    }
}
