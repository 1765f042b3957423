/*
 * Holds one asset load's name, its optional requested type and, once completed, the loaded asset,
 * as a YieldHandle that callers can wait on. The type stays null when none is given.
 */
using System;
using UnityEngine;

namespace CoreFoundation.Assets
{
    public class AssetHandle : YieldHandle
    {
        public virtual string Name
        {
            get
            {
                return name;
            }
        }

        public virtual Type Type
        {
            get
            {
                return type;
            }
        }

        public virtual UnityEngine.Object Asset
        {
            get
            {
                return asset;
            }
        }

        string name = string.Empty;
        UnityEngine.Object asset = null;
        Type type = null;

        internal AssetHandle(string name)
        {
            this.name = name;
            this.type = null;
        }

        internal AssetHandle(string name, Type type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// Only the first completion argument is kept. A missing argument leaves the asset
        /// unchanged, and a value that is not a UnityEngine.Object sets it to null.
        /// </summary>
        protected override void OnCompleted(params object[] args)
        {
            if (args != null && args.Length != 0)
            {
                asset = args[0] as UnityEngine.Object;
            }
        }
    }
}
