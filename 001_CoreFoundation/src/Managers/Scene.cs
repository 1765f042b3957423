/*
 * Wraps a Unity scene with its path, name, load state and the one SceneRoot that anchors its
 * content. SceneManager moves the state from Loading to Loaded, Unloading and Unloaded through
 * OnLoaded, OnUnload and OnUnloaded. IsValid holds only for a Loaded scene that has a Root and
 * whose Unity scene is valid and loaded. MoveIn and MoveSceneToScene relocate game objects into
 * the wrapped scene.
 */
using CoreFoundation.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoreFoundation.Managers
{
    // 场景(根节点)
    public class Scene
    {
        enum State
        {
            Loading,
            Loaded,
            Unloading,
            Unloaded
        }

        private string name = string.Empty;
        private string path = string.Empty;
        private State state = State.Loading;
        private UnityEngine.SceneManagement.Scene scene;

        public string Name
        {
            get { return name; }
        }

        public string Path
        {
            get { return path; }
        }

        public SceneRoot Root { get; internal set; }

        /// <summary>
        /// The name comes from the path through IOHelper.GetFileNameWithoutExt, the same derivation
        /// SceneManager uses for lookups.
        /// </summary>
        public Scene(string path)
        {
            this.path = path;
            name = IOHelper.GetFileNameWithoutExt(path);
            state = State.Loading;
        }

        public Scene(string path, string name)
        {
            this.name = name;
            this.path = path;
            state = State.Loading;
        }

        public void SetActive()
        {
            SceneManager.CurrentScene = this;
            UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
        }

        public bool IsValid()
        {
            if (state != State.Loaded)
                return false;

            if (Root == null)
                return false;

            return scene.IsValid() && scene.isLoaded;
        }

        internal void MoveIn(GameObject go)
        {
            UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(go, scene);
        }

        internal void MoveIn(GameObject[] gos)
        {
            if (gos == null || gos.Length == 0)
                return;

            for (int i = 0; i < gos.Length; i++)
            {
                var go = gos[i];
                if (go == null)
                    continue;

                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(go, scene);
            }
        }

        /// <summary>
        /// The Unity scene is stored and marked Loaded before any check, so the state is Loaded
        /// even when this returns false. With checking, the first root carrying a SceneRoot becomes
        /// Root and every other root is destroyed: roots [A without SceneRoot, B with one, C] keep
        /// B as Root and destroy A and C. If Root was already set, every root except that one is
        /// destroyed.
        /// </summary>
        internal bool OnLoaded(UnityEngine.SceneManagement.Scene scene, bool checking)
        {
            this.scene = scene;
            state = State.Loaded;

            // Without checking, as SceneManager uses for scenes it wraps itself, Root is left as
            // it is and the result is true.
            if (!checking)
                return true;

            if (!scene.IsValid())
                return false;

            var gos = scene.GetRootGameObjects();
            if (gos.Length > 1)
            {
                Log.Warning("The scene can only have one root node(SceneRoot), others will be destroyed.");
            }

            for (int i = 0; i < gos.Length; i++)
            {
                var go = gos[i];

                if (Root == null)
                    Root = go.GetComponent<SceneRoot>();

                if (Root == null || Root.gameObject != go)
                {
                    Log.Warning("Discard root gameObject : " + go.name);
                    go.Destroy();
                }
            }

            // No root object had a SceneRoot, so the load counts as failed and IsValid stays
            // false.
            if (Root == null)
                return false;

            Root.OnSceneLoaded(this);
            return true;
        }

        internal void OnUnload()
        {
            state = State.Unloading;
        }

        internal void OnUnloaded()
        {
            state = State.Unloaded;
        }

        /// <summary>
        /// Moves every root object of the source scene into this one; the first carrying a
        /// SceneRoot becomes Root if none is set yet.
        /// </summary>
        internal void MoveSceneToScene(Scene srcScene)
        {
            var gos = srcScene.scene.GetRootGameObjects();
            for (int i = 0; i < gos.Length; i++)
            {
                var go = gos[i];
                if (Root == null)
                    Root = go.GetComponent<SceneRoot>();

                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(gos[i], scene);
            }
        }
    }
}
