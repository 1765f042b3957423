/*
 * Attribute placed on finder classes to declare how many parameters they take and of which types,
 * as UOANVariableFinder and UOAChildFinder do.
 */
using System;

namespace CoreFoundation
{
    /// <summary>
    /// UObject agent editor parameter types
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class UOAFinderParamTypes : Attribute
    {
        public int ParamCount { get; private set; }

        public Type[] ParamTypes { get; private set; }

        public UOAFinderParamTypes(params Type[] paramTypes)
        {
            // -1 marks that no count was given, leaving only the type list.
            this.ParamCount = -1;
            this.ParamTypes = paramTypes;
        }

        public UOAFinderParamTypes(int paramCount, params Type[] paramTypes)
        {
            this.ParamCount = paramCount;
            this.ParamTypes = paramTypes;
        }
    }
}
