using System;
using System.Collections.Generic;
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
