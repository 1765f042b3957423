// Stand-in for the Unity engine's Object (UnityEngine): the base of every engine object, with the engine's
// null (a destroyed object equals null), instance ids, Destroy at the frame's end and Instantiate as a deep clone.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public partial class Object
    {
        private static int nextInstanceId = 0;

        private int instanceId;
        private string objectName = string.Empty;
        internal bool destroyed;
        internal bool destroyPending;

        public Object()
        {
            this.instanceId = ++nextInstanceId;
            EngineLoop.Track(this);
        }

        /// <summary>Gives a copied object its own instance id and registers it as the engine does a new object.</summary>
        internal void Renew()
        {
            this.instanceId = ++nextInstanceId;
            this.destroyed = false;
            this.destroyPending = false;
            EngineLoop.Track(this);
        }

        /// <summary>The object's name; a component's name is its GameObject's.</summary>
        public string name
        {
            get
            {
                Component c = this as Component;
                return c != null && (object)c.attachedGameObject != null ? c.attachedGameObject.name : this.objectName;
            }
            set
            {
                Component c = this as Component;
                if (c != null && (object)c.attachedGameObject != null)
                {
                    c.attachedGameObject.name = value;
                }
                else
                {
                    this.objectName = value ?? string.Empty;
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return this.instanceId;
        }

        /// <summary>Called once when the object is destroyed; areas of the stand-in hook their clean-up here.</summary>
        protected internal virtual void OnDestroyObject()
        {
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }

            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }

            return this == o;
        }

        public override int GetHashCode()
        {
            return this.instanceId;
        }

        public override string ToString()
        {
            return this.name + " (" + this.GetType().FullName + ")";
        }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }

            EngineLoop.DestroyLater(obj, t);
        }

        public static void DestroyObject(Object obj)
        {
            Destroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsNull(obj))
            {
                return;
            }

            EngineLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }

            if (go != null)
            {
                SceneManagement.SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
            }
        }

        public static Object Instantiate(Object original)
        {
            return Instantiate(original, null, false);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            if (IsNull(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            return ObjectCloner.Clone(original, parent, instantiateInWorldSpace);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object clone = Instantiate(original, null, false);
            Transform t = ObjectCloner.TransformOf(clone);
            if (t != null)
            {
                t.position = position;
                t.rotation = rotation;
            }

            return clone;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Active scene objects of the type; the array's element type is the asked type.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = EngineLoop.FindSceneObjects(type, false);
            Array array = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                array.SetValue(found[i], i);
            }

            return (Object[])array;
        }

    }
}
