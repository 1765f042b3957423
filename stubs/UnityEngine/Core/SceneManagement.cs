// Stand-in for the Unity engine's scene management (UnityEngine.SceneManagement): scenes in memory. Engine scene
// files are not read: the host registers what a scene holds with SceneManager.Register (stand-in only), and that
// build runs when the scene loads, its new objects going to that scene.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal sealed class SceneData
    {
        private static int nextHandle = 0;

        public readonly int handle = ++nextHandle;
        public string name;
        public string path;
        public int buildIndex = -1;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public partial struct Scene
    {
        private readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public int handle
        {
            get { return this.data != null ? this.data.handle : 0; }
        }

        public string name
        {
            get { return this.data != null ? this.data.name : null; }
        }

        public string path
        {
            get { return this.data != null ? this.data.path : null; }
        }

        public int buildIndex
        {
            get { return this.data != null ? this.data.buildIndex : -1; }
        }

        public bool isLoaded
        {
            get { return this.data != null && this.data.isLoaded; }
        }

        public bool IsValid()
        {
            return this.data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            return this.data != null ? this.data.roots.ToArray() : new GameObject[0];
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            if (this.data != null)
            {
                rootGameObjects.AddRange(this.data.roots);
            }
        }

        internal SceneData Data
        {
            get { return this.data; }
        }

        public static bool operator ==(Scene lhs, Scene rhs)
        {
            return lhs.data == rhs.data;
        }

        public static bool operator !=(Scene lhs, Scene rhs)
        {
            return lhs.data != rhs.data;
        }

        public override bool Equals(object other)
        {
            return other is Scene && this == (Scene)other;
        }

        public override int GetHashCode()
        {
            return this.handle;
        }
    }

    public static partial class SceneManager
    {
        private static readonly List<SceneData> scenes = new List<SceneData>();
        private static readonly List<KeyValuePair<string, Action>> registered = new List<KeyValuePair<string, Action>>();
        private static SceneData activeScene;
        private static SceneData dontDestroyScene;
        private static SceneData loadingScene;

        static SceneManager()
        {
            Reset();
        }

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>
        /// Stand-in only: names a scene that can be loaded (its build index is the order of registration) and
        /// what it holds; build creates the scene's objects.
        /// </summary>
        public static void Register(string path, Action build)
        {
            registered.Add(new KeyValuePair<string, Action>(path, build));
        }

        public static int sceneCount
        {
            get { return scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(activeScene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.Data == null || !scene.Data.isLoaded || !scenes.Contains(scene.Data))
            {
                return false;
            }

            SceneData last = activeScene;
            activeScene = scene.Data;
            if (last != activeScene && activeSceneChanged != null)
            {
                activeSceneChanged(new Scene(last), scene);
            }

            return true;
        }

        public static Scene CreateScene(string sceneName)
        {
            SceneData data = new SceneData { name = sceneName, path = string.Empty, isLoaded = true };
            scenes.Add(data);
            return new Scene(data);
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(scenes[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            return new Scene(scenes.Find(s => s.name == name || s.path == name));
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return new Scene(scenes.Find(s => s.buildIndex == buildIndex));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || scene.Data == null || go.transform.parent != null)
            {
                throw new ArgumentException("Only root objects of a valid scene can be moved.");
            }

            if (go.sceneData != null)
            {
                go.sceneData.roots.Remove(go);
            }

            go.sceneData = scene.Data;
            scene.Data.roots.Add(go);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            if (sceneBuildIndex >= 0 && sceneBuildIndex < registered.Count)
            {
                LoadScene(registered[sceneBuildIndex].Key, mode);
            }
            else
            {
                Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded.");
            }
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        /// <summary>Loads the registered scene at the start of the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = registered.FindIndex(r => r.Key == sceneName || Path.GetFileNameWithoutExtension(r.Key) == sceneName);
            if (index < 0)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }

            // Listed at once, valid but not loaded, as the engine does; its objects come on the next frame.
            SceneData data = new SceneData { name = Path.GetFileNameWithoutExtension(registered[index].Key), path = registered[index].Key, buildIndex = index };
            scenes.Add(data);
            AsyncOperation operation = new AsyncOperation();
            EngineLoop.NextFrame(() =>
            {
                Load(data, mode);
                operation.Complete();
            });
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        /// <summary>Unloads the scene at the start of the next frame; null for a scene that can't be unloaded.</summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            SceneData data = scene.Data;
            if (data == null || !data.isLoaded || !scenes.Contains(data) || scenes.Count < 2)
            {
                Debug.LogError("Scene to unload is invalid, not loaded or the last loaded scene.");
                return null;
            }

            AsyncOperation operation = new AsyncOperation();
            EngineLoop.NextFrame(() =>
            {
                Unload(data);
                operation.Complete();
            });
            return operation;
        }

        private static void Load(SceneData data, LoadSceneMode mode)
        {
            KeyValuePair<string, Action> entry = registered[data.buildIndex];
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData other in scenes.ToArray())
                {
                    if (other != data)
                    {
                        Unload(other);
                    }
                }
            }

            loadingScene = data;
            try
            {
                if (entry.Value != null)
                {
                    entry.Value();
                }
            }
            finally
            {
                loadingScene = null;
            }

            data.isLoaded = true;
            if (mode == LoadSceneMode.Single || activeScene == null)
            {
                SetActiveScene(new Scene(data));
            }

            if (sceneLoaded != null)
            {
                sceneLoaded(new Scene(data), mode);
            }
        }

        private static void Unload(SceneData data)
        {
            foreach (GameObject root in data.roots.ToArray())
            {
                Object.DestroyImmediate(root);
            }

            data.isLoaded = false;
            scenes.Remove(data);
            if (activeScene == data)
            {
                activeScene = null;
                if (scenes.Count > 0)
                {
                    SetActiveScene(new Scene(scenes[0]));
                }
            }
        }

        internal static SceneData TargetScene()
        {
            return loadingScene ?? activeScene;
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (dontDestroyScene == null)
            {
                dontDestroyScene = new SceneData { name = "DontDestroyOnLoad", path = string.Empty, isLoaded = true };
            }

            if (root.sceneData != null)
            {
                root.sceneData.roots.Remove(root);
            }

            root.sceneData = dontDestroyScene;
            dontDestroyScene.roots.Add(root);
        }

        /// <summary>The root objects of every loaded scene, the DontDestroyOnLoad scene last.</summary>
        internal static List<GameObject> AllRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (SceneData scene in scenes)
            {
                roots.AddRange(scene.roots);
            }

            if (dontDestroyScene != null)
            {
                roots.AddRange(dontDestroyScene.roots);
            }

            return roots;
        }

        /// <summary>Clears every scene and the registrations, and opens an empty active scene "Main" (build index 0).</summary>
        internal static void Reset()
        {
            scenes.Clear();
            registered.Clear();
            dontDestroyScene = null;
            loadingScene = null;
            activeSceneChanged = null;
            sceneLoaded = null;
            registered.Add(new KeyValuePair<string, Action>("Assets/Scenes/Main.unity", null));
            activeScene = new SceneData { name = "Main", path = "Assets/Scenes/Main.unity", buildIndex = 0, isLoaded = true };
            scenes.Add(activeScene);
        }
    }
}
