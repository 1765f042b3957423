// Stand-in only (no such type in the Unity engine): plays the engine's player loop for a host program or a test.
// Per frame it starts new behaviours (Start before their first Update), runs FixedUpdate, Update, Invoke timers,
// coroutines, LateUpdate, the canvas update (Canvas.willRenderCanvases), the cameras and the IMGUI pass (OnGUI),
// destroys what was destroyed, and advances Time. It also keeps the engine's registry of live objects and sends the
// engine's messages by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Plays the engine's frame as one fixed sequence that runs each pass exactly once, which
    /// differs from Unity in the places noted below. Messages are called by reflection. An
    /// exception thrown by a message, a coroutine or a queued action is added to Exceptions and
    /// logged, and the rest of the frame still runs.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<WeakReference<Object>> assets = new List<WeakReference<Object>>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<InvokeCall> invokes = new List<InvokeCall>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static readonly List<Action> nextFrameActions = new List<Action>();
        private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
        private static bool quitRequested;

        /// <summary>Exceptions that engine messages and coroutines threw (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        /// <summary>True once Application.Quit was handled: OnApplicationQuit sent and every object destroyed.</summary>
        public static bool HasQuit { get; private set; }

        static EngineLoop()
        {
            LoadScriptAssemblies();
        }

        /// <summary>
        /// The engine loads every script assembly of the game at start, so code found by reflection is there
        /// from the first frame: here, each assembly beside the host that references the engine.
        /// </summary>
        private static void LoadScriptAssemblies()
        {
            foreach (string file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                try
                {
                    using (System.IO.FileStream stream = System.IO.File.OpenRead(file))
                    using (System.Reflection.PortableExecutable.PEReader pe = new System.Reflection.PortableExecutable.PEReader(stream))
                    {
                        if (!pe.HasMetadata)
                        {
                            continue;
                        }

                        System.Reflection.Metadata.MetadataReader reader = System.Reflection.Metadata.PEReaderExtensions.GetMetadataReader(pe);
                        foreach (System.Reflection.Metadata.AssemblyReferenceHandle handle in reader.AssemblyReferences)
                        {
                            if (reader.GetString(reader.GetAssemblyReference(handle).Name) == "UnityEngine")
                            {
                                Assembly.Load(AssemblyName.GetAssemblyName(file));
                                break;
                            }
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                }
            }
        }

        /// <summary>Destroys every object and clears scenes, Time, Input, PlayerPrefs and Resources.</summary>
        public static void Reset()
        {
            foreach (GameObject root in SceneManager.AllRoots())
            {
                if (!Object.IsNull(root))
                {
                    DestroyNow(root);
                }
            }

            components.Clear();
            assets.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            nextFrameActions.Clear();
            Exceptions.Clear();
            Graphics.calls.Clear();
            quitRequested = false;
            HasQuit = false;
            Time.Reset();
            Input.Reset();
            GUI.Reset();
            PlayerPrefs.DeleteAll();
            Resources.Reset();
            Application.Reset();
            SceneManager.Reset();
        }

        /// <summary>Plays one frame of dt seconds.</summary>
        public static void Frame(float dt = 1f / 30f)
        {
            Time.BeginFrame(dt);
            Action[] actions = nextFrameActions.ToArray();
            nextFrameActions.Clear();
            foreach (Action action in actions)
            {
                Run(action);
            }

            foreach (MonoBehaviour mb in Behaviours())
            {
                if (!mb.started && mb.isActiveAndEnabled && mb.enableCalled)
                {
                    mb.started = true;
                    object result = CallMessage(mb, "Start", null);
                    if (result is IEnumerator && mb.isActiveAndEnabled)
                    {
                        StartCoroutine(mb, (IEnumerator)result);
                    }
                }
            }

            // FixedUpdate runs exactly once per Frame call, whatever dt is. Unity runs it zero or
            // more times per frame, once for each fixed timestep that fits into the elapsed time,
            // so a dt longer than the fixed timestep gives fewer physics steps here than in Unity.
            CallUpdate("FixedUpdate");
            CallUpdate("Update");
            foreach (InvokeCall call in invokes.ToArray())
            {
                if (call.time <= Time.time && invokes.Remove(call) && !Object.IsNull(call.target))
                {
                    CallMessage(call.target, call.method, null);
                }
            }

            foreach (Coroutine routine in coroutines.ToArray())
            {
                if (!routine.finished && !routine.Step())
                {
                    routine.finished = true;
                }
            }

            coroutines.RemoveAll(c => c.finished);
            CallUpdate("LateUpdate");
            Run(Canvas.SendWillRenderCanvases);
            foreach (Camera camera in Camera.allCameras)
            {
                camera.Render();
            }

            GUI.BeginPass();
            // OnGUI is called once per frame here. Unity calls it at least twice per frame, once
            // for the layout event and once for the repaint event, and again for each input event.
            CallUpdate("OnGUI");

            // Destroy takes effect only here, after the cameras have rendered and OnGUI has run.
            // Unity destroys objects after the Update loop but before rendering, so in this stub a
            // destroyed object is still present for Camera.Render and OnGUI in the frame it was
            // destroyed. With a zero delay, the due time equals Time.time, so the object goes in
            // the same frame.
            foreach (KeyValuePair<Object, float> pending in pendingDestroys.ToArray())
            {
                if (pending.Value <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    DestroyNow(pending.Key);
                }
            }

            if (quitRequested && !HasQuit)
            {
                foreach (MonoBehaviour mb in Behaviours())
                {
                    CallMessage(mb, "OnApplicationQuit", null);
                }

                foreach (GameObject root in SceneManager.AllRoots())
                {
                    DestroyNow(root);
                }

                HasQuit = true;
            }

            Input.EndFrame();
            Time.EndFrame();
        }

        public static void Frames(int count, float dt = 1f / 30f)
        {
            for (int i = 0; i < count; i++)
            {
                Frame(dt);
            }
        }

        /// <summary>Plays frames until the condition holds; false if it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 1000, float dt = 1f / 30f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }

                Frame(dt);
            }

            return condition();
        }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour, as the engine does when the app is paused.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.isActiveAndEnabled)
                {
                    CallMessage(mb, "OnApplicationPause", paused);
                }
            }
        }

        internal static void RequestQuit()
        {
            quitRequested = true;
        }

        /// <summary>Runs an action at the start of the next frame (the engine's asynchronous work completes there).</summary>
        internal static void NextFrame(Action action)
        {
            nextFrameActions.Add(action);
        }

        internal static void Track(Object obj)
        {
            if (obj is Component)
            {
                components.Add((Component)obj);
            }
            else if (!(obj is GameObject))
            {
                assets.RemoveAll(w => !w.TryGetTarget(out Object o));
                assets.Add(new WeakReference<Object>(obj));
            }
        }

        internal static IEnumerable<Object> LiveAssets()
        {
            foreach (WeakReference<Object> weak in assets.ToArray())
            {
                if (weak.TryGetTarget(out Object o) && !o.destroyed)
                {
                    yield return o;
                }
            }
        }

        internal static SceneData TargetScene()
        {
            return SceneManager.TargetScene();
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.destroyed && mb.attachedGameObject != null)
                {
                    yield return mb;
                }
            }
        }

        private static void CallUpdate(string message)
        {
            foreach (MonoBehaviour mb in Behaviours())
            {
                if (mb.started && mb.isActiveAndEnabled)
                {
                    MethodInfo method = FindMethod(mb.GetType(), message, 0);
                    if (method != null && method.ReturnType == typeof(void))
                    {
                        CallMessage(mb, message, null);
                    }
                }
            }
        }

        internal static List<Object> FindSceneObjects(Type type, bool includeInactive)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject root in SceneManager.AllRoots())
            {
                if (typeof(GameObject).IsAssignableFrom(type))
                {
                    CollectGameObjects(root.transform, includeInactive, found);
                }
                else
                {
                    List<Component> list = new List<Component>();
                    CollectInChildren(root, type, includeInactive, list);
                    found.AddRange(list);
                }
            }

            return found;
        }

        private static void CollectGameObjects(Transform t, bool includeInactive, List<Object> found)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
            {
                return;
            }

            found.Add(t.gameObject);
            foreach (Transform child in t.children)
            {
                CollectGameObjects(child, includeInactive, found);
            }
        }

        internal static void CollectInChildren(GameObject go, Type type, bool includeInactive, List<Component> found)
        {
            if (Object.IsNull(go) || (!includeInactive && !go.activeInHierarchy))
            {
                return;
            }

            go.CollectComponents(type, found);
            foreach (Transform child in go.transform.children.ToArray())
            {
                CollectInChildren(child.gameObject, type, includeInactive, found);
            }
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }

            if (typeof(Transform).IsAssignableFrom(type) && go.transformComponent != null)
            {
                return ReplaceTransform(go, type);
            }

            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (required != null && go.GetComponent(required) == null)
                    {
                        go.AddComponent(required);
                    }
                }
            }

            Component c = (Component)Activator.CreateInstance(type, true);
            c.attachedGameObject = go;
            ObjectCloner.FillSerializedDefaults(c);
            go.components.Add(c);
            if (c is Transform)
            {
                go.transformComponent = (Transform)c;
            }

            if (go.activeInHierarchy)
            {
                Activate(c);
            }

            return c;
        }

        private static Transform ReplaceTransform(GameObject go, Type type)
        {
            Transform old = go.transformComponent;
            if (type.IsInstanceOfType(old))
            {
                return old;
            }

            Transform t = (Transform)Activator.CreateInstance(type, true);
            t.attachedGameObject = go;
            t.localPosition = old.localPosition;
            t.localRotation = old.localRotation;
            t.localScale = old.localScale;
            t.parentTransform = old.parentTransform;
            if (old.parentTransform != null)
            {
                List<Transform> siblings = old.parentTransform.children;
                siblings[siblings.IndexOf(old)] = t;
            }

            foreach (Transform child in old.children)
            {
                child.parentTransform = t;
                t.children.Add(child);
            }

            go.components[go.components.IndexOf(old)] = t;
            go.transformComponent = t;
            old.destroyed = true;
            components.Remove(old);
            return t;
        }

        internal static void Activate(Component c)
        {
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour)
                {
                    CallMessage(c, "Awake", null);
                }
            }

            Behaviour b = c as Behaviour;
            if (b != null && b.enabled && !b.enableCalled && b.gameObject.activeInHierarchy && !b.destroyed)
            {
                Enable(b);
            }
        }

        internal static void Enable(Behaviour b)
        {
            b.enableCalled = true;
            if (b is MonoBehaviour)
            {
                CallMessage(b, "OnEnable", null);
            }
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.enableCalled)
            {
                return;
            }

            b.enableCalled = false;
            if (b is MonoBehaviour)
            {
                CallMessage(b, "OnDisable", null);
            }
        }

        internal static void HierarchyActivityChanged(GameObject go, bool active)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c.destroyed)
                {
                    continue;
                }

                if (active)
                {
                    Activate(c);
                }
                else if (c is Behaviour)
                {
                    Disable((Behaviour)c);
                    if (c is MonoBehaviour)
                    {
                        StopCoroutines((MonoBehaviour)c, null, null);
                    }
                }
            }

            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf)
                {
                    HierarchyActivityChanged(child.gameObject, active);
                }
            }
        }

        internal static void DestroyLater(Object obj, float delay)
        {
            if (obj.destroyPending && delay <= 0f)
            {
                return;
            }

            obj.destroyPending = true;
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }

            GameObject go = obj as GameObject;
            if (go != null)
            {
                if (go.activeInHierarchy)
                {
                    HierarchyActivityChanged(go, false);
                }

                SendOnDestroy(go);
                DestroyHierarchy(go);
                return;
            }

            Component component = obj as Component;
            if (component != null)
            {
                if (component is Transform && !component.gameObject.destroyed)
                {
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }

                if (component is Behaviour)
                {
                    Disable((Behaviour)component);
                }

                if (component is MonoBehaviour)
                {
                    SendOnDestroy((MonoBehaviour)component);
                }

                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }

            obj.destroyed = true;
            obj.OnDestroyObject();
        }

        /// <summary>OnDestroy for the whole hierarchy first, so that each still finds its siblings.</summary>
        private static void SendOnDestroy(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour)
                {
                    SendOnDestroy((MonoBehaviour)c);
                }
            }

            foreach (Transform child in go.transform.children.ToArray())
            {
                SendOnDestroy(child.gameObject);
            }
        }

        private static void SendOnDestroy(MonoBehaviour mb)
        {
            StopCoroutines(mb, null, null);
            CancelInvoke(mb, null);
            if (mb.awoken && !mb.destroyed)
            {
                mb.awoken = false;
                CallMessage(mb, "OnDestroy", null);
            }
        }

        private static void DestroyHierarchy(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }

            foreach (Transform child in go.transform.children.ToArray())
            {
                DestroyHierarchy(child.gameObject);
            }

            foreach (Component c in go.components.ToArray())
            {
                DestroyComponent(c);
            }

            Transform parent = go.transform.parentTransform;
            if (parent != null)
            {
                parent.children.Remove(go.transform);
            }
            else if (go.sceneData != null)
            {
                go.sceneData.roots.Remove(go);
            }

            go.destroyed = true;
            go.OnDestroyObject();
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed)
            {
                return;
            }

            c.destroyed = true;
            components.Remove(c);
            c.OnDestroyObject();
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            coroutines.Add(coroutine);
            if (!coroutine.Step())
            {
                coroutine.finished = true;
                coroutines.Remove(coroutine);
            }

            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine, Coroutine coroutine)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner && (routine == null || c.root == routine) && (coroutine == null || c == coroutine))
                {
                    c.finished = true;
                }
            }
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay)
        {
            invokes.Add(new InvokeCall { target = target, method = method, time = Time.time + delay });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            invokes.RemoveAll(i => i.target == target && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return invokes.Exists(i => i.target == target && i.method == method);
        }

        /// <summary>Calls the method on every MonoBehaviour of the object; true if one had it.</summary>
        internal static bool SendMessage(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour && !c.destroyed)
                {
                    MethodInfo method = FindMethod(c.GetType(), methodName, value == null ? -1 : 1)
                        ?? (value == null ? null : FindMethod(c.GetType(), methodName, 0));
                    if (method != null)
                    {
                        received = true;
                        Invoke(c, method, method.GetParameters().Length == 1 ? new[] { value } : null);
                    }
                }
            }

            return received;
        }

        internal static object CallMessage(Component target, string name, object arg)
        {
            MethodInfo method = FindMethod(target.GetType(), name, arg == null ? 0 : 1);
            return method == null ? null : Invoke(target, method, arg == null ? null : new[] { arg });
        }

        private static object Invoke(Component target, MethodInfo method, object[] args)
        {
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        internal static void Report(Exception e)
        {
            Exceptions.Add(e);
            Debug.LogException(e);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        /// <summary>
        /// Finds an instance method by name through the class chain (private and inherited too). parameters: 0 or 1
        /// for that count, -1 for either (a method without parameters first).
        /// </summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameters;
            MethodInfo found;
            if (methodCache.TryGetValue(key, out found))
            {
                return found;
            }

            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    int count = m.GetParameters().Length;
                    if (m.Name == name && !m.IsGenericMethodDefinition && (count == parameters || (parameters == -1 && count <= 1)))
                    {
                        if (found == null || count < found.GetParameters().Length)
                        {
                            found = m;
                        }
                    }
                }
            }

            methodCache[key] = found;
            return found;
        }

        private sealed class InvokeCall
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }
    }
}
