using System;
using System.Collections.Generic;
using System.Reflection;
using CoreFoundation;
using CoreFoundation.Managers;
using UnityEngine;
using Xunit;

// The engine and the framework keep static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test starts on a fresh engine and ends with the program's own exit (OnApplicationQuit reaches the
    /// Launcher, which shuts the app down).
    /// </summary>
    public abstract class EngineTest : IDisposable
    {
        protected EngineTest()
        {
            EngineLoop.Reset();

            // A new run of the program starts without the adapters that the SDK manager made in the last one, and
            // with the voice SDK's singleton able to make itself again (it stops once the program has quit).
            SetStatic(typeof(SDKManager), "sdkList", new List<SDKAdapter>());
            SetStatic(typeof(SDKManager), "isInitialized", false);
            SDKManager.ResetEnv();
            SetStatic(typeof(YunvaIM.MonoSingleton<YunvaIM.YunVaImSDK>), "isPlaying", true);
        }

        private static void SetStatic(Type type, string field, object value)
        {
            type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
        }

        public virtual void Dispose()
        {
            Application.Quit();
            EngineLoop.Frame();
            if (SceneManager.PersistScene != null)
            {
                // A start-up that failed after the scenes were set up is never shut down by the app.
                SceneManager.Shutdown();
            }

            EngineLoop.Reset();
        }
    }

    /// <summary>Records the Launcher's static events while a test runs.</summary>
    public sealed class LauncherEvents : IDisposable
    {
        public readonly List<string> Steps = new List<string>();
        private readonly Action<Launcher> preparing;
        private readonly Action<Launcher> prepared;
        private readonly Action<Launcher> initialized;
        private readonly Action<Launcher> failed;

        public LauncherEvents()
        {
            Launcher.Preparing += this.preparing = l => this.Steps.Add("Preparing");
            Launcher.Prepared += this.prepared = l => this.Steps.Add("Prepared");
            Launcher.Initialized += this.initialized = l => this.Steps.Add("Initialized");
            Launcher.Failed += this.failed = l => this.Steps.Add("Failed");
        }

        public void Dispose()
        {
            Launcher.Preparing -= this.preparing;
            Launcher.Prepared -= this.prepared;
            Launcher.Initialized -= this.initialized;
            Launcher.Failed -= this.failed;
        }
    }
}
