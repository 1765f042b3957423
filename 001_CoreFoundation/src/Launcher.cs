/*
 * Boots the application as a singleton Unity component: Awake picks the active PlatformSetting and
 * hands its loader to AssetManager, and Start runs one coroutine that prepares assets, runs each
 * IAppSetup's Prepare, initializes assets, creates the App named by entryClass through reflection
 * and prepares it. The same coroutine then runs the initialize phase: SDKManager, each IAppSetup's
 * Initialize, the App's Initialize, then each OnInitialized callback. Static events and
 * LauncherStepEvent labels announce the stages as they pass. Once the App exists, Unity's frame,
 * pause and quit callbacks are forwarded to it, and the shared canSetAppArg flag lets SetAppArg
 * work only while the IAppSetup steps run.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;

using CoreFoundation.Assets;
using CoreFoundation.Managers;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    /// <summary>
    /// 启动器
    /// </summary>
    [AddComponentMenu("MelvaLio/Launcher")]
    public sealed class Launcher : SingletonComponent<Launcher>
    {
        /// <summary>
        /// Raised after AssetManager.Prepare finishes and before any IAppSetup runs; Prepared
        /// follows the App's Prepare.
        /// </summary>
        public static event Action<Launcher> Preparing;
        public static event Action<Launcher> Prepared;
        /// <summary>
        /// Raised at the very end of the initialize phase, after every IAppSetup.OnInitialized
        /// call.
        /// </summary>
        public static event Action<Launcher> Initialized;
        /// <summary>
        /// Raised by PreparingAsyncWrapper, together with the inspector failedEvent, when the
        /// startup coroutine yields CoroutineState.Failed.
        /// </summary>
        public static event Action<Launcher> Failed;
        /// <summary>
        /// Receives a plain label for each startup step as it begins, such as "Launcher:Awake" or
        /// "app.Initialize".
        /// </summary>
        public static event Action<string> LauncherStepEvent;

        /// <summary>
        /// 调试状态（由调试界面显示）
        /// </summary>
        public static string debugState = string.Empty;

        /// <summary>
        /// 平台设置
        /// </summary>
        public static PlatformSetting Platform
        {
            get
            {
                // Reads the singleton instance, so the value is only meaningful after Awake has
                // chosen platformSetting.
                return SingletonComponent<Launcher>.Instance.platformSetting;
            }
        }

        /// <summary>
        /// True only while the IAppSetup Prepare loop, or SDKManager.Initialize plus the IAppSetup
        /// Initialize loop, is running.
        /// </summary>
        private static bool canSetAppArg = false;

        /// <summary>
        /// Gets a value indicating whether this <see cref="Launcher"/> can set application argument.
        /// </summary>
        /// <value><c>true</c> if  can set application argument; otherwise, <c>false</c>.</value>
        public static bool CanSetAppArg
        {
            get
            {
                return Launcher.canSetAppArg;
            }
        }

        /// <summary>
        /// 设置应用程序参数，只能用在IAppSetup实现类中
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public static void SetAppArg(string key, string val)
        {
            // Outside those windows the call is ignored after logging an error, so nothing reaches
            // the platform setting.
            if (!Launcher.canSetAppArg)
            {
                Log.ErrorFormat("Set the application argument can only be used in {0}", "IAppSetup.Prepare and IAppSetup.Initialize derived method.");
                return;
            }

            Launcher.Platform.SetAppArg(key, val);
        }

        #region History
        #region Inspector
        /// <summary>
        /// Type name resolved by ReflectHelper.GetType during preparation; it must name a type
        /// whose created instance is an App, or startup yields Failed.
        /// </summary>
        [SerializeField]
        private string entryClass = string.Empty;
        /// <summary>
        /// platformList and settingList are parallel: the index of the running platform in
        /// platformList picks the entry at that index in settingList.
        /// </summary>
        [SerializeField]
        private List<RuntimePlatform> platformList = new List<RuntimePlatform>();
        [SerializeField]
        private List<PlatformSetting> settingList = new List<PlatformSetting>();
        /// <summary>
        /// Used when the running platform is not listed, and as the base that a non-overriding
        /// setting is attached to.
        /// </summary>
        [SerializeField]
        private PlatformSetting defaultSetting = null;

        [SerializeField]
        private UnityEvent failedEvent = null;
        #endregion

        /// <summary>
        /// Chosen once in Awake and used afterwards for updates, setup lists and application
        /// arguments.
        /// </summary>
        private PlatformSetting platformSetting;
        /// <summary>
        /// Stays null until the entry class is created, which is why every forwarding callback
        /// checks it first.
        /// </summary>
        private App app = null;

        #region Event
        protected override void Awake()
        {
            base.Awake();

            // -1 is Unity's SleepTimeout.NeverSleep, which stops the screen from dimming while the
            // app runs.
            Screen.sleepTimeout = -1;
            this.platformSetting = this.defaultSetting;
            // Example: with platformList holding Android at index 1, running on Android selects
            // settingList[1].
            int index = this.platformList.IndexOf(Application.platform);
            if (index != -1)
            {
                var setting = this.settingList[index];
                // An overriding setting replaces the default outright; otherwise the default stays
                // active and the platform setting is passed to it through SetAgent.
                if (setting.Overridden)
                {
                    this.platformSetting = setting;
                }
                else
                {
                    this.platformSetting.SetAgent(setting);
                }
            }

            // The loader must be installed here, before Start, because Start skips the whole
            // startup when AssetManager.Loader is null.
            var loader = this.platformSetting.Initialize();
            AssetManager.SetLoader(loader);
            LauncherStepEvent?.Invoke("Launcher:Awake");
        }

        protected override void OnDestroy()
        {
            if (app != null)
            {
                this.app.Release();
            }

            base.OnDestroy();
            // Clears the texture on Unity's shared default canvas material after the App and the
            // singleton have been released.
            Canvas.GetDefaultCanvasMaterial().mainTexture = null;
        }

        private void Start()
        {
            // Without a loader the startup coroutine never runs, so app stays null and only the
            // platform setting and AssetManager keep updating.
            if(AssetManager.Loader == null)
            {
                return;
            }
            App.StartCoroutine(this.PreparingAsyncWrapper);
        }

        private void Update()
        {
            // Per-frame order: platform setting first, then AssetManager inside a profiler sample,
            // then the App if it exists.
            this.platformSetting.Update();
            Profiler.BeginSample("AssetManager.Update");
            AssetManager.Update();
            Profiler.EndSample();
            if (app != null)
            {
                this.app.Update();
            }
        }

        private void LateUpdate()
        {
            if (app != null)
            {
                this.app.LateUpdate();
            }
        }

        private void FixedUpdate()
        {
            if (app != null)
            {
                this.app.FixedUpdate();
            }
        }

        private void OnApplicationPause(bool paused)
        {
            if (app != null)
            {
                app.Pause(paused);
            }
        }

        private void OnApplicationQuit()
        {
            if(app != null)
            {
                app.Shutdown();
            }
        }
        #endregion

        #region Preparing
        /// <summary>
        /// Forwards every value from PreparingAsyncImpl; when a value is Failed it fires
        /// failedEvent and Failed before passing it on, and PreparingAsyncImpl ends right after
        /// yielding it.
        /// </summary>
        private IEnumerator PreparingAsyncWrapper()
        {
            var iter = this.PreparingAsyncImpl();
            while (iter.MoveNext())
            {
                if(iter.Current.Is(CoroutineState.Failed))
                {
                    this.failedEvent?.Invoke();
                    Launcher.Failed?.Invoke(this);
                }

                yield return iter.Current;
            }
        }

        private IEnumerator PreparingAsyncImpl()
        {
            // Each sub-step follows one pattern: its yields are forwarded, but a Skipped value
            // ends that sub-step at once without being forwarded, and the next step begins.
            var iter = AssetManager.Prepare();
            while(iter.MoveNext())
            {
                if (iter.Current.Is(CoroutineState.Skipped))
                {
                    break;
                }

                yield return iter.Current;
            }

            if (Preparing != null)
            {
                Preparing(this);
            }

            //Application argument
            canSetAppArg = true;

            // The argument window opened just above covers only this loop; each IAppSetup's
            // Prepare runs to completion, in list order, before the next one starts.
            LauncherStepEvent?.Invoke("IAppSetup:Prepare");
            List<IAppSetup> setupList = this.platformSetting.AppSetupList;
            for (int i = 0; i < setupList.Count; i++)
            {
                var setpIter = setupList[i].Prepare();
                while (setpIter.MoveNext())
                {
                    if (setpIter.Current.Is(CoroutineState.Skipped))
                    {
                        break;
                    }

                    yield return setpIter.Current;
                }
            }
            // Closed before AssetManager.Initialize and the App's creation, so neither can set
            // application arguments.
            canSetAppArg = false;

            LauncherStepEvent?.Invoke("AssetManager.Initialize");
            iter = AssetManager.Initialize();
            while (iter.MoveNext())
            {
                if (iter.Current.Is(CoroutineState.Skipped))
                {
                    break;
                }

                yield return iter.Current;
            }

            // A missing type or one that does not create an App stops startup here with Failed;
            // app stays null in the first case.
            var type = ReflectHelper.GetType(this.entryClass);
            if (type == null)
            {
                Log.ErrorFormat("Entry class is not exist: {0}", this.entryClass);
                yield return CoroutineState.Failed;
                yield break;
            }

            app = ReflectHelper.Create(type) as App;
            if (app == null)
            {
                Log.ErrorFormat("Entry class is not incorrect: {0}", this.entryClass);
                yield return CoroutineState.Failed;
                yield break;
            }

            iter = app.Prepare();
            while (iter.MoveNext())
            {
                if (iter.Current.Is(CoroutineState.Skipped))
                {
                    break;
                }

                yield return iter.Current;
            }

            if (Prepared != null)
            {
                Prepared(this);
            }
            // Reported after the Prepared event, then the initialize phase runs inside the same
            // coroutine.
            LauncherStepEvent?.Invoke("Launcher.Prepared");

            // Initialize
            iter = this.InitializeAsyncImpl();
            // Values are forwarded as they are; InitializeAsyncImpl handles Skipped inside its own
            // loops.
            while (iter.MoveNext())
            {
                yield return iter.Current;
            }
        }

        /// <summary>
        /// Reopens the argument window for SDKManager.Initialize and each IAppSetup's Initialize,
        /// then closes it before the App's Initialize.
        /// </summary>
        private IEnumerator InitializeAsyncImpl()
        {
            //Application argument
            canSetAppArg = true;

            LauncherStepEvent?.Invoke("SDKManager.Initialize");
            var iter = SDKManager.Initialize();
            while (iter.MoveNext())
            {
                if (iter.Current.Is(CoroutineState.Skipped))
                {
                    break;
                }

                yield return iter.Current;
            }

            List<IAppSetup> setupList = this.platformSetting.AppSetupList;
            for (int i = 0; i < setupList.Count; i++)
            {
                var setpIter = setupList[i].Initialize();
                while (setpIter.MoveNext())
                {
                    if (setpIter.Current.Is(CoroutineState.Skipped))
                    {
                        break;
                    }

                    yield return setpIter.Current;
                }
            }
            canSetAppArg = false;

            LauncherStepEvent?.Invoke("app.Initialize");
            iter = app.Initialize();
            while (iter.MoveNext())
            {
                if (iter.Current.Is(CoroutineState.Skipped))
                {
                    break;
                }

                yield return iter.Current;
            }

            // Runs after the App's Initialize finishes, in the same order as the setup list.
            for (int i = 0; i < setupList.Count; i++)
            {
                setupList[i].OnInitialized();
            }

            if (Initialized != null)
            {
                Initialized(this);
            }
            LauncherStepEvent?.Invoke("Launcher.Initialized");
        }
        #endregion

        #region Logic
        /// <summary>
        /// Shuts down in the order assets, each IAppSetup, this component's coroutines, then
        /// SDKManager.
        /// </summary>
        internal void OnShutdown()
        {
            AssetManager.Shutdown();

            List<IAppSetup> setupList = this.platformSetting.AppSetupList;
            for (int i = 0; i < setupList.Count; i++)
            {
                setupList[i].OnShutdown();
            }

            this.StopAllCoroutines();

            SDKManager.Shutdown();
        }
        #endregion
        #endregion

        #region ContextMenu
        /// <summary>
        /// Inspector context menu entries; each paired validation method leaves them enabled only
        /// in play mode, and the flag passed to RefreshAsync selects normal (false) or deep (true)
        /// mode.
        /// </summary>
        [ContextMenu("Refresh Assets")]
        private void RefreshAssetsByNormalMode()
        {
            AssetManager.RefreshAsync(false);
        }

        [ContextMenu("Refresh Assets", true)]
        private bool RefreshAssetsByNormalModeValidation()
        {
            return Application.isPlaying;
        }

        [ContextMenu("Refresh Assets [Deep Mode]")]
        private void RefreshAssetsByDeepMode()
        {
            AssetManager.RefreshAsync(true);
        }

        [ContextMenu("Refresh Assets [Deep Mode]", true)]
        private bool RefreshAssetsByDeepModeValidation()
        {
            return Application.isPlaying;
        }
        #endregion
    }
}
