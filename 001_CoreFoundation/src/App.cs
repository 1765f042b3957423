/*
 * Runs the application lifecycle behind a static facade over one App singleton and the Launcher
 * component. The internal Prepare and Initialize coroutines run setup in a fixed order, and each
 * stage calls a protected virtual hook before its static event. The per-frame Update, LateUpdate
 * and FixedUpdate calls do nothing until isInitialized is set by the one-shot Launcher.Initialized
 * callback that Initialize subscribes. Quit, Shutdown, Reset and ResetEnv tear down to different
 * depths, and each clears every static event, so subscribers must register again. Coroutines run
 * on the Launcher and are wrapped so that yielding any CoroutineState ends them.
 */
using System;
using System.Collections;
using CoreFoundation;
using CoreFoundation.Helpers;
using UnityEngine;

namespace CoreFoundation
{
    public abstract class App : Singleton<App>
    {
        /// <summary>
        /// Gates the frame methods and the teardown methods. Set only by the Launcher.Initialized
        /// callback or by ReStartFinish, and cleared by the teardown methods.
        /// </summary>
        bool isInitialized = false;
        /// <summary>
        /// True only while OnShutdown runs, so a Quit, Shutdown or Reset reached from inside it
        /// returns at once instead of re-entering.
        /// </summary>
        bool isShuttingdown = false;


        #region [Properties and Methods for the singleton instance]

        /// <summary>
        /// Both properties expose the Launcher singleton's GameObject and Transform, not anything
        /// held by App itself.
        /// </summary>
        public static GameObject gameObject
        {
            get { return SingletonComponent<Launcher>.Instance.gameObject; }
        }

        public static Transform tranform
        {
            get { return SingletonComponent<Launcher>.Instance.transform; }
        }

        /// <summary>
        /// All Preparing and Initializing handlers receive one shared Whether, and a false Value
        /// after the calls fails the stage.
        /// </summary>
        public static event Action<Whether> Preparing;
        public static event Action<Whether> Initializing;
        public static event Action Initialized;
        public static event Action Updating;
        public static event Action LateUpdating;
        public static event Action FixedUpdating;
        public static event Action Shuttingdown;
        /// <summary>
        /// Raised from Pause with the same flag passed to OnPause, even before initialization.
        /// </summary>
        public static event Action<bool> AppPaused;

        /// <summary>
        /// true continue quit, false stop quit.
        /// </summary>
        public static event Action<Whether> QuitGuard;

        public static bool IsInitialized
        {
            get
            {
                // Reports false when no App instance exists yet, instead of reading the flag from
                // a missing instance.
                if (Singleton<App>.Instance == null)
                    return false;
                return Singleton<App>.Instance.isInitialized;
            }
        }

        /// <summary>
        /// Delegates the lookup to the Launcher's platform object; App adds no parsing of its own.
        /// </summary>
        public static string GetAppArg(string key)
        {
            return Launcher.Platform.GetAppArg(key);
        }

        /// <summary>
        /// Shutdown the app.
        /// </summary>
        public static bool Quit()
        {
            // Quitting before initialization or during shutdown reports success without doing
            // anything.
            if (!Singleton<App>.Instance.isInitialized || Singleton<App>.Instance.isShuttingdown)
                return true;

            if (QuitGuard != null)
            {
                // Built in And mode starting from true, and every handler gets this one instance.
                // Quitting goes ahead only if its Value is still true after all of them ran.
                Whether guard = new Whether(Whether.Mode.And, true);
                QuitGuard(guard);

                if (!guard.Value)
                    return false;
            }

            // Shutdown runs first, so the lifecycle teardown finishes before CoreUtility.Quit is
            // called.
            Singleton<App>.Instance.Shutdown();
            CoreUtility.Quit();

            return true;
        }

        /// <summary>
        /// Handling when shut-down.
        /// </summary>
        public void Shutdown()
        {
            if (!isInitialized || isShuttingdown)
                return;

            // The scene object list is taken once, before OnShutdown, so both broadcasts target
            // the same set of objects.
            GameObject[] gos = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];

            // 1.
            for (int i = 0; i < gos.Length; ++i)
            {
                GameObject go = gos[i];
                // Only root objects are messaged because BroadcastMessage already walks each
                // root's children; messaging every object would deliver duplicates.
                if (go.transform.parent != null)
                    continue;

                go.BroadcastMessage("OnWillDestroy", SendMessageOptions.DontRequireReceiver);
            }

            // 2.
            isShuttingdown = true;
            OnShutdown();
            isShuttingdown = false;

            // 3.
            for (int i = 0; i < gos.Length; ++i)
            {
                GameObject go = gos[i];
                if (go.transform.parent != null)
                    continue;

                go.BroadcastMessage("OnDidDestroy", SendMessageOptions.DontRequireReceiver);
            }

            if (Shuttingdown != null)
                Shuttingdown();

            // Passes false here, while Reset and ResetEnv pass true.
            CoreFoundation.Managers.SceneManager.Shutdown(false);

            // true: reject all queued events.
            Preparing = null;
            Initializing = null;
            Initialized = null;
            Updating = null;
            LateUpdating = null;
            FixedUpdating = null;
            Shuttingdown = null;
            AppPaused = null;
            QuitGuard = null;

            // Cleared before Launcher.OnShutdown, so the frame methods stop doing work from this
            // point.
            isInitialized = false;
            SingletonComponent<Launcher>.Instance.OnShutdown();
        }

        /// <summary>
        /// Lighter teardown: it sends no OnWillDestroy or OnDidDestroy broadcasts and makes no
        /// Launcher.OnShutdown call. ReStartFinish is what sets isInitialized again afterwards.
        /// </summary>
        public virtual void Reset()
        {
            if (!isInitialized || isShuttingdown)
                return;

            isShuttingdown = true;
            OnShutdown();
            isShuttingdown = false;

            if (Shuttingdown != null)
                Shuttingdown();

            CoreFoundation.Managers.SceneManager.Shutdown(true);

            // true: reject all queued events.
            Preparing = null;
            Initializing = null;
            Initialized = null;
            Updating = null;
            LateUpdating = null;
            FixedUpdating = null;
            Shuttingdown = null;
            AppPaused = null;
            QuitGuard = null;

            isInitialized = false;
        }

        /// <summary>
        /// Lightest teardown. It skips OnShutdown and the Shuttingdown event entirely, dropping
        /// only event subscribers and then shutting the SceneManager down with true.
        /// </summary>
        public virtual void ResetEnv()
        {
            if (!isInitialized || isShuttingdown)
                return;
            isInitialized = false;
            isShuttingdown = true;
            isShuttingdown = false;

            // true: reject all queued events.
            Preparing = null;
            Initializing = null;
            Initialized = null;
            Updating = null;
            LateUpdating = null;
            FixedUpdating = null;
            Shuttingdown = null;
            AppPaused = null;
            QuitGuard = null;

            CoreFoundation.Managers.SceneManager.Shutdown(true);
        }

        /// <summary>
        /// Only re-arms isInitialized. It does not run Prepare or Initialize again, so the frame
        /// methods resume at once.
        /// </summary>
        public virtual void ReStartFinish()
        {
            isInitialized = true;
        }

        /// <summary>
        /// A null callback returns null and starts nothing. Otherwise the routine is created here
        /// and started through StartCoroutine(IEnumerator).
        /// </summary>
        public static Coroutine StartCoroutine(Func<IEnumerator> callback)
        {
            if (callback == null)
                return null;

            return StartCoroutine(callback());
        }

        public static Coroutine StartCoroutine<T>(Func<T, IEnumerator> callback, T arg)
        {
            if (callback == null)
                return null;

            return StartCoroutine(callback(arg));
        }


        /// <summary>
        /// Held in a static field so every start reuses one delegate instead of converting the
        /// method group each time.
        /// </summary>
        static Func<IEnumerator, IEnumerator> coroutineWrapper = CoroutineWrapper;

        /// <summary>
        /// Logs an error and returns null when no Launcher exists. Otherwise the routine runs on
        /// the Launcher, wrapped by CoroutineWrapper.
        /// </summary>
        public static Coroutine StartCoroutine(IEnumerator routine)
        {
            if (SingletonComponent<Launcher>.Instance == null)
            {
                Log.Error("Launcher instance is null.");
                return null;
            }

            return SingletonComponent<Launcher>.Instance.StartCoroutine(coroutineWrapper(routine));
        }

        public static void StopCoroutine(Coroutine coroutine)
        {
            if (SingletonComponent<Launcher>.Instance == null)
            {
                Log.Error("Launcher instance is null.");
                return;
            }

            SingletonComponent<Launcher>.Instance.StopCoroutine(coroutine);
        }

        public static void StopCoroutine(IEnumerator iter)
        {
            if (SingletonComponent<Launcher>.Instance == null)
            {
                Log.Error("Launcher instance is null.");
                return;
            }

            SingletonComponent<Launcher>.Instance.StopCoroutine(iter);
        }
        #endregion

        #region [Properties and Methods for the lifecycle mananger]
        /// <summary>
        /// Drains OnPreparing step by step. Skipped ends the hook, and a yielded true ends it as
        /// done. A yielded false makes this coroutine yield CoroutineState.Failed, and any other
        /// value passes to the caller. The Preparing event then fails the stage when its Whether
        /// ends false.
        /// </summary>
        internal IEnumerator Prepare()
        {
            if (isInitialized)
                yield return true;

            IEnumerator iter = OnPreparing();
            while (iter.MoveNext())
            {
                if (CoreUtility.Is(iter.Current, CoroutineState.Skipped))
                    break;

                if (CoreUtility.Is<bool>(iter.Current))
                {
                    if ((bool)iter.Current)
                        break;
                    yield return CoroutineState.Failed;
                }
                yield return iter.Current;
            }
            if (Preparing != null)
            {
                Whether result = new Whether(Whether.Mode.And, true);
                Preparing(result);
                if (!result.Value)
                    yield return CoroutineState.Failed;
            }
        }


        internal IEnumerator Initialize()
        {
            if (isInitialized)
                yield return true;

            // Declared null first so the lambda can refer to itself and unsubscribe on its first
            // call.
            Action<Launcher> initializedCallback = null;
            initializedCallback = (Launcher instance) =>
            {
                // remove this callback at next time.
                Launcher.Initialized -= initializedCallback;

                // continue initialization.
                isInitialized = true;
                OnInitialized();

                // OnInitialized may tear the app down again, for example through Reset, which
                // clears isInitialized; the Initialized event is then skipped.
                if (isInitialized && Initialized != null)
                    Initialized();
            };
            Launcher.Initialized += initializedCallback;

            // Scene manager initialization runs before the app's own OnInitializing hook. Skipped
            // ends it early, and every other value passes to the caller.
            IEnumerator iter = CoreFoundation.Managers.SceneManager.Initialize();
            while (iter.MoveNext())
            {
                if (CoreUtility.Is(iter.Current, CoroutineState.Skipped))
                    break;
                yield return iter.Current;
            }

            iter = OnInitializing();
            while (iter.MoveNext())
            {
                if (CoreUtility.Is(iter.Current, CoroutineState.Skipped))
                    break;

                if (CoreUtility.Is<bool>(iter.Current))
                {
                    if ((bool)iter.Current)
                        break;
                    yield return CoroutineState.Failed;
                }
                yield return iter.Current;
            }
            if (Initializing != null)
            {
                Whether result = new Whether(Whether.Mode.And, true);
                Initializing(result);
                if (!result.Value)
                    yield return CoroutineState.Failed;
            }

            // A missing main camera fails initialization even when every hook and handler
            // succeeded.
            if (CoreFoundation.Managers.CameraManager.Main == null)
            {
                Log.Error("The main camera is not set.\nThe main camera can be set up by the CameraManager component.");
                yield return CoroutineState.Failed;
            }
        }

        /// <summary>
        /// Fixed per-frame order: atoms, input, OnUpdate, Updating handlers, then scenes, so app
        /// code and handlers see this frame's input. Updating handlers run outside any profiler
        /// sample.
        /// </summary>
        internal void Update()
        {
            if (!isInitialized)
                return;

            CoreFoundation.Profiler.BeginSample("AtomManager.Update");
            CoreFoundation.Atomic.AtomManager.Update();
            CoreFoundation.Profiler.EndSample();

            CoreFoundation.Profiler.BeginSample("InputManager.Update");
            CoreFoundation.Inputs.InputManager.Update();
            CoreFoundation.Profiler.EndSample();

            CoreFoundation.Profiler.BeginSample("App.Update");
            OnUpdate();
            CoreFoundation.Profiler.EndSample();

            if (Updating != null)
                Updating();

            CoreFoundation.Profiler.BeginSample("SceneManager.Update");
            CoreFoundation.Managers.SceneManager.Update();
            CoreFoundation.Profiler.EndSample();
        }

        internal void LateUpdate()
        {
            if (!isInitialized)
                return;

            OnLateUpdate();

            if (LateUpdating != null)
                LateUpdating();
        }

        internal void FixedUpdate()
        {
            if (!isInitialized)
                return;

            OnFixedUpdate();

            if (FixedUpdating != null)
                FixedUpdating();
        }

        /// <summary>
        /// Not gated by isInitialized, unlike the frame methods, so pause changes reach OnPause at
        /// any time.
        /// </summary>
        internal void Pause(bool paused)
        {
            OnPause(paused);

            if (AppPaused != null)
                AppPaused(paused);
        }

        /// <summary>
        /// The default hook yields a single null, which Prepare passes to its caller.
        /// </summary>
        protected virtual IEnumerator OnPreparing() { yield return null; }

        protected virtual IEnumerator OnInitializing() { yield return null; }

        protected virtual void OnInitialized() { }

        protected virtual void OnUpdate() { }

        protected virtual void OnLateUpdate() { }

        protected virtual void OnFixedUpdate() { }

        protected virtual void OnPause(bool paused) { }

        protected virtual void OnShutdown() { }

        protected App() { }

        /// <summary>
        /// Forwards each yielded value to Unity and stops at the first CoroutineState of any kind
        /// without forwarding it. For example, a routine yielding null, Failed, null ends after the
        /// first null.
        /// </summary>
        private static IEnumerator CoroutineWrapper(IEnumerator iter)
        {
            while (iter.MoveNext())
            {
                if (CoreUtility.Is<CoroutineState>(iter.Current))
                    yield break;
                yield return iter.Current;
            }
        }

        #endregion
    }
}
