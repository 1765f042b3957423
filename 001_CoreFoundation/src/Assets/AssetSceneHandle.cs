/*
 * Yieldable handle for a scene operation that carries only the scene name, which is set at
 * construction and read through the overridable Name.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoreFoundation.Assets
{
    public class AssetSceneHandle : YieldHandle
    {
        public virtual string Name
        {
            get { return name; }
        }

        private string name = string.Empty;

        internal AssetSceneHandle(string name)
        {
            this.name = name;
        }
    }
}
