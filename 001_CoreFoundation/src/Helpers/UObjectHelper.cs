using UnityEngine;

namespace CoreFoundation.Helpers
{
    /// <summary>
    /// 引擎对象辅助，所有方法都可以传入空对象
    /// </summary>
    public static class UObjectHelper
    {
        public static void SetActive(GameObject gameObject, bool active)
        {
            if (gameObject != null)
            {
                gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Sets the active state of the component's GameObject.
        /// </summary>
        public static void SetActive(Component component, bool active)
        {
            if (component != null)
            {
                component.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Destroys exactly the given object at the end of the frame; for a component only the
        /// component goes, not its GameObject.
        /// </summary>
        public static void Destroy(this Object obj)
        {
            if (obj != null)
            {
                Object.Destroy(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                Object.DestroyImmediate(obj);
            }
        }

        /// <summary>
        /// 实例化预设并挂在parent下
        /// </summary>
        public static Object Clone(Object prefab, Transform parent)
        {
            if (prefab == null)
            {
                return null;
            }

            return Object.Instantiate(prefab, parent);
        }

        /// <summary>
        /// Puts child under parent and keeps its local position, rotation and scale.
        /// </summary>
        public static void AttachChild(Transform parent, Transform child)
        {
            if (child != null)
            {
                child.SetParent(parent, false);
            }
        }

        /// <summary>
        /// Depth-first search of root's descendants for the first one with the given name.
        /// </summary>
        public static Transform FindInChildren(Transform root, string name)
        {
            if (root == null)
            {
                return null;
            }

            for (int i = 0; i < root.childCount; i++)
            {
                Transform child = root.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }

                Transform found = FindInChildren(child, name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The transform of a Transform, GameObject or Component; null for anything else.
        /// </summary>
        public static Transform GetTransform(Object obj)
        {
            return To<Transform>(obj);
        }

        /// <summary>
        /// obj as T, or else obj's GameObject (obj being a GameObject or a component) or its T
        /// component; null when there is none.
        /// </summary>
        internal static T To<T>(Object obj) where T : class
        {
            if (obj == null)
            {
                return null;
            }

            T result = obj as T;
            if (result != null)
            {
                return result;
            }

            GameObject gameObject = obj as GameObject;
            if (gameObject == null)
            {
                Component component = obj as Component;
                gameObject = component != null ? component.gameObject : null;
            }

            if (gameObject == null)
            {
                return null;
            }

            result = gameObject as T;
            return result != null ? result : gameObject.GetComponent(typeof(T)) as T;
        }

        /// <summary>
        /// 重置局部位置、旋转和缩放
        /// </summary>
        public static void Normalize(GameObject gameObject)
        {
            if (gameObject != null)
            {
                gameObject.transform.localPosition = Vector3.zero;
                gameObject.transform.localRotation = Quaternion.identity;
                gameObject.transform.localScale = Vector3.one;
            }
        }

        /// <summary>
        /// Gives dst and all its descendants the layer of src.
        /// </summary>
        public static void SyncLayer(Transform src, Transform dst)
        {
            if (src == null || dst == null)
            {
                return;
            }

            SetLayer(dst, src.gameObject.layer);
        }

        private static void SetLayer(Transform transform, int layer)
        {
            transform.gameObject.layer = layer;
            for (int i = 0; i < transform.childCount; i++)
            {
                SetLayer(transform.GetChild(i), layer);
            }
        }
    }
}
