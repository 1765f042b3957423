/*
 * Finders that produce a UnityEngine.Object from an array of NValue parameters for UObjectAgent.
 * UOANVariableFinder returns the object held by its first parameter without caching, while
 * UOAGenericFinder keeps the first non-null result of its subclass's Get until Refresh clears it.
 * UOAChildFinder builds on that cache to look up a Transform by name, either under a given parent
 * or across the scene.
 */
using System;

using UnityEngine;
using CoreFoundation.Variables;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    [UOAFinderSettings("Named Variable")]
    [UOAFinderParamTypes(1, typeof(Transform))]
    public class UOANVariableFinder : IUObjectAgentFinder
    {
        /// <summary>
        /// Returns null for an empty parameter array or a null first parameter, and reads nothing
        /// past the first entry.
        /// </summary>
        public UnityEngine.Object Find(NValue[] parameters)
        {
            if(parameters.Length < 1)
            {
                return null;
            }

            var v = parameters[0];
            if(v == null)
            {
                return null;
            }

            return v.ObjectValue;
        }

        /// <summary>
        /// Nothing is cached here, so there is nothing to clear.
        /// </summary>
        public void Refresh()
        {
        }
    }

    public abstract class UOAGenericFinder : IUObjectAgentFinder
    {
        private UnityEngine.Object resultCache = null;

        public void Refresh()
        {
            this.resultCache = null;
        }

        /// <summary>
        /// A null result is not stored, so Get runs again on the next call until it finds
        /// something.
        /// </summary>
        public virtual UnityEngine.Object Find(NValue[] parameters)
        {
            if (this.resultCache != null)
            {
                return this.resultCache;
            }

            this.resultCache = this.Get(parameters);
            return this.resultCache;
        }

        protected abstract UnityEngine.Object Get(NValue[] parameters);
    }

    [UOAFinderSettings("Child Finder")]
    [UOAFinderParamTypes(2, typeof(Transform), typeof(string))]
    public class UOAChildFinder : UOAGenericFinder
    {
        protected override UnityEngine.Object Get(NValue[] parameters)
        {
            // Any count other than exactly two logs an error and gives null; that null is not
            // cached.
            if (parameters.Length != 2)
            {
                Log.Error("UOAChildFinder request 2 parameter.");
                return null;
            }

            var p0 = parameters[0];
            var p1 = parameters[1];

            // Without a parent transform the search falls back to the whole scene by name; either
            // way the result is a Transform.
            Transform t = p0.ObjectValue as Transform;
            if (t == null)
            {
                GameObject go = GameObject.Find(p1.StringValue);
                return go != null ? go.transform : null;
            }

            // Transform.Find searches this parent's children by name or slash-separated path, not
            // the whole scene.
            return t.Find(p1.StringValue);
        }
    }
}
