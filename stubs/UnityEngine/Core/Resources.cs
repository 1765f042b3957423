// Stand-in for the Unity engine's Resources, ResourceRequest, TextAsset and ScriptableObject (UnityEngine).
// Resources is a registry that the host fills (Resources.Register, stand-in only): the engine's packed
// resources folder can't be read here.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public static partial class Resources
    {
        private static readonly Dictionary<string, List<Object>> registry = new Dictionary<string, List<Object>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Stand-in only: makes an asset loadable under a resources path (without extension).</summary>
        public static void Register(string path, Object asset)
        {
            List<Object> list;
            if (!registry.TryGetValue(path, out list))
            {
                registry[path] = list = new List<Object>();
            }

            list.Add(asset);
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            List<Object> list;
            if (path != null && registry.TryGetValue(path, out list))
            {
                foreach (Object asset in list)
                {
                    if (asset && systemTypeInstance.IsInstanceOfType(asset))
                    {
                        return asset;
                    }
                }
            }

            return null;
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        /// <summary>Loads at the start of the next frame.</summary>
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            EngineLoop.NextFrame(() =>
            {
                request.asset = Load(path, type);
                request.Complete();
            });
            return request;
        }

        /// <summary>
        /// This stub does nothing here, unlike Unity, which unloads the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload)
        {
        }

        /// <summary>
        /// This stub completes at once and unloads nothing, unlike Unity, which unloads
        /// unreferenced assets asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation operation = new AsyncOperation();
            operation.Complete();
            return operation;
        }

        /// <summary>Every live object of the type: scene objects (inactive too), registered resources and assets.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in EngineLoop.FindSceneObjects(typeof(T), true))
            {
                found.Add((T)o);
            }

            foreach (Object o in EngineLoop.LiveAssets())
            {
                if (o is T && !found.Contains((T)o))
                {
                    found.Add((T)o);
                }
            }

            return found.ToArray();
        }

        internal static void Reset()
        {
            registry.Clear();
        }
    }

    public partial class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public partial class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text ?? string.Empty))
        {
        }

        /// <summary>Stand-in only: a text asset over raw bytes, as the engine imports a binary file.</summary>
        public TextAsset(byte[] bytes)
        {
            this.data = bytes ?? new byte[0];
        }

        public string text
        {
            get { return Encoding.UTF8.GetString(this.data); }
        }

        public byte[] bytes
        {
            get { return this.data; }
        }

        public override string ToString()
        {
            return this.text;
        }
    }

    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            ObjectCloner.FillSerializedDefaults(instance);
            CallMessage(instance, "Awake");
            CallMessage(instance, "OnEnable");
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        private static void CallMessage(ScriptableObject target, string name)
        {
            System.Reflection.MethodInfo method = EngineLoop.FindMethod(target.GetType(), name, 0);
            if (method != null)
            {
                method.Invoke(target, null);
            }
        }
    }
}
