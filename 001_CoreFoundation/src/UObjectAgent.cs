/*
 * Serializable reference to a UnityEngine.Object that is either stored directly or produced on
 * demand by a finder named by its full type name. A static map built once from every subtype of
 * IUObjectAgentFinder turns that saved name into a type, and GetFinder creates and caches the
 * finder instance, rebuilding it in the editor when the saved name changes. Object reads go
 * through the finder with the stored NValue parameters when one resolves and fall back to the
 * direct object otherwise.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using CoreFoundation.Variables;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    [Serializable]
    public class UObjectAgent
    {
        /// <summary>
        /// Maps each finder type's full name to its type; filled once by the static constructor.
        /// </summary>
        private static Dictionary<string, Type> finderTypeDict = null;

        [SerializeField]
        private UnityEngine.Object uObject = null;
        /// <summary>
        /// Only the finder's full type name is serialized; the instance itself is rebuilt from it
        /// on demand.
        /// </summary>
        [SerializeField, HideInInspector]
        private string finderName = string.Empty;
        [SerializeField]
        private NValue[] parameters = new NValue[0];

        private IUObjectAgentFinder finderCache = null;

        /// <summary>
        /// The name finderCache was built from, compared with finderName to notice an inspector
        /// edit.
        /// </summary>
        private string lastFinderName = null;

        public UObjectAgent()
        {
        }

        public UObjectAgent(UnityEngine.Object uObject)
        {
            this.uObject = uObject;
            this.finderCache = null;
            this.finderName = string.Empty;
            // parameters is left null here, unlike the field's empty default.
            this.parameters = null;
        }
        
        public UObjectAgent(IUObjectAgentFinder finder, params NValue[] parameters)
        {
            this.uObject = null;
            this.finderCache = finder;
            this.parameters = parameters;
            // With a null finder the name keeps its empty default, so HasFinder is false.
            if (finder != null)
            {
                this.finderName = finder.GetType().FullName;
                this.lastFinderName = this.finderName;
            }
        }

        static UObjectAgent()
        {
            UObjectAgent.finderTypeDict = null;

            UObjectAgent.finderTypeDict = new Dictionary<string, Type>();

            // Keys are full type names, so two finder types sharing a full name would make
            // Dictionary.Add throw here.
            var types = ReflectHelper.GetAllSubTypes(typeof(IUObjectAgentFinder));
            foreach (var type in types)
            {
                UObjectAgent.finderTypeDict.Add(type.FullName, type);
            }
        }

        #region Normal
private IUObjectAgentFinder GetFinder()
        {
            // Only in the editor: if the saved name was edited since the cache was built, the
            // stale finder is dropped and rebuilt below.
            if(this.finderCache != null && UnityEngine.Application.isEditor)
            {
                if(this.lastFinderName != this.finderName)
                {
                    this.finderCache = null;
                }
            }

            if (this.finderCache == null)
            {
                // An empty name, an unknown name or a failed creation gives null, and Find then
                // falls back to the directly stored object.
                if (string.IsNullOrEmpty(this.finderName))
                {
                    return null;
                }

                Type finderType = null;
                if (!UObjectAgent.finderTypeDict.TryGetValue(this.finderName, out finderType))
                {
                    return null;
                }

                if (finderType == null)
                {
                    return null;
                }

                this.finderCache = ReflectHelper.Create(finderType) as IUObjectAgentFinder;
                this.lastFinderName = finderName;
            }

            return this.finderCache;
        }

        /// <summary>
        /// Only forwards to a finder that has already been built; it does not create one.
        /// </summary>
        public void Refresh()
        {
            if (this.finderCache != null)
            {
                this.finderCache.Refresh();
            }
        }

        /// <summary>
        /// Example: a UOAChildFinder with parameters (parent Transform, "Hand") returns that child,
        /// while an agent with no resolvable finder returns uObject.
        /// </summary>
        private UnityEngine.Object Find()
        {
            var finder = this.GetFinder();
            if (finder == null)
            {
                return this.uObject;
            }

            return finder.Find(this.parameters);
        }
        #endregion

        #region Public
        public UnityEngine.Object Object
        {
            get
            {
                return this.Find();
            }
            // Only the direct object is stored, so while a finder resolves, reads keep returning
            // the finder's result instead of this value.
            set
            {
                this.uObject = value;
            }
        }
        
        public IUObjectAgentFinder Finder
        {
            get
            {
                return this.GetFinder();
            }
            // The cache, the name and the last name are set together so that GetFinder does not
            // rebuild the finder from the name.
            set
            {
                if (value != null)
                {
                    this.finderName = value.GetType().FullName;
                }
                else
                {
                    this.finderName = string.Empty;
                }
                this.finderCache = value;
                this.lastFinderName = this.finderName;
            }
        }

        public NValue[] Parameters
        {
            get
            {
                return this.parameters;
            }
            set
            {
                this.parameters = value;
            }
        }

        /// <summary>
        /// Checks only that a name is stored, not that it maps to a finder type.
        /// </summary>
        public bool HasFinder
        {
            get
            {
                return !string.IsNullOrEmpty(this.finderName);
            }
        }

        /// <summary>
        /// The object as T, or the T component of a GameObject or of a component's GameObject.
        /// </summary>
        public T To<T>() where T : class
        {
            // Resolves Object first, so any finder is consulted before the conversion.
            return UObjectHelper.To<T>(this.Object);
        }
        #endregion
    }
}
