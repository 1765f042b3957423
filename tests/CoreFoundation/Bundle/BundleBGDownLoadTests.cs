/*
 * Tests the background download of bundles that the package lacks, against a loopback server. The
 * server serves files, logs each request with its Range header, and can stall or send replies
 * without Content-Length. Start writes only core and the database into the package and the other
 * bundles onto the server, then opens the background download and starts the app. Each test sets
 * BeginBGDownLoad and pumps the server until a condition holds. It then checks the request log,
 * the Completed and Failed strings, the saved files and BGDownLoadState.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Helpers;
using Tests.CoreFoundation.Assets;
using UnityEngine;
using Xunit;
using static Tests.CoreFoundation.Assets.BundleFolders;

namespace Tests.CoreFoundation.Bundle
{
    /// <summary>
    /// The background download of the bundles that are not in the package, from the test's own loopback server
    /// (opened with OpenBGDownLoadBunlde), begun when the game sets BeginBGDownLoad.
    /// </summary>
    public class BundleBGDownLoadTests : BundleTest
    {
        private readonly LoopbackServer server;
        private readonly BundleSet set = new BundleSet();
        private readonly List<string> completed = new List<string>();
        private readonly List<string> failed = new List<string>();

        public BundleBGDownLoadTests()
        {
            // Downloaded bundles land in External, and LoadedFilePath there records the ids of
            // loaded bundles. The handlers collect every Completed and Failed report.
            this.server = this.folders.Serve();
            BundleBGDownLoad.LoadedFilePath = Path.Combine(this.folders.External, "ZL_Loader.txt");
            BundleBGDownLoad.Completed += this.completed.Add;
            BundleBGDownLoad.Failed += this.failed.Add;
            // core is the first spec, which Start keeps in the package and leaves off the server.
            this.set.Add("core", BundleSet.FromFile, "1", "assets/core/a.txt");
        }

        [Fact]
        public void DownloadsTheBundlesThatAreNotInThePackage()
        {
            this.set.Add("extra1", BundleSet.Default, "1", "assets/extra1/a.txt");
            this.set.Add("extra2", BundleSet.FromFile, "1", "assets/extra2/a.txt");
            this.Start();

            // Before the background download begins, a load of a bundle that is not there fetches it.
            Assert.Equal("assets/extra1/a.txt@1", this.LoadText("assets/extra1/a.txt"));
            // The state stays 0 until BeginBGDownLoad is set.
            Assert.Equal(0, BundleBGDownLoad.BGDownLoadState());
            BundleBGDownLoad.BeginBGDownLoad = true;
            Assert.True(this.server.Pump(() => BundleBGDownLoad.BGDownLoadState() == 2 && this.completed.Count == 2));

            Assert.Equal(new[] { "1/2", "0/2" }, this.completed);
            // The log holds extra1 once, from the on-demand load, and extra2 once, so the
            // background run does not fetch extra1 again.
            Assert.Equal(new[] { "bundles/extra1.bundle", "bundles/extra2.bundle" }, this.server.Log());
            Assert.Equal(this.set["extra2"].Bytes(), File.ReadAllBytes(Path.Combine(this.folders.External, "extra2.bundle")));
            // Both ids are recorded in LoadedFilePath, one per line and in order.
            Assert.Equal(new[] { this.set["extra1"].Id, this.set["extra2"].Id }, File.ReadAllLines(BundleBGDownLoad.LoadedFilePath).Select(int.Parse));
            Assert.Equal("assets/extra2/a.txt@1", this.LoadText("assets/extra2/a.txt"));
            Assert.Empty(this.failed);
        }

        [Fact]
        public void FailedDownloadsAreReportedAndRetryGoesOn()
        {
            this.set.Add("gone", BundleSet.FromFile, "1", "assets/gone/a.txt");
            this.set.Add("chunked", BundleSet.FromFile, "1", "assets/chunked/a.txt");
            this.set.Add("fine", BundleSet.FromFile, "1", "assets/fine/a.txt");
            // The chunked bundle is served without Content-Length.
            this.server.Chunked.Add("bundles/chunked.bundle");
            this.Start();
            // gone is deleted after Start has written it to the server, so only its download
            // fails.
            File.Delete(Path.Combine(this.folders.Server, "bundles", "gone.bundle"));
            BundleBGDownLoad.BeginBGDownLoad = true;

            // Three tries for a missing file; a reply without Content-Length fails to save, which stops the queue.
            Assert.True(this.server.Pump(() => this.failed.Count == 2));
            Assert.Equal(new[] { "1gone:download", "12gone:downloadchunked:download" }, this.failed);
            Assert.Equal(3, this.server.Log().Count(r => r == "bundles/gone.bundle"));
            // Another 100 frames show the queue has stopped: the state is 0 and fine is never
            // requested.
            this.server.Pump(() => false, 100);
            Assert.Equal(0, BundleBGDownLoad.BGDownLoadState());
            Assert.DoesNotContain("bundles/fine.bundle", this.server.Log());

            BundleBGDownLoad.RetryBGDownLoadBundle();
            BundleLoader.RetryDownLoadAssets();
            // The queue goes on, then the failed bundles are tried again.
            Assert.True(this.server.Pump(() => this.failed.Count == 4));
            // fine's completion reads "2/3", and gone has now been requested six times, three per
            // run.
            Assert.Equal(new[] { "2/3" }, this.completed);
            Assert.True(File.Exists(Path.Combine(this.folders.External, "fine.bundle")));
            Assert.Equal(6, this.server.Log().Count(r => r == "bundles/gone.bundle"));
            // With failures left, the state ends at 1, against 2 in the run where every bundle
            // arrived.
            Assert.Equal(1, BundleBGDownLoad.BGDownLoadState());
        }

        [Fact]
        public void NoNetworkHoldsTheQueueAndAFailedBundleLeavesTheDownloadFailed()
        {
            this.set.Add("gone", BundleSet.FromFile, "1", "assets/gone/a.txt");
            this.set.Add("fine", BundleSet.FromFile, "1", "assets/fine/a.txt");
            this.Start();
            File.Delete(Path.Combine(this.folders.Server, "bundles", "gone.bundle"));
            // With no network, 100 frames pass without any request reaching the server.
            Application.internetReachability = NetworkReachability.NotReachable;
            BundleBGDownLoad.BeginBGDownLoad = true;
            this.server.Pump(() => false, 100);
            Assert.Empty(this.server.Log());

            // Back on the network, the queue empties with one bundle that failed its three tries.
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Assert.True(this.server.Pump(() => this.completed.Count == 1));
            Assert.Equal(new[] { "1gone:download" }, this.failed);
            Assert.Equal(1, BundleBGDownLoad.BGDownLoadState());
        }

        [Fact]
        public void AbortStopsADownloadAndATimedOutOneResumesWithARange()
        {
            this.set.Add("resume1", BundleSet.FromFile, "1", "assets/resume1/a.txt");
            this.set.Add("resume2", BundleSet.FromFile, "1", "assets/resume2/a.txt");
            // Both replies stall; the resumed request checked below asks for bytes=40-, matching
            // the 40 given here.
            this.server.Stalls["bundles/resume1.bundle"] = 40;
            this.server.Stalls["bundles/resume2.bundle"] = 40;
            this.Start();
            BundleBGDownLoad.BeginBGDownLoad = true;

            Assert.True(this.server.Pump(() => this.server.Stalling));
            // Abort is set for two frames while resume1 stalls, then cleared so the queue can go
            // on.
            BundleBGDownLoad.Abort = true;
            EngineLoop.Frames(2);
            BundleBGDownLoad.Abort = false;
            Assert.True(this.server.Pump(() => this.completed.Count == 2));

            // resume1 is requested twice without a Range, so the aborted download starts over.
            // resume2's stalled request times out and its second request asks from byte 40 on.
            // Both saved files must match the full bundle bytes.
            Assert.Equal(new[] { "bundles/resume1.bundle", "bundles/resume1.bundle", "bundles/resume2.bundle", "bundles/resume2.bundle bytes=40-" }, this.server.Log());
            foreach (string name in new[] { "resume1", "resume2" })
            {
                Assert.Equal(this.set[name].Bytes(), File.ReadAllBytes(Path.Combine(this.folders.External, name + ".bundle")));
            }
        }

        /// <summary>
        /// The package holds core (named in the Resources list "hasBundleList") and the database; the server holds
        /// every other bundle under bundles/. The background download is opened as its setup does, then the app starts.
        /// </summary>
        private void Start()
        {
            this.set.Write(this.folders.Builtin, "1.0.0", "core");
            foreach (BundleSpec spec in this.set.Bundles.Skip(1))
            {
                // CreateDirectory does nothing once the folder exists, so calling it per spec
                // costs nothing extra.
                Directory.CreateDirectory(Path.Combine(this.folders.Server, "bundles"));
                File.WriteAllBytes(Path.Combine(this.folders.Server, "bundles", spec.Name + ".bundle"), spec.Bytes());
            }

            // The list carries core's IOHelper.PathHashCode as text rather than its name.
            Resources.Register("hasBundleList", new TextAsset(IOHelper.PathHashCode("core").ToString()));
            BundleBGDownLoad.OpenBGDownLoadBunlde(this.server.Url, true);
            StartApp(BundleLauncher);
        }

        private string LoadText(string name)
        {
            AssetHandle handle = AssetManager.LoadAsync(name);
            // The load may need a server reply, so the server is pumped until the handle
            // completes.
            Assert.True(this.server.Pump(() => handle.IsCompleted));
            return Text(handle.Asset);
        }
    }
}
