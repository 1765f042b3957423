/*
 * Runs the hot update through the first scene. Each test builds the update screen under
 * Launcher/UIRoot and wires BundleUpdateViewer's fields and button handlers to the shared message
 * box, a slider, tips text and two foreground images. It then starts either the updater setup
 * pointed at the loopback server or plain launcher data. The package holds "ui" and "level" at
 * 1.0.0, and Publish serves an app version, an asset version and a level bundle rebuilt at version
 * 2. These versions decide whether the screen asks to download, sends the player to a new app,
 * retries, or only fades its foregrounds.
 */
using System.Collections.Generic;
using System.IO;
using CoreFoundation;
using CoreFoundation.Assets;
using Example;
using Tests.CoreFoundation.Assets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.SDKs
{
    /// <summary>
    /// The hot update as a game's first scene runs it: BundleUpdaterSetup (an app setup of the platform setting) and
    /// the update screen under Launcher/UIRoot, against the test's own server.
    /// </summary>
    public class UpdateScreenTests : ScreenTest
    {
        private Slider progress;
        private Text tips;
        /// <summary>
        /// The two foregrounds fade against each other in store-review mode.
        /// </summary>
        private RawImage foreground;
        private RawImage foreground2;

        public UpdateScreenTests()
        {
            this.set.Add("ui", BundleSet.Default, "1", "assets/ui/title.txt");
            this.set.Add("level", BundleSet.FromFile, "1", "assets/level/map.txt");
            // Both bundles go into the built-in folder at 1.0.0.
            this.set.Write(this.folders.Builtin, "1.0.0");
        }

        [Fact]
        public void UpdateScreenConfirmsDownloadsAndCompletesTheUpdate()
        {
            // Same app version with asset version 1.0.1, so only the level bundle differs.
            this.Publish("1.0.0");
            FirstScene.Build(this.UpdaterLauncher(), true, this.UpdateScreen);

            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            // This is messageNoticeFormat filled with the download size in KB.
            Assert.Matches("^Download [0-9.]+ KB\\?$", this.messageText.text);
            Assert.True(this.ok.activeSelf);
            Assert.False(this.retry.activeSelf);

            Click(this.ok);
            Assert.False(this.messageBox.activeSelf);
            // OK starts the download, and pumping until App.IsInitialized covers both the download
            // and start-up.
            Assert.True(this.server.Pump(() => App.IsInitialized));
            Assert.StartsWith("1.0.1", File.ReadAllText(Path.Combine(this.folders.External, "version.txt")));
            // The asset now comes from the rebuilt bundle, version 2.
            Assert.Equal("assets/level/map.txt@2", BundleFolders.Text(AssetManager.Load("assets/level/map.txt")));
            Assert.Equal("1.0.1", BuglyAgent.Version);
        }

        [Fact]
        public void UpdateScreenFillsItsBarUpToTheLaunchersStepAndShowsTips()
        {
            StartApp(FirstScene.LauncherData, this.UpdateScreen);
            // Without BundleUpdaterSetup the bar starts between 1% and half full and reaches 1
            // within 40 frames.
            Assert.InRange(this.progress.value, 0.01f, 0.5f);

            EngineLoop.Frames(40);
            Assert.Equal(1f, this.progress.value);
            // Tips come from completedTipsList with " …" appended, and the next tip shows 30
            // frames later.
            Assert.Equal("Loading the world …", this.tips.text);
            EngineLoop.Frames(30);
            Assert.Equal("Almost there …", this.tips.text);
        }

        [Fact]
        public void UpdateScreenRetriesAFailedCheckThenSendsAnExpiredAppToItsDownloadOrQuits()
        {
            // Nothing is published yet, so the check fails with downloadConfig and offers Retry
            // but not OK.
            FirstScene.Build(this.UpdaterLauncher(), true, this.UpdateScreen);

            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            Assert.Equal("Config failed", this.messageText.text);
            Assert.True(this.retry.activeSelf);
            Assert.False(this.ok.activeSelf);

            // A different app version, 2.0.0, makes the retried check show needDownloadApp with OK
            // instead of bundle downloads.
            this.Publish("2.0.0");
            Click(this.retry);
            Assert.False(this.messageBox.activeSelf);
            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            Assert.Equal("New app", this.messageText.text);
            Assert.True(this.ok.activeSelf);
            Assert.False(this.retry.activeSelf);

            Click(this.ok);
            // OK opens the app URL that Publish gave (the server URL plus "app"), and start-up
            // does not go on.
            Assert.Equal(new[] { this.server.Url + "app" }, Application.OpenedUrls);
            Assert.False(App.IsInitialized);
            Click(this.quit);
            // Quit takes effect on the next frame.
            EngineLoop.Frame();
            Assert.True(EngineLoop.HasQuit);
        }

        [Fact]
        public void StoreReviewModeLoopsTheForegroundFadesWhenNothingIsToUpdate()
        {
            // The AppAudit preference set to "Auditing" selects store-review mode.
            PlayerPrefs.SetString("AppAudit", "Auditing");
            // An asset version of 1.0.0 leaves nothing to download, so version.txt is never
            // written and the bar stays hidden.
            this.Publish("1.0.0", "1.0.0");
            FirstScene.Build(this.UpdaterLauncher(), true, this.UpdateScreen);
            Assert.True(this.server.Pump(() => App.IsInitialized));
            Assert.False(File.Exists(Path.Combine(this.folders.External, "version.txt")));
            Assert.False(this.progress.gameObject.activeSelf);

            // After 160 frames the two alphas have swapped, and after 160 more they are back,
            // which shows the fade loops.
            EngineLoop.Frames(160);
            Assert.Equal(new[] { 0f, 1f }, new[] { this.foreground.color.a, this.foreground2.color.a });
            EngineLoop.Frames(160);
            Assert.Equal(new[] { 1f, 0f }, new[] { this.foreground.color.a, this.foreground2.color.a });
        }

        /// <summary>The server's update for this platform: the app version, then the asset version whose level bundle changed.</summary>
        private void Publish(string appVersion, string assetVersion = "1.0.1")
        {
            BundleSet update = new BundleSet();
            // The "ui" bundle is reused unchanged, so only "level" differs from the package.
            update.Bundles.Add(this.set["ui"]);
            update.Add("level", BundleSet.FromFile, "2", "assets/level/map.txt");
            // The app URL published here is what OK opens when the check asks for a new app.
            update.Publish(this.folders.Server, assetVersion, appVersion, this.server.Url + "app");
        }

        private string UpdaterLauncher()
        {
            // Type 3 carries remoteUrl as a string and type 0 carries a concurrency of 2 as an
            // int.
            return LauncherData(BundleLoaderClass, "\"appSetupList\":[{\"className\":\"BundleUpdaterSetup\","
                + "\"dataSet\":{\"keys\":[\"remoteUrl\",\"concurrency\"],\"values\":[{\"type\":3,\"stringValue\":\"" + this.server.Url
                + "\"},{\"type\":0,\"intValue\":2}]}}]");
        }

        /// <summary>Launcher/UIRoot/BundleUpdater as the scene holds it: the viewer's fields set, its buttons wired to it.</summary>
        private void UpdateScreen(GameObject launcher)
        {
            GameObject screen = this.MessageScreen(launcher, "BundleUpdater");
            BundleUpdateViewer viewer = screen.AddComponent<BundleUpdateViewer>();
            this.progress = Ui("Progress", screen.transform, typeof(Slider)).GetComponent<Slider>();
            GameObject loading = Ui("Loading", screen.transform, typeof(Text));
            // The box starts closed, so any box a test sees was opened by the viewer.
            this.messageBox.SetActive(false);
            Set(viewer, "progressSilder", this.progress);
            this.tips = Ui("Tips", screen.transform, typeof(Text)).GetComponent<Text>();
            Set(viewer, "progressTips", this.tips);
            Set(viewer, "loadObject", loading);
            this.foreground = Ui("Foreground", screen.transform, typeof(RawImage)).GetComponent<RawImage>();
            this.foreground2 = Ui("Foreground2", screen.transform, typeof(RawImage)).GetComponent<RawImage>();
            // foreground2 starts transparent, opposite the opaque foreground, so the fade swaps
            // alpha 1 and 0 between the two.
            this.foreground2.color = new Color(1f, 1f, 1f, 0f);
            Set(viewer, "foreground", this.foreground);
            Set(viewer, "foreground2", this.foreground2);
            Set(viewer, "txtLoading", loading.GetComponent<Text>());
            Set(viewer, "messageBox", this.messageBox);
            Set(viewer, "messageText", this.messageText);
            Set(viewer, "messageOk", this.ok);
            Set(viewer, "messageRetry", this.retry);
            // Tips and formats are set here so the tests can match exact strings such as "Download
            // {0}?".
            Set(viewer, "completedTipsList", new List<string> { "Loading the world", "Almost there" });
            Set(viewer, "messageNoticeFormat", "Download {0}?");
            Set(viewer, "downloadInfoTips", "{0} of {1} at {2}/s");
            Set(viewer, "downloadConfig", "Config failed");
            Set(viewer, "needDownloadApp", "New app");
            // Clicks in the tests reach the viewer only through these listeners.
            this.ok.GetComponent<Button>().onClick.AddListener(viewer.OnOKClick);
            this.retry.GetComponent<Button>().onClick.AddListener(viewer.OnRetryClick);
            this.quit.GetComponent<Button>().onClick.AddListener(viewer.OnQuitClick);
        }
    }
}
