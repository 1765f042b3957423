// The example host: plays the engine's part for the Launcher. It builds what a game's first scene holds, plays
// frames until the app is initialized, runs some frames of app updates and quits through App.Quit(), printing
// each lifecycle step it sees.
using System;
using System.Collections;
using CoreFoundation;
using CoreFoundation.Managers;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The example's entry class: the Launcher creates it by name and drives its lifecycle.
    /// </summary>
    public class ExampleApp : App
    {
        public static int Updates;

        protected override IEnumerator OnPreparing()
        {
            Console.WriteLine("App prepared");
            yield break;
        }

        protected override IEnumerator OnInitializing()
        {
            Console.WriteLine("SDKs initialized: " + SDKManager.IsInitialized);
            yield break;
        }

        protected override void OnInitialized()
        {
            Console.WriteLine("App initialized");
        }

        protected override void OnUpdate()
        {
            Updates++;
            Console.WriteLine("App update " + Updates);
        }

        protected override void OnShutdown()
        {
            Console.WriteLine("App shutdown");
        }
    }

    /// <summary>
    /// What a game's first scene holds: the Launcher with its platform setting, and the main camera with its
    /// CameraManager. Serialized fields are filled from the scene's data before the objects wake, as the engine
    /// does when it loads a scene.
    /// </summary>
    public static class FirstScene
    {
        public const string LauncherData = "{\"entryClass\":\"Example.ExampleApp\",\"defaultSetting\":"
            + "{\"loaderClass\":\"CoreFoundation.Assets.AssetDefaultLoader\",\"debugLevel\":3}}";

        /// <summary>content adds what else the scene holds under the Launcher (update screens...) before it wakes.</summary>
        public static Launcher Build(string launcherData = LauncherData, bool mainCamera = true, Action<GameObject> content = null)
        {
            GameObject launcherObject = new GameObject("Launcher");
            GameObject cameraObject = new GameObject("Main Camera");
            launcherObject.SetActive(false);
            cameraObject.SetActive(false);
            Launcher launcher = launcherObject.AddComponent<Launcher>();
            JsonUtility.FromJsonOverwrite(launcherData, launcher);
            cameraObject.AddComponent<Camera>();
            JsonUtility.FromJsonOverwrite("{\"mainCamera\":" + (mainCamera ? "true" : "false") + "}", cameraObject.AddComponent<CameraManager>());
            content?.Invoke(launcherObject);
            launcherObject.SetActive(true);
            cameraObject.SetActive(true);
            return launcher;
        }
    }

    public static class Program
    {
        public static int Main()
        {
            Launcher.Preparing += launcher => Console.WriteLine("Loader prepared");
            Launcher.Prepared += launcher => Console.WriteLine("Loader initialized, app created");
            Launcher.Initialized += launcher => Console.WriteLine("Launcher initialized");
            Launcher.Failed += launcher => Console.WriteLine("Start-up failed");
            FirstScene.Build();
            if (!EngineLoop.RunUntil(() => App.IsInitialized, 600))
            {
                return 1;
            }

            EngineLoop.Frames(3);
            Console.WriteLine("Quit: " + App.Quit());
            EngineLoop.Frame();
            Console.WriteLine("Engine quit: " + EngineLoop.HasQuit);
            return EngineLoop.HasQuit ? 0 : 1;
        }
    }
}
