/*
 * Drives AssetManager and AssetBatcher through the player loop with BundleFolders' Await, and
 * reads the results back with its Text helper. The constructor registers three text assets and
 * hooks the default loader's load-start event, so each test can see which loads began and how many
 * had finished by then. The tests cover sync and async loads, the ExtendLoader fallback,
 * unloading, and a batcher's ordering, deduplication, cancel and reset.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Assets;
using UnityEngine;
using Xunit;
using static Tests.CoreFoundation.Assets.BundleFolders;

namespace Tests.CoreFoundation.Assets
{
    /// <summary>AssetManager with the default (Resources) loader, and the AssetBatcher over it, on the started app.</summary>
    public class AssetManagerTests : EngineTest
    {
        private readonly List<string> started = new List<string>();
        private readonly List<string> loaded = new List<string>();

        public AssetManagerTests()
        {
            foreach (string name in new[] { "ui/a", "ui/b", "ui/c" })
            {
                // Each asset's text is its own name, which lets Text() show which asset came back.
                Resources.Register(name, new TextAsset(name));
            }

            AssetDefaultLoader.LoadImplEvent += this.OnLoadStarted;
            StartApp();
        }

        public override void Dispose()
        {
            // Both the event and ExtendLoader are static, so they are cleared here; otherwise they
            // would carry over into the next test.
            AssetDefaultLoader.LoadImplEvent -= this.OnLoadStarted;
            AssetDefaultLoader.ExtendLoader = null;
            base.Dispose();
        }

        [Fact]
        public void DefaultLoaderLoadsFromResourcesAndFallsBackToTheExtendLoader()
        {
            UnityEngine.Object a = AssetManager.Load("ui/a");
            Assert.Equal("ui/a", Text(a));
            // The name with .txt resolves to the same registered asset as the name without it.
            Assert.Same(a, AssetManager.Load("ui/a.txt"));
            Assert.Same(a, Await(AssetManager.LoadAsync<TextAsset>("ui/a.txt")).Asset);
            Assert.Equal("ui/b", Text(Await(AssetManager.LoadAsync("ui/b.txt", typeof(TextAsset))).Asset));
            AssetHandle missing = Await(AssetManager.LoadAsync("ui/none"));
            Assert.True(missing.IsCompleted);
            Assert.Null(missing.Asset);

            TextAsset extended = new TextAsset("extended");
            // The extend loader receives the name with its .txt extension intact, and returning
            // null for other names leaves ui/none missing.
            AssetDefaultLoader.ExtendLoader = (name, type) => name == "editor/only.txt" ? extended : null;
            Assert.Same(extended, AssetManager.Load("editor/only.txt"));
            Assert.Null(AssetManager.Load("ui/none"));

            // ui/a was loaded above and gives true, while ui/none never resolved and gives false.
            Assert.True(AssetManager.Unload("ui/a"));
            Assert.False(AssetManager.Unload("ui/none"));
            Assert.True(Await(AssetManager.RefreshAsync(true)).IsCompleted);
        }

        [Fact]
        public void BatcherLoadsRequestsInOrderUnderItsConcurrencyCap()
        {
            // A cap of 1 allows one load at a time. A duplicate Request returns the handle already
            // queued, and a second Begin returns the running batch.
            AssetBatcher batcher = new AssetBatcher(1);
            AssetHandle[] handles = { batcher.Request("ui/c"), batcher.Request<TextAsset>("ui/a"), batcher.Request("ui/b", typeof(TextAsset)) };
            Assert.Same(handles[0], batcher.Request("ui/c"));
            foreach (AssetHandle handle in handles)
            {
                handle.Listen<AssetHandle>(h => this.loaded.Add(h.Name));
            }

            YieldHandle batch = batcher.Begin();
            Assert.Same(batch, batcher.Begin());
            Await(batch);

            Assert.Equal(new[] { "ui/c", "ui/a", "ui/b" }, this.loaded);
            // Each load started only once the one before it had finished.
            Assert.Equal(new[] { "ui/c@0", "ui/a@1", "ui/b@2" }, this.started);
            Assert.Equal("ui/a", Text(handles[1].Asset));
            Assert.True(batcher.IsCompleted);
        }

        [Fact]
        public void BatcherCancelDropsARequestAndResetDropsTheBatch()
        {
            AssetBatcher batcher = new AssetBatcher();
            AssetHandle a = batcher.Request("ui/a");
            batcher.Request("ui/b");
            Assert.True(batcher.Cancel("ui/b"));
            Assert.False(batcher.Cancel("ui/none"));
            Await(batcher.Begin());
            Assert.Equal("ui/a", Text(a.Asset));
            Assert.Equal(new[] { "ui/a@0" }, this.started);

            batcher.Request("ui/c");
            // Reset drops ui/c before the batch begins, so Begin completes without starting it.
            batcher.Reset();
            Await(batcher.Begin());
            AssetBatcher capped = new AssetBatcher(1);
            capped.Request("ui/b");
            capped.Request("ui/c");
            YieldHandle batch = capped.Begin();
            // Begin has already started ui/b under the cap of 1. The reset then drops ui/c, and
            // the batch still completes within three frames.
            capped.Reset();
            EngineLoop.Frames(3);
            Assert.True(batch.IsCompleted);
            Assert.True(capped.IsCompleted);
            // No listener is added in this test, so loaded stays empty and every start reads @0.
            Assert.Equal(new[] { "ui/a@0", "ui/b@0" }, this.started);
        }

        private void OnLoadStarted(string name)
        {
            // Records each name with the count of loads that had finished when it started, which
            // shows whether loads overlapped.
            this.started.Add(name + "@" + this.loaded.Count);
        }
    }
}
