// Stand-in for the Unity engine's GameObject (UnityEngine): a named node that holds components, with a real
// hierarchy (through its Transform), activation with OnEnable/OnDisable, component lookup and messages.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed partial class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformComponent;
        internal SceneData sceneData;
        internal bool activeSelfFlag = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            this.sceneData = EngineLoop.TargetScene();
            this.AddComponent(typeof(Transform));
            if (this.sceneData != null)
            {
                this.sceneData.roots.Add(this);
            }
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                this.AddComponent(type);
            }
        }

        public Transform transform
        {
            get { return this.transformComponent; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return this.activeSelfFlag; }
        }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = this.transformComponent != null ? this.transformComponent.parent : null;
                return this.activeSelfFlag && !this.destroyed && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active
        {
            get { return this.activeInHierarchy; }
            set { this.SetActive(value); }
        }

        /// <summary>
        /// Any int is stored here. Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string can be set here. Unity throws an exception when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public bool isStatic { get; set; }

        public Scene scene
        {
            get
            {
                GameObject root = this.transformComponent != null ? this.transformComponent.root.gameObject : this;
                return new Scene(root.sceneData);
            }
        }

        public void SetActive(bool value)
        {
            if (this.activeSelfFlag == value || this.destroyed)
            {
                return;
            }

            bool wasActive = this.activeInHierarchy;
            this.activeSelfFlag = value;
            bool isActive = this.activeInHierarchy;
            if (wasActive != isActive)
            {
                EngineLoop.HierarchyActivityChanged(this, isActive);
            }
        }

        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        public Component AddComponent(Type componentType)
        {
            return EngineLoop.AddComponent(this, componentType);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)this.AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in this.components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }

            return null;
        }

        public T GetComponent<T>()
        {
            return (T)(object)this.GetComponent(typeof(T));
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            this.GetComponents(found);
            return found.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in this.components)
            {
                if (!c.destroyed && c is T)
                {
                    results.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return this.GetComponentInChildren<T>(false);
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            this.GetComponentsInChildren(includeInactive, found);
            return found.Count > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return this.GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            this.GetComponentsInChildren(includeInactive, found);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results)
        {
            this.GetComponentsInChildren(false, results);
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            List<Component> found = new List<Component>();
            EngineLoop.CollectInChildren(this, typeof(T), includeInactive, found);
            results.Clear();
            foreach (Component c in found)
            {
                results.Add((T)(object)c);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = this.transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy)
                {
                    T c = t.gameObject.GetComponent<T>();
                    if (c != null)
                    {
                        return c;
                    }
                }
            }

            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            this.GetComponentsInParent(includeInactive, found);
            return found.ToArray();
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (Transform t = this.transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    foreach (Component c in t.gameObject.components)
                    {
                        if (!c.destroyed && c is T)
                        {
                            results.Add((T)(object)c);
                        }
                    }
                }
            }
        }

        internal void CollectComponents(Type type, List<Component> found)
        {
            foreach (Component c in this.components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c))
                {
                    found.Add(c);
                }
            }
        }

        public void SendMessage(string methodName)
        {
            this.SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value)
        {
            this.SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            this.SendMessage(methodName, null, options);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!EngineLoop.SendMessage(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        public void BroadcastMessage(string methodName)
        {
            this.BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, object parameter)
        {
            this.BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver);
        }

        public void BroadcastMessage(string methodName, SendMessageOptions options)
        {
            this.BroadcastMessage(methodName, null, options);
        }

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = false;
            List<Component> all = new List<Component>();
            EngineLoop.CollectInChildren(this, typeof(MonoBehaviour), false, all);
            HashSet<GameObject> visited = new HashSet<GameObject>();
            foreach (Component c in all)
            {
                if (visited.Add(c.gameObject))
                {
                    received |= EngineLoop.SendMessage(c.gameObject, methodName, parameter);
                }
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        /// <summary>Finds an active object by name, or by a path from a root ("Root/Child").</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            string rootName = slash < 0 ? path : path.Substring(0, slash);
            foreach (GameObject root in SceneManager.AllRoots())
            {
                if (!root.activeInHierarchy)
                {
                    continue;
                }

                if (slash < 0)
                {
                    GameObject found = FindActiveByName(root.transform, rootName);
                    if (found != null)
                    {
                        return found;
                    }
                }
                else if (root.name == rootName)
                {
                    Transform child = root.transform.Find(path.Substring(slash + 1));
                    if (child != null && child.gameObject.activeInHierarchy)
                    {
                        return child.gameObject;
                    }
                }
            }

            return null;
        }

        private static GameObject FindActiveByName(Transform t, string name)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return null;
            }

            if (t.name == name)
            {
                return t.gameObject;
            }

            for (int i = 0; i < t.childCount; i++)
            {
                GameObject found = FindActiveByName(t.GetChild(i), name);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>The engine's default material, which every primitive shares.</summary>
        private static Material defaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            // The mesh is empty. Unity gives each primitive a mesh that has the shape's vertices
            // and triangles.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            if (defaultMaterial == null)
            {
                defaultMaterial = new Material(Shader.Find("Standard"));
            }

            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            // Only the sphere gets a collider here. Unity gives a Cube a BoxCollider, a Capsule or
            // Cylinder a CapsuleCollider, and a Plane or Quad a MeshCollider, so other primitives
            // here have no collider at all.
            if (type == PrimitiveType.Sphere)
            {
                go.AddComponent<SphereCollider>();
            }

            return go;
        }
    }
}
