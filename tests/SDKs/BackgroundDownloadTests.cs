using System.IO;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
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
        private BundleBGDownLoadManger manager;

        public BackgroundDownloadTests()
        {
            this.set.Add("ui", BundleSet.Default, "1", "assets/ui/title.txt");
            this.set.Add("extra", BundleSet.Default, "1", "assets/extra/hall.txt");
            this.set.Write(this.folders.Builtin, "1.0.0", "ui");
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
            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            Assert.Equal("资源下载失败,请检查网络", this.messageText.text);
            this.Publish();
            Click(this.retry);
            Assert.True(this.server.Pump(() => Get<string>(this.manager, "strDownLoadCompletedPor").Length > 0));
            Assert.Equal("下载中:0/1", Get<string>(this.manager, "strDownLoadCompletedPor"));
            Assert.Equal(this.set["extra"].Bytes(), File.ReadAllBytes(Path.Combine(this.folders.External, "extra.bundle")));
            Assert.Equal(2, BundleBGDownLoad.BGDownLoadState());
            Assert.False(this.messageBox.activeSelf);
        }

        [Fact]
        public void ClosedBackgroundDownloadDisablesItsManager()
        {
            StartApp(this.Launcher(false), this.Screen);

            Assert.False(BundleBGDownLoad.IsOpen);
            Assert.False(this.manager.enabled);
            Assert.Null(AssetManager.Load("assets/extra/hall.txt"));
        }

        [Fact]
        public void FailedDownloadOpensTheBoxWhoseRetryFetchesTheBundle()
        {
            StartApp(this.Launcher(true), this.Screen);
            AssetHandle hall = AssetManager.LoadAsync("assets/extra/hall.txt");

            Assert.True(this.server.Pump(() => this.messageBox.activeSelf));
            Assert.Equal("资源下载失败,请检查网络", this.messageText.text);
            Assert.True(this.retry.activeSelf);
            Assert.True(this.quit.activeSelf);
            Assert.False(this.ok.activeSelf);
            Assert.False(hall.IsCompleted);

            this.Publish();
            Click(this.retry);
            Assert.False(this.messageBox.activeSelf);
            Assert.True(this.server.Pump(() => hall.IsCompleted));
            Assert.Equal("assets/extra/hall.txt@1", BundleFolders.Text(hall.Asset));
        }

        /// <summary>The server's bundles folder holds what the package lacks.</summary>
        private void Publish()
        {
            Directory.CreateDirectory(Path.Combine(this.folders.Server, "bundles"));
            File.WriteAllBytes(Path.Combine(this.folders.Server, "bundles", "extra.bundle"), this.set["extra"].Bytes());
        }

        private string Launcher(bool open)
        {
            return LauncherData(BundleLoaderClass, "\"appSetupList\":[{\"className\":\"BundleBGDownLoadSetup\","
                + "\"dataSet\":{\"keys\":[\"isOpen\",\"remoteUrl\"],\"values\":[{\"type\":2,\"boolValue\":" + (open ? "true" : "false")
                + "},{\"type\":3,\"stringValue\":\"" + this.server.Url + "\"}]}}]");
        }

        /// <summary>Launcher/UIRoot/BundleBGDownLoadManger as the scene holds it, with its message box.</summary>
        private void Screen(GameObject launcher)
        {
            this.manager = this.MessageScreen(launcher, "BundleBGDownLoadManger").AddComponent<BundleBGDownLoadManger>();
            Set(this.manager, "messageBox", this.messageBox);
            Set(this.manager, "messageText", this.messageText);
            Set(this.manager, "messageOK", this.ok);
            Set(this.manager, "messageRetry", this.retry);
            Set(this.manager, "messageQuit", this.quit);
        }
    }
}
