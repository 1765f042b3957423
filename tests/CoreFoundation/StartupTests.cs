/*
 * Runs the Launcher's start-up from a built first scene and checks the steps that LauncherEvents
 * records, the objects that start-up creates, and failure when the entry class, main camera or
 * loader is missing. The later tests cover the app after start-up: a QuitGuard refusing a quit,
 * Reset pausing updates until ReStartFinish, pause reaching AppPaused, and app arguments becoming
 * fixed once setup ends.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Managers;
using Example;
using NativeSdks;
using UnityEngine;
using Xunit;
using YunvaIM;

namespace Tests.CoreFoundation
{
    /// <summary>The start-up that the Launcher runs from a game's first scene, and the app's lifecycle after it.</summary>
    public class StartupTests : EngineTest
    {
        [Fact]
        public void StartupReachesAppInitializedWithEveryAdapterInPriorityOrder()
        {
            using (LauncherEvents events = new LauncherEvents())
            {
                StartApp();

                // A full start-up passes through Preparing, Prepared and Initialized in that
                // order.
                Assert.Equal(new[] { "Preparing", "Prepared", "Initialized" }, events.Steps);
                Assert.IsType<ExampleApp>(Singleton<App>.Instance);
                Assert.IsType<AssetDefaultLoader>(AssetManager.Loader);
                Assert.True(SDKManager.IsInitialized);
                Transform launcher = Launcher.Instance.transform;
                // The first child of the launcher must be the Account37SDKReceiver.
                Assert.Equal("Account37SDKReceiver", launcher.GetChild(0).name);
                Assert.NotNull(launcher.Find("MiscMsgObj"));
                Assert.NotNull(launcher.Find("UMengMsgObj"));
                Assert.Equal("YOUR_YUNVA_APP_ID", YvLoginInit.AppId);
                Assert.NotNull(YunVaImSDK.instance);
                Assert.NotNull(CameraManager.Main);
                Assert.Equal("Persist", SceneManager.PersistScene.Name);
                int updates = ExampleApp.Updates;
                // Each frame after start-up runs the app's update once: two frames add 2.
                EngineLoop.Frames(2);
                Assert.Equal(updates + 2, ExampleApp.Updates);
            }
        }

        [Theory]
        [InlineData("{\"entryClass\":\"Example.NoSuchApp\",\"defaultSetting\":{\"loaderClass\":\"CoreFoundation.Assets.AssetDefaultLoader\"}}", true)]
        [InlineData(FirstScene.LauncherData, false)]
        public void StartupFailsWithoutEntryClassOrMainCamera(string launcherData, bool mainCamera)
        {
            using (LauncherEvents events = new LauncherEvents())
            {
                FirstScene.Build(launcherData, mainCamera);
                // Thirty frames give start-up time to reach Failed; Initialized must never appear.
                EngineLoop.Frames(30);

                Assert.Contains("Failed", events.Steps);
                Assert.DoesNotContain("Initialized", events.Steps);
                Assert.False(App.IsInitialized);
            }
        }

        [Fact]
        public void LoaderThatDoesNotExistStopsBeforePreparing()
        {
            using (LauncherEvents events = new LauncherEvents())
            {
                // With a loader class that does not exist, no loader is set and not even Preparing
                // is recorded.
                FirstScene.Build(LauncherData("NoSuchLoader"));
                EngineLoop.Frames(10);

                Assert.Null(AssetManager.Loader);
                Assert.Empty(events.Steps);
            }
        }

        [Fact]
        public void QuitGuardThatRefusesStopsTheQuit()
        {
            StartApp();
            // A guard that calls Failed is enough to refuse the quit.
            System.Action<Whether> refuse = guard => guard.Failed();
            App.QuitGuard += refuse;

            // A refused quit answers false, and after a frame the app is still initialized and no
            // quit has been requested.
            Assert.False(App.Quit());
            EngineLoop.Frame();
            Assert.True(App.IsInitialized);
            Assert.False(Application.QuitRequested);

            App.QuitGuard -= refuse;
            // Once the guard is removed, the quit goes ahead: the next frame leaves the app
            // uninitialized and the loop quit.
            Assert.True(App.Quit());
            EngineLoop.Frame();
            Assert.False(App.IsInitialized);
            Assert.True(EngineLoop.HasQuit);
        }

        [Fact]
        public void ResetStopsUpdatesUntilRestartFinishes()
        {
            StartApp();
            App app = Singleton<App>.Instance;

            // After Reset, three frames run without any app update and the app reports itself
            // uninitialized.
            app.Reset();
            int updates = ExampleApp.Updates;
            EngineLoop.Frames(3);
            Assert.False(App.IsInitialized);
            Assert.Equal(updates, ExampleApp.Updates);

            // ReStartFinish brings the app back: three more frames give three updates.
            app.ReStartFinish();
            EngineLoop.Frames(3);
            Assert.True(App.IsInitialized);
            Assert.Equal(updates + 3, ExampleApp.Updates);
        }

        [Fact]
        public void PauseReachesTheApp()
        {
            List<bool> paused = new List<bool>();
            StartApp();
            App.AppPaused += paused.Add;

            EngineLoop.Pause(true);
            EngineLoop.Pause(false);

            Assert.Equal(new[] { true, false }, paused);
        }

        [Fact]
        public void AppArgumentsCanBeSetOnlyWhileSetupsRun()
        {
            // argsKey and argsVal pair by index, so ChannelName starts as "37".
            StartApp(LauncherData(setting: "\"argsKey\":[\"ChannelName\"],\"argsVal\":[\"37\"]"));

            // Start-up is over, so this call is ignored and the value stays "37".
            Launcher.SetAppArg("ChannelName", "other");

            Assert.False(Launcher.CanSetAppArg);
            Assert.Equal("37", App.GetAppArg("ChannelName"));
        }
    }
}
