/*
 * Attribute placed on fields to record a Type and an optional category string.
 */
using System;

namespace CoreFoundation
{
    /// <summary>
    /// UObject agent finder override you information
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public sealed class UOAType : Attribute
    {
        public string Category { get; private set; }

        public Type Type { get; private set; }

        public UOAType(Type type)
        {
            this.Type = type;
            // A category left unset is stored as an empty string rather than null.
            this.Category = string.Empty;
        }

        public UOAType(Type type, string category)
        {
            this.Type = type;
            this.Category = category;
        }
    }
}
