/*
 * Keeps a static registry of loaded scenes, a persistent scene, and the scene objects handed to an
 * optional scheduling strategy. Initialize must run first: it wraps the active Unity scene,
 * creates the "Persist" scene, moves the startup content into it and unloads the startup scene.
 * Load and unload requests go through AssetManager; when they finish, the list is updated and
 * Loaded or Unloaded is raised. Update drives the strategy and the live objects, and Shutdown
 * tears everything down and clears the events.
 */
using System.Collections;
using System.Collections.Generic;
using CoreFoundation.Assets;
using CoreFoundation.Helpers;
using UnityEngine;
using UnityEngine.Rendering;

using USceneManager = UnityEngine.SceneManagement.SceneManager;
using UScene = UnityEngine.SceneManagement.Scene;

namespace CoreFoundation.Managers
{
    // 场景管理
    public static class SceneManager
    {
        private static ISceneStrategy sceneStrategy = null;                 // 调度策略
        private static Scene currentScene = null;                           // 当前场景
        private static Scene persistScene = null;                           // 常驻场景
        private static List<Scene> sceneList = new List<Scene>();           // 已加载场景列表
        /// <summary>
        /// Every registered scene object, without duplicates; each is passed to the strategy's
        /// OnAdded and OnRemoved.
        /// </summary>
        private static List<SceneObject> sceneObjectList = new List<SceneObject>();
        /// <summary>
        /// The LiveObject subset of sceneObjectList, kept apart so Update can tick them without
        /// type checks.
        /// </summary>
        private static List<LiveObject> liveObjectList = new List<LiveObject>();

        public static Scene CurrentScene
        {
            get { return currentScene; }
            internal set { currentScene = value; }
        }

        public static Scene PersistScene
        {
            get { return persistScene; }
        }

        public static List<Scene> SceneList
        {
            get { return sceneList; }
        }

        // 场景加载结束
        public static event System.Action<Scene> Loaded;

        // 场景卸载结束
        public static event System.Action<Scene> Unloaded;

        // 场景切换结束
        public static event System.Action<Scene, Scene> Switched;

        /// <summary>
        /// Compares names with IEquals, checking the persistent scene first, and returns null on no
        /// match. persistScene.Name is read unguarded, so this works only after Initialize has set
        /// it.
        /// </summary>
        public static Scene GetByName(string name)
        {
            if (persistScene.Name.IEquals(name))
                return persistScene;

            for (int i = 0; i < sceneList.Count; i++)
            {
                var scene = sceneList[i];
                if (scene.Name.IEquals(name))
                    return scene;
            }

            return null;
        }

        /// <summary>
        /// Scenes are keyed by file name without extension, so a second path with the same file
        /// name counts as the same scene and returns true without loading. The scene is listed
        /// before the request so lookups find it while it loads. A synchronous failure removes it
        /// again.
        /// </summary>
        public static bool Load(string path)
        {
            var name = IOHelper.GetFileNameWithoutExt(path);
            var scene = GetByName(name);
            if (scene != null)
                return true;

            scene = new Scene(path);
            sceneList.Add(scene);

            if (!AssetManager.LoadScene(path))
            {
                sceneList.Remove(scene);
                return false;
            }

            var uScene = USceneManager.GetSceneByName(name);
            UnityEngine.Events.UnityAction<UScene, UnityEngine.SceneManagement.LoadSceneMode> handler = null;
            // The load is treated as finished when Unity reports this scene loaded; the handler
            // then unregisters itself so it runs only once.
            handler = (loadedScene, mode) =>
            {
                if (loadedScene != uScene) return;
                USceneManager.sceneLoaded -= handler;

                // The scene is activated only if a SceneRoot was found, but Loaded fires either
                // way.
                if (scene.OnLoaded(uScene, true))
                    scene.SetActive();

                if (Loaded != null)
                    Loaded(scene);
            };

            USceneManager.sceneLoaded += handler;
            return true;
        }

        public static bool Unload(string path)
        {
            var name = IOHelper.GetFileNameWithoutExt(path);
            var scene = GetByName(name);
            if (scene == null)
                return false;

            // The scene is marked Unloading first. If AssetManager refuses, false is returned and
            // the scene stays listed in that state.
            scene.OnUnload();

            if (!AssetManager.UnloadScene(path))
                return false;

            sceneList.Remove(scene);
            scene.OnUnloaded();

            if (Unloaded != null)
                Unloaded(scene);

            return true;
        }

        public static YieldHandle LoadAsync(string path)
        {
            var name = IOHelper.GetFileNameWithoutExt(path);
            var scene = GetByName(name);
            // As in Load, a scene already listed is not loaded again; its handle completes on the
            // next frame, so listeners can still be added.
            if (scene != null)
            {
                var listed = new DefaultHandle();
                App.StartCoroutine(CompleteNextFrame, listed);
                return listed;
            }

            scene = new Scene(path);
            sceneList.Add(scene);

            // On completion the Unity scene is looked up by name, root-checked and activated if it
            // has a root. Loaded is raised even when the check fails.
            var h = AssetManager.LoadSceneAsync(path);
            h.Listen((handle) =>
            {
                var uScene = USceneManager.GetSceneByName(name);
                if (scene.OnLoaded(uScene, true))
                    scene.SetActive();

                if (Loaded != null)
                    Loaded(scene);
            });

            return h;
        }

        public static YieldHandle UnloadAsync(string path)
        {
            var name = IOHelper.GetFileNameWithoutExt(path);
            var scene = GetByName(name);
            // An unregistered scene is still passed to AssetManager, but nothing is removed or
            // announced when that finishes.
            if (scene != null)
                scene.OnUnload();

            var h = AssetManager.UnloadSceneAsync(path);
            if (scene != null)
            {
                h.Listen((handle) =>
                {
                    sceneList.Remove(scene);
                    scene.OnUnloaded();

                    if (Unloaded != null)
                        Unloaded(scene);
                });
            }

            return h;
        }

        /// <summary>
        /// Each registered object gets OnRemoved from the old strategy, then OnAdded on the new
        /// one. Passing null detaches them all, and passing the current strategy again replays both
        /// steps.
        /// </summary>
        public static void SetStrategy(ISceneStrategy strategy)
        {
            if (sceneStrategy != null)
            {
                for (int i = 0; i < sceneObjectList.Count; i++)
                {
                    sceneStrategy.OnRemoved(sceneObjectList[i]);
                }
            }

            sceneStrategy = strategy;

            if (sceneStrategy != null)
            {
                for (int i = 0; i < sceneObjectList.Count; i++)
                {
                    sceneStrategy.OnAdded(sceneObjectList[i]);
                }
            }
        }

        public static void AddObject(SceneObject sceneObject)
        {
            // Duplicates are ignored, so the strategy sees an object only once.
            if (sceneObjectList.Contains(sceneObject))
                return;

            sceneObjectList.Add(sceneObject);

            var liveObj = sceneObject as LiveObject;
            if (liveObj != null)
                liveObjectList.Add(liveObj);

            if (sceneStrategy != null)
                sceneStrategy.OnAdded(sceneObject);
        }

        public static void RemoveObject(SceneObject sceneObject)
        {
            // An object that was never added causes no strategy callback.
            if (!sceneObjectList.Remove(sceneObject))
                return;

            var liveObj = sceneObject as LiveObject;
            if (liveObj != null)
                liveObjectList.Remove(liveObj);

            if (sceneStrategy != null)
                sceneStrategy.OnRemoved(sceneObject);
        }

        internal static IEnumerator Initialize()
        {
            // With no scene loaded through this class yet, the active Unity scene is wrapped as it
            // is, without a root check.
            if (currentScene == null)
            {
                var uScene = USceneManager.GetActiveScene();
                currentScene = new Scene(uScene.path, uScene.name);
                currentScene.OnLoaded(uScene, false);
                SceneList.Add(currentScene);
            }

            if (persistScene == null)
            {
                var lastScene = CurrentScene;

                // The new scene takes every root object of the startup scene and becomes active.
                // Render and lightmap settings are then reset for it.
                var uScene = USceneManager.CreateScene("Persist");
                persistScene = new Scene(uScene.path, uScene.name);
                persistScene.OnLoaded(uScene, false);
                persistScene.MoveSceneToScene(lastScene);
                persistScene.SetActive();
                RenderSettings.skybox = null;
                RenderSettings.ambientMode = AmbientMode.Flat;
                RenderSettings.defaultReflectionMode = DefaultReflectionMode.Custom;
                LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
                LightmapSettings.lightProbes = null;

                // Subscribed here and removed in Shutdown, so Switched only fires between the two.
                USceneManager.activeSceneChanged += OnSceneSwitched;

                // The startup scene, now emptied, is unloaded through Unload by its path.
                yield return Unload(lastScene.Path);
            }
        }

        internal static void Shutdown(bool unload = false)
        {
            // Each scene is marked Unloading. The i-- balances the removal during the loop so no
            // entry is skipped. With unload set, a scene whose unload fails stays in the list
            // without an Unloaded event until the final Clear drops it.
            for (int i = 0; i < sceneList.Count; i++)
            {
                var scene = sceneList[i];
                scene.OnUnload();

                if (unload && !AssetManager.UnloadScene(scene.Path))
                    continue;

                sceneList.Remove(scene);
                i--;
                scene.OnUnloaded();

                if (Unloaded != null)
                    Unloaded(scene);
            }

            var persistUScene = USceneManager.GetSceneByName(persistScene.Name);
            var gos = persistUScene.GetRootGameObjects();
            // Every root object of the persistent scene is destroyed except the App object.
            for (int i = 0; i < gos.Length; i++)
            {
                var go = gos[i];
                if (go == App.gameObject)
                    continue;

                go.Destroy();
            }

            sceneList.Clear();
            // With unload false the persistent scene is dropped and the next Initialize creates a
            // new one. With unload true it is kept and reused.
            if (!unload)
                persistScene = null;

            currentScene = null;
            sceneStrategy = null;
            liveObjectList.Clear();
            sceneObjectList.Clear();
            Loaded = null;
            Unloaded = null;
            Switched = null;

            USceneManager.activeSceneChanged -= OnSceneSwitched;
        }

        internal static void Update()
        {
            // The strategy updates before the live objects. Objects whose IsAlive is false are
            // skipped but stay registered.
            if (sceneStrategy != null)
                sceneStrategy.OnUpdating();

            for (int i = 0; i < liveObjectList.Count; i++)
            {
                var liveObj = liveObjectList[i];
                if (!liveObj.IsAlive)
                    continue;

                liveObj.OnUpdating();
            }
        }

        private static void OnSceneSwitched(UnityEngine.SceneManagement.Scene last, UnityEngine.SceneManagement.Scene current)
        {
            // Light probes are cleared on every change of the active scene. Either scene passed to
            // Switched is null when no registered scene has that name.
            LightmapSettings.lightProbes = null;
            if (Switched != null)
                Switched(GetByName(last.name), GetByName(current.name));
        }

        private static IEnumerator CompleteNextFrame(YieldHandle handle)
        {
            yield return null;
            handle.Complete();
        }
    }
}
