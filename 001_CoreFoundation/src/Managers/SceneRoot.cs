/*
 * Scene component that builds configurator objects from serialized mappers and passes lifecycle
 * steps on to them. It runs Prepare and Initialize straight from Awake when the App singleton
 * exists, or later from one-shot App.Preparing and App.Initializing handlers. In the editor, with
 * launchApp on and the build-index-0 scene not loaded, it loads that scene instead and sets
 * nothing up. OnSceneLoaded stores the scene and notifies each configurator, and OnDestroy clears
 * that scene's Root.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

using CoreFoundation;

namespace CoreFoundation.Managers
{
    [AddComponentMenu("MelvaLio/Scene Root")]
    public class SceneRoot : MonoBehaviour
    {
        [Tooltip("True will load the first level in build settings.")]
        [SerializeField]
        private bool launchApp = true;

#pragma warning disable 0414

        [SerializeField, HideInInspector, MapType(true, typeof(ISceneConfigurator))]
        private List<ObjectMapper> configuratorMappers = new List<ObjectMapper>();

#pragma warning restore 0414

        private Scene scene = null;
        private List<ISceneConfigurator> configuratorList = new List<ISceneConfigurator>();

        private void Awake()
        {
            if (Singleton<App>.Instance == null)
            {
                if (Application.isEditor && this.launchApp)
                {
                    // GetSceneByBuildIndex returns a valid scene only when it is loaded. LoadScene
                    // replaces the current scene, and the return skips all setup for this object.
                    bool isValidScene = UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(0).IsValid();

                    if (!isValidScene)
                    {
                        UnityEngine.SceneManagement.SceneManager.LoadScene(0);
                        return;
                    }
                }

                // Each handler removes itself before running, so Prepare and Initialize happen
                // once even if the events are raised again.
                Action<Whether> preparingCallback = null;
                preparingCallback = (Whether result) =>
                {
                    App.Preparing -= preparingCallback;

                    this.Prepare();
                };

                App.Preparing += preparingCallback;

                Action<Whether> initializingCallback = null;
                initializingCallback = (Whether result) =>
                {
                    App.Initializing -= initializingCallback;

                    this.Initialize();
                };

                App.Initializing += initializingCallback;
            }
            else
            {
                this.Prepare();
                this.Initialize();
            }
        }

        private void OnDestroy()
        {
            // Unlinks the stored scene from this root when the root is destroyed.
            if (this.scene != null)
            {
                this.scene.Root = null;
            }
        }

        private void Prepare()
        {
            // A failed Map is skipped quietly, a null instance is logged, and objects that are not
            // ISceneConfigurator are dropped.
            for (int i = 0; i < this.configuratorMappers.Count; i++)
            {
                ObjectMapper mapper = this.configuratorMappers[i];

                if (!mapper.Map())
                {
                    continue;
                }

                if (mapper.Instance == null)
                {
                    Log.Warning("Scene configurator mapper instance failed: " + mapper.ClassName);
                    continue;
                }

                ISceneConfigurator configurator = mapper.Instance as ISceneConfigurator;

                if (configurator != null)
                {
                    configuratorList.Add(configurator);
                }
            }
        }

        private void Initialize()
        {
            for (int i = 0; i < this.configuratorList.Count; i++)
            {
                this.configuratorList[i].OnInitializing();
            }
        }

        internal void OnSceneLoaded(Scene scene)
        {
            // The scene is stored before configurators are notified, so OnDestroy can later clear
            // its Root.
            this.scene = scene;

            for (int i = 0; i < this.configuratorList.Count; i++)
            {
                this.configuratorList[i].OnSceneLoaded();
            }
        }
    }
}
