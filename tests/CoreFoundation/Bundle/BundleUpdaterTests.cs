/*
 * Exercises the bundle hot update end to end against a local HTTP server. The constructor builds
 * two bundle sets that share "basic" and "hud" at version 1. The local set also holds "ui" at
 * version 1 and is written as the built-in 1.0.0 content. The remote set holds "ui" at version 2
 * plus a new "map", and is published as content 1.0.1 for app 1.0.0. Each test starts the app,
 * then Queue runs a BundleUpdater coroutine whose Detected, Completed and Failed events land as
 * strings in one list. Server.Pump plays frames until that list reaches the count the test
 * expects.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using Tests.CoreFoundation.Assets;
using Xunit;
using static Tests.CoreFoundation.Assets.BundleFolders;

namespace Tests.CoreFoundation.Bundle
{
    /// <summary>The hot update against the test's own loopback server, pointed at through BundleUpdater.Initialize.</summary>
    public class BundleUpdaterTests : BundleTest
    {
        private readonly LoopbackServer server;
        private readonly BundleSet local = new BundleSet();
        private readonly BundleSet remote = new BundleSet();
        /// <summary>
        /// Filled in order by Queue's handlers as "Detected &lt;bytes&gt;", "Completed" or "Failed
        /// &lt;error&gt; &lt;message&gt;", so tests can assert on both order and text.
        /// </summary>
        private readonly List<string> events = new List<string>();

        public BundleUpdaterTests()
        {
            this.server = this.folders.Serve();
            foreach (BundleSet set in new[] { this.local, this.remote })
            {
                // Both sets get identical "basic" and "hud" entries, so these are never counted as
                // changed; the first test checks that hud.bundle is never requested.
                set.Add("basic", BundleSet.FromFile, "1", "assets/basic/shared.txt");
                set.Add("hud", BundleSet.FromFile, "1", "assets/hud/bar.txt");
                set.Basics.Add("basic");
            }

            this.local.Add("ui", BundleSet.FromFile, "1", "assets/ui/title.txt");
            // Written before the remote set diverges, so the built-in copy holds ui at version 1
            // and no map.
            this.local.Write(this.folders.Builtin, "1.0.0");
            this.remote.Add("ui", BundleSet.FromFile, "2", "assets/ui/title.txt");
            this.remote.Add("map", BundleSet.FromFile, "1", "assets/map/world.txt");
            // The remote content version 1.0.1 is newer than the built-in 1.0.0, and the app
            // version 1.0.0 matches it, so an update is offered rather than refused.
            this.Serve("1.0.1", "1.0.0");
        }

        [Fact]
        public void HotUpdateFetchesTheChangedBundlesAndTheNewVersion()
        {
            StartApp(BundleLauncher);
            BundleUpdater updater = this.Queue(new BundleUpdater(0));
            Assert.True(this.server.Pump(() => this.events.Count > 0));
            // Only ui (version 1 to 2) and map (new) differ, so the detected size is the sum of
            // those two bundles' byte lengths.
            int bytes = this.remote["ui"].Bytes().Length + this.remote["map"].Bytes().Length;
            Assert.Equal(new[] { "Detected " + bytes }, this.events);
            // Detection writes nothing; files only appear once Download is called.
            Assert.False(File.Exists(Path.Combine(this.folders.External, "ui.bundle")));
            List<float> progress = new List<float>();
            // Subscribed after detection, so only the download's progress values are collected.
            updater.Progressing += (stage, value) => progress.Add(value);

            Assert.True(updater.Download());
            Assert.True(this.server.Pump(() => this.events.Count > 1));
            Assert.Equal("Completed", this.events[1]);
            // Both bundles start at once, and nothing has arrived when the download first reports; only the last
            // bundle's arrival reports it whole.
            Assert.Equal(0f, progress[0]);
            Assert.Equal(1f, progress[progress.Count - 1]);
            Assert.DoesNotContain(1f, progress.GetRange(0, progress.Count - 1));
            // The external version file holds the new version, a newline, then the package mask,
            // which is 0 for the base update.
            Assert.Equal("1.0.1\n0", File.ReadAllText(Path.Combine(this.folders.External, "version.txt")));
            Assert.Equal(this.remote.DatabaseBundle(), File.ReadAllBytes(Path.Combine(this.folders.External, "database.bundle")));
            Assert.Equal(this.remote["map"].Bytes(), File.ReadAllBytes(Path.Combine(this.folders.External, "map.bundle")));
            // hud is unchanged, so it is neither written nor fetched.
            Assert.False(File.Exists(Path.Combine(this.folders.External, "hud.bundle")));
            Assert.DoesNotContain("linuxplayer/hud.bundle", this.server.Log());

            // After the restart the loader reads the external files, so ui resolves to version 2
            // and the new map bundle loads synchronously.
            RestartApp();
            Assert.Equal("assets/ui/title.txt@2", Text(Await(AssetManager.LoadAsync("assets/ui/title.txt")).Asset));
            Assert.Equal("assets/map/world.txt@1", Text(AssetManager.Load("assets/map/world.txt")));
        }

        [Fact]
        public void UpToDateOrExpiredAppFetchesNothing()
        {
            // When the served version equals the built-in one, the update completes without a
            // Detected event.
            this.Serve("1.0.0", "1.0.0");
            StartApp(BundleLauncher);
            this.Queue(new BundleUpdater(0));
            Assert.True(this.server.Pump(() => this.events.Count > 0));
            Assert.Equal(new[] { "Completed" }, this.events);

            this.events.Clear();
            // Served app version 2.0.0 is above the installed 1.0.0, so the update fails as
            // AppExpired and carries the published download URL as its message.
            this.Serve("1.0.1", "2.0.0");
            this.Queue(new BundleUpdater(0));
            Assert.True(this.server.Pump(() => this.events.Count > 0));
            Assert.Equal(new[] { "Failed AppExpired http://127.0.0.1/download" }, this.events);
            // Across both runs, the request log holds exactly one request for the version file.
            Assert.Single(this.server.Log(), "linuxplayer/version.txt");
        }

        [Fact]
        public void FailingServerEndsInTheErrorStateUntilRetry()
        {
            this.server.Failing.Add("linuxplayer/config.json");
            StartApp(BundleLauncher);
            BundleUpdater updater = this.Queue(new BundleUpdater(0));
            Assert.True(this.server.Pump(() => this.events.Count > 0));
            // The error text names the failing stage and the full URL of the failed request.
            Assert.Equal(new[] { "Failed DownloadConfig " + this.server.Url + "linuxplayer/config.json" }, this.events);
            // Download is refused while the updater is in the error state.
            Assert.False(updater.Download());

            this.server.Failing.Clear();
            // With the failure cleared, Retry restarts the check, which now reaches detection.
            Assert.True(updater.Retry());
            Assert.True(this.server.Pump(() => this.events.Count > 1));
            Assert.StartsWith("Detected", this.events[1]);
        }

        [Fact]
        public void HttpErrorOnABundleFailsTheUpdateAndRetryFetchesEachBundleOnce()
        {
            this.server.Failing.Add("linuxplayer/map.bundle");
            StartApp(BundleLauncher);
            BundleUpdater updater = this.Queue(new BundleUpdater(0));
            Assert.True(this.server.Pump(() => this.events.Count > 0));
            Assert.True(updater.Download());
            Assert.True(this.server.Pump(() => this.events.Count > 1));
            // A 500 on one bundle fails the whole update with DownloadBundle and that bundle's
            // URL.
            Assert.Equal("Failed DownloadBundle " + this.server.Url + "linuxplayer/map.bundle", this.events[1]);

            this.server.Failing.Clear();
            UnityEngine.EngineLoop.Frames(2);
            List<float> progress = new List<float>();
            updater.Progressing += (stage, value) => progress.Add(value);
            // Retry reruns detection (events[2]), and Download then fetches again (events[3]).
            Assert.True(updater.Retry());
            Assert.True(this.server.Pump(() => this.events.Count > 2));
            Assert.True(updater.Download());
            Assert.True(this.server.Pump(() => this.events.Count > 3));
            Assert.Equal("Completed", this.events[3]);
            Assert.Equal(1f, progress[progress.Count - 1]);
            // map is requested twice: once when it failed and once after the retry.
            Assert.Equal(2, this.server.Log().Count(r => r == "linuxplayer/map.bundle"));
            Assert.Equal(this.remote["map"].Bytes(), File.ReadAllBytes(Path.Combine(this.folders.External, "map.bundle")));
        }

        [Fact]
        public void PackageUpdateKeepsThePackageInTheVersionFile()
        {
            // Package 1 marks dlc as belonging to a package; the next assertions show it is not
            // loadable from the built-in install.
            this.local.Add("dlc", BundleSet.FromFile, "1", "assets/dlc/level.txt").Package = 1;
            this.local.Write(this.folders.Builtin, "1.0.0", "basic");
            this.remote.Bundles.Clear();
            // The remote set mirrors the local one, so versions match and only the package's
            // bundle is missing on the device.
            this.remote.Bundles.AddRange(this.local.Bundles);
            this.Serve("1.0.0", "1.0.0");
            StartApp(BundleLauncher);
            Assert.Null(AssetManager.Load("assets/dlc/level.txt"));

            // An updater for package 1 detects just the dlc bundle's size.
            BundleUpdater updater = this.Queue(new BundleUpdater(1));
            Assert.True(this.server.Pump(() => this.events.Count > 0));
            Assert.Equal(new[] { "Detected " + this.local["dlc"].Bytes().Length }, this.events);
            Assert.True(updater.Download());
            Assert.True(this.server.Pump(() => this.events.Count > 1));
            Assert.Equal("Completed", this.events[1]);

            RestartApp();
            // After the restart, the version file keeps the package in its mask (1).
            Assert.Equal(1, ((BundleLoader)AssetManager.Loader).Version.PackageMask);
            Assert.Equal("assets/dlc/level.txt@1", Text(Await(AssetManager.LoadAsync("assets/dlc/level.txt")).Asset));
        }

        /// <summary>
        /// Initialize is called before each updater starts, pointing it at the loader and this
        /// server's URL. Handlers are hooked before the coroutine starts, so no event is missed.
        /// </summary>
        private BundleUpdater Queue(BundleUpdater updater)
        {
            BundleUpdater.Initialize((BundleLoader)AssetManager.Loader, this.server.Url, 2);
            updater.Detected += bytes => this.events.Add("Detected " + bytes);
            updater.Completed += () => this.events.Add("Completed");
            updater.Failed += (error, message) => this.events.Add("Failed " + error + " " + message);
            Assert.NotNull(App.StartCoroutine(updater.Update()));
            return updater;
        }

        /// <summary>
        /// Republishes the remote set into the server folder with the given content and app
        /// versions. The fixed download URL is what an AppExpired failure reports.
        /// </summary>
        private void Serve(string version, string appVersion)
        {
            this.remote.Publish(this.folders.Server, version, appVersion, "http://127.0.0.1/download");
        }
    }
}
