/*
 * Drives the background bundle download through the first scene. Each test builds launcher data
 * whose app setup list holds BundleBGDownLoadSetup with an isOpen flag and the loopback server's
 * URL. It then starts the app with a screen that adds BundleBGDownLoadManger under Launcher/UIRoot
 * and wires the manager to the shared message box. The package holds only "ui", and Publish puts
 * "extra" on the server, so the server's contents decide whether a fetch fails and opens the box
 * or succeeds after Retry. Other tests turn on one manager setting and read the copied bundles or
 * the used-asset and used-bundle logs from disk.
 */
using System;
using System.IO;
using System.Linq;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Helpers;
using Tests.CoreFoundation.Assets;
using UnityEngine;
using Xunit;

namespace Tests.SDKs
{
    /// <summary>
    /// The background download as a game's first scene opens it: BundleBGDownLoadSetup (an app setup of the platform
    /// setting) and the download failure box under Launcher/UIRoot, against the test's own server.
    /// </summary>
    public class BackgroundDownloadTests : ScreenTest
    {
        /// <summary>
        /// Assigned by Screen while StartApp builds the launcher, so it stays null until a test has
        /// started the app.
        /// </summary>
        private BundleBGDownLoadManger manager;

        public BackgroundDownloadTests()
        {
            // Both bundles get version "1", which is the suffix BundleFolders.Text shows for their
            // assets, as in "assets/extra/hall.txt@1".
            this.set.Add("ui", BundleSet.Default, "1", "assets/ui/title.txt");
            this.set.Add("extra", BundleSet.Default, "1", "assets/extra/hall.txt");
            // Only "ui" is named for the built-in folder at 1.0.0, so "extra" is the bundle the
            // tests treat as missing from the package and fetch from the server.
            this.set.Write(this.folders.Builtin, "1.0.0", "ui");
            // The hasBundleList resource holds the id of "ui" alone.
            Resources.Register("hasBundleList", new TextAsset(this.set["ui"].Id.ToString()));
        }

        [Fact]
        public void BackgroundDownloadFetchesWhatThePackageLacksAndTellsItsManager()
        {
            StartApp(this.Launcher(true), this.Screen);
            Assert.True(BundleBGDownLoad.IsOpen);
            Assert.Equal(this.server.Url, BundleBGDownLoad.DownloadURL);
            Assert.True(this.manager.enabled);

            // The server lacks the bundle at first: the failure opens the box, and its retry fetches the bundle.
            BundleBGDownLoad.BeginBGDownLoad = true;
            // Pump returns whether the condition came true, so this fails unless a failed download
            // opened the box while extra.bundle was absent from the server.
            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            Assert.Equal("资源下载失败,请检查网络", this.messageText.text);
            // Publishing before the click makes the retried request succeed.
            this.Publish();
            Click(this.retry);
            Assert.True(this.server.Pump(() => Get<string>(this.manager, "strDownLoadCompletedPor").Length > 0));
            // The progress text is caught at its first non-empty value, before the single bundle
            // is counted, so it reads 0 of 1.
            Assert.Equal("下载中:0/1", Get<string>(this.manager, "strDownLoadCompletedPor"));
            Assert.Equal(this.set["extra"].Bytes(), File.ReadAllBytes(Path.Combine(this.folders.External, "extra.bundle")));
            Assert.Equal(2, BundleBGDownLoad.BGDownLoadState());
            Assert.False(this.messageBox.activeSelf);
        }

        [Fact]
        public void ClosedBackgroundDownloadDisablesItsManager()
        {
            StartApp(this.Launcher(false), this.Screen);

            // With isOpen false nothing is fetched, so a synchronous load of an asset found only
            // in the missing bundle returns null.
            Assert.False(BundleBGDownLoad.IsOpen);
            Assert.False(this.manager.enabled);
            Assert.Null(AssetManager.Load("assets/extra/hall.txt"));
        }

        [Fact]
        public void FailedDownloadOpensTheBoxWhoseRetryFetchesTheBundle()
        {
            StartApp(this.Launcher(true), this.Screen);
            // Asking for an asset of the missing bundle starts the download that the still-empty
            // server fails.
            AssetHandle hall = AssetManager.LoadAsync("assets/extra/hall.txt");

            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            Assert.Equal("资源下载失败,请检查网络", this.messageText.text);
            // A download failure offers Retry and Quit but not OK, and the load stays pending
            // instead of failing.
            Assert.True(this.retry.activeSelf);
            Assert.True(this.quit.activeSelf);
            Assert.False(this.ok.activeSelf);
            Assert.False(hall.IsCompleted);

            this.Publish();
            Click(this.retry);
            // The box closes at the click, before the retried download finishes.
            Assert.False(this.messageBox.activeSelf);
            Assert.True(this.server.Pump(() => hall.IsCompleted));
            Assert.Equal("assets/extra/hall.txt@1", BundleFolders.Text(hall.Asset));
        }

        [Fact]
        public void LowStorageOpensTheWarningOnceAtTheNextPoll()
        {
            StartApp(this.Launcher(true), this.Screen);
            // Frames for one detectionTime at 30 frames per unit plus two spare, so a
            // detectionTime of 1 gives 32.
            int poll = (int)(this.manager.detectionTime * 30) + 2;
            Assert.False(EngineLoop.RunUntil(() => this.messageBox.activeSelf, poll));

            // Raising SDReadSystemSize to the largest long makes the next check warn with
            // minSDReadText.
            this.manager.SDReadSystemSize = long.MaxValue;
            Assert.True(EngineLoop.RunUntil(() => this.messageBox.activeSelf, poll));
            Assert.Equal(this.manager.minSDReadText, this.messageText.text);
            Assert.True(this.ok.activeSelf);
            Assert.False(this.retry.activeSelf);
            Assert.False(this.quit.activeSelf);
            Click(this.ok);
            Assert.False(this.messageBox.activeSelf);
            // After OK a further full poll window passes without the box reopening, which shows
            // the warning comes only once.
            Assert.False(EngineLoop.RunUntil(() => this.messageBox.activeSelf, poll));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CopyUsedBundleCopiesEachBundleLoadedInTheEditor(bool copy)
        {
            // The platform is set to the editor before start-up, since the test checks copies made
            // in the editor.
            Application.platform = RuntimePlatform.WindowsEditor;
            StartApp(this.Launcher(true), this.Screen("isCopyUsedBundle", copy));
            Assert.Equal("assets/ui/title.txt@1", BundleFolders.Text(BundleFolders.Await(AssetManager.LoadAsync("assets/ui/title.txt")).Asset));
            // The copy lands under Root/Temp/first only when isCopyUsedBundle was set.
            Assert.Equal(copy, File.Exists(Path.Combine(this.folders.Root, "Temp", "first", "ui.bundle")));
        }

        [Fact]
        public void UsedAssetLogHoldsEachAssetTheDefaultLoaderLoadsOnce()
        {
            // Registered without ".txt" but loaded below with it, so the default loader must find
            // them by the path without its extension.
            Resources.Register("assets/ui/title", new TextAsset("title"));
            Resources.Register("assets/ui/logo", new TextAsset("logo"));
            StartApp(this.Launcher(true, "CoreFoundation.Assets.AssetDefaultLoader"), this.Screen("isWriteUsedAsset"));
            foreach (string name in new[] { "assets/ui/title.txt", "assets/ui/logo.txt", "assets/ui/title.txt" })
            {
                Assert.NotNull(BundleFolders.Await(AssetManager.LoadAsync(name)).Asset);
            }

            // Title is loaded twice but logged once, in the order of the first loads.
            Assert.Equal(new[] { "assets/ui/title.txt", "assets/ui/logo.txt" }, File.ReadAllLines(Path.Combine(this.folders.External, "UsedAsset.txt")));
        }

        [Fact]
        public void UsedBundleLogHoldsEachLoadedBundlesHashOnce()
        {
            // Published first so that loading the hall asset can fetch "extra".
            this.Publish();
            StartApp(this.Launcher(true), this.Screen("isWriteUsedAB"));
            foreach (string name in new[] { "assets/ui/title.txt", "assets/extra/hall.txt", "assets/ui/title.txt" })
            {
                AssetHandle handle = AssetManager.LoadAsync(name);
                Assert.True(this.server.Pump(() => handle.IsCompleted));
            }

            // Each line is the PathHashCode of "original/" plus the bundle name rather than the
            // name itself, in load order, with the repeated "ui" load left out.
            Assert.Equal(new[] { this.set["ui"], this.set["extra"] }.Select(b => IOHelper.PathHashCode("original/" + b.Name).ToString()),
                File.ReadAllLines(Path.Combine(this.folders.External, "UsedAB.txt")));
        }

        /// <summary>The server's bundles folder holds what the package lacks.</summary>
        private void Publish()
        {
            Directory.CreateDirectory(Path.Combine(this.folders.Server, "bundles"));
            File.WriteAllBytes(Path.Combine(this.folders.Server, "bundles", "extra.bundle"), this.set["extra"].Bytes());
        }

        /// <summary>
        /// The dataSet pairs keys and values by position: type 2 goes with boolValue and type 3
        /// with stringValue. The flag is written as a JSON literal because bool.ToString would give
        /// "True".
        /// </summary>
        private string Launcher(bool open, string loaderClass = BundleLoaderClass)
        {
            return LauncherData(loaderClass, "\"appSetupList\":[{\"className\":\"BundleBGDownLoadSetup\","
                + "\"dataSet\":{\"keys\":[\"isOpen\",\"remoteUrl\"],\"values\":[{\"type\":2,\"boolValue\":" + (open ? "true" : "false")
                + "},{\"type\":3,\"stringValue\":\"" + this.server.Url + "\"}]}}]");
        }

        /// <summary>Launcher/UIRoot/BundleBGDownLoadManger as the scene holds it, with its message box.</summary>
        private void Screen(GameObject launcher)
        {
            this.manager = this.MessageScreen(launcher, "BundleBGDownLoadManger").AddComponent<BundleBGDownLoadManger>();
            // Each string names the manager field that receives that part of the box.
            Set(this.manager, "messageBox", this.messageBox);
            Set(this.manager, "messageText", this.messageText);
            Set(this.manager, "messageOK", this.ok);
            Set(this.manager, "messageRetry", this.retry);
            Set(this.manager, "messageQuit", this.quit);
        }

        /// <summary>The manager's screen with one of its settings set.</summary>
        private Action<GameObject> Screen(string setting, bool on = true)
        {
            // Returned as an Action<GameObject> so StartApp can run it on the launcher it builds.
            // The setting is applied after Screen has created the manager, and because "on"
            // defaults to true, Screen("isWriteUsedAB") turns that setting on.
            return launcher =>
            {
                this.Screen(launcher);
                Set(this.manager, setting, on);
            };
        }
    }
}
