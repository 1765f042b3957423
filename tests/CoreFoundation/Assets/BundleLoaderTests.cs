/*
 * Exercises the bundle loader end to end. Each test fills a BundleSet with bundle specs and writes
 * a version file, database and bundle files into temp folders. It then starts the app through
 * BundleLauncher and loads through AssetManager, checking texts, loaded flags and failures. Every
 * test asset's text reads "name@version", so a result tells which copy of a bundle served it. The
 * constructor builds five shared bundles, one per load method plus a scene bundle. Tests add more
 * specs before calling Write, and each writes before StartApp.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using CoreFoundation;
using CoreFoundation.Helpers;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using CoreSceneManager = CoreFoundation.Managers.SceneManager;
using Scene = CoreFoundation.Managers.Scene;
using SceneRoot = CoreFoundation.Managers.SceneRoot;
using static Tests.CoreFoundation.Assets.BundleFolders;

namespace Tests.CoreFoundation.Assets
{
    /// <summary>The bundle loader as the Launcher starts it, from a version file, database and bundles in temp folders.</summary>
    public class BundleLoaderTests : BundleTest
    {
        /// <summary>
        /// Shared by every test in the class; tests may add specs to it or change them before
        /// writing.
        /// </summary>
        private readonly BundleSet set = new BundleSet();

        /// <summary>
        /// basic is listed in Basics, so it is expected to be loaded right after startup. ui's
        /// title depends on basic and fonts, so loading it pulls both in.
        /// </summary>
        public BundleLoaderTests()
        {
            this.set.Add("basic", BundleSet.FromFile, "1", "assets/basic/shared.txt");
            this.set.Add("fonts", BundleSet.FromCache, "1", "assets/fonts/main.txt");
            this.set.Add("ui", BundleSet.Default, "1", "assets/ui/title.txt");
            // secret is loaded from memory with a Decryptor of 0; the decryptor test later
            // rewrites its file with a different setting.
            this.set.Add("secret", BundleSet.FromMemory, "1", "assets/secret/key.txt").Decryptor = 0;
            // The level bundle is marked as a scene, so it is reached through the scene manager
            // rather than AssetManager.Load.
            this.set.Add("level", BundleSet.FromFile, "1", "assets/scenes/level1.unity").Scene = true;
            this.set.Basics.Add("basic");
            this.set.Dependencies["assets/ui/title.txt"] = new[] { "assets/basic/shared.txt", "assets/fonts/main.txt" };
        }

        /// <summary>
        /// AssetManager.Loader is cast to BundleLoader to reach isLoad and Version, which the tests
        /// check beside the public AssetManager calls.
        /// </summary>
        private BundleLoader Loader
        {
            get { return (BundleLoader)AssetManager.Loader; }
        }

        [Fact]
        public void LoadsThroughEachLoadMethodFromTheNewerExternalVersion()
        {
            // The package holds version 1.0.0 with every bundle. The external folder holds 1.0.1
            // and, because only "ui" is named in its Write, only the ui file, at version 2. The
            // loader is expected to pick the newer external version yet still read the other
            // bundles from the package.
            this.set.Write(this.folders.Builtin, "1.0.0");
            BundleSet external = new BundleSet();
            external.Bundles.AddRange(this.set.Bundles);
            // The version 1 ui spec is dropped so the external set carries only its version 2
            // replacement. The dependency list is copied so title still pulls in basic and fonts.
            external.Bundles.Remove(this.set["ui"]);
            external.Add("ui", BundleSet.Default, "2", "assets/ui/title.txt");
            external.Dependencies["assets/ui/title.txt"] = this.set.Dependencies["assets/ui/title.txt"];
            external.Basics.Add("basic");
            external.Write(this.folders.External, "1.0.1", "ui");
            // Registers a factory for scene level1 whose root is named Level1Root; the check after
            // the async scene load reads that name back.
            SceneManager.Register("level1", () => new GameObject("Level1Root").AddComponent<SceneRoot>());

            StartApp(BundleLauncher);
            Assert.True(this.Loader.Version.External);
            Assert.Equal("1.0.1", this.Loader.Version.Version);
            Assert.True(this.Loader.isLoad(this.set["basic"].Id));

            AssetHandle title = Await(AssetManager.LoadAsync("assets/ui/title.txt"));
            // "@2" proves the external ui file served the asset. fonts being loaded right after
            // shows the async load brought in the dependencies too.
            Assert.Equal("assets/ui/title.txt@2", Text(title.Asset));
            Assert.True(this.Loader.isLoad(this.set["fonts"].Id));
            // secret (from memory) and basic (from file) both load synchronously; the second call
            // passes an explicit type.
            Assert.Equal("assets/secret/key.txt@1", Text(AssetManager.Load("assets/secret/key.txt")));
            Assert.Equal("assets/basic/shared.txt@1", Text(AssetManager.Load("assets/basic/shared.txt", typeof(TextAsset))));

            // The scene's bundle is not loaded yet: the async scene load loads it first.
            List<string> loaded = new List<string>();
            // The handler is removed right after the load so nothing else is recorded; the list
            // must hold level1 exactly once.
            Action<Scene> onLoaded = scene => loaded.Add(scene.Name);
            CoreSceneManager.Loaded += onLoaded;
            Await(CoreSceneManager.LoadAsync("assets/scenes/level1.unity"));
            CoreSceneManager.Loaded -= onLoaded;
            Assert.True(SceneManager.GetSceneByName("level1").isLoaded);
            Assert.Equal("Level1Root", CoreSceneManager.GetByName("level1").Root.name);
            Assert.Equal(new[] { "level1" }, loaded);
            // After the unload, GetSceneByName no longer finds a valid scene.
            Await(AssetManager.UnloadSceneAsync("assets/scenes/level1.unity"));
            Assert.False(SceneManager.GetSceneByName("level1").IsValid());
        }

        [Fact]
        public void MissingBrokenOrAlteredBundleGivesNoAsset()
        {
            // altered sets Crc, so a single appended space is expected to make its check fail.
            this.set.Add("broken", BundleSet.FromFile, "1", "assets/broken/a.txt");
            this.set.Add("altered", BundleSet.FromFile, "1", "assets/altered/a.txt").Crc = true;
            // Only basic, level and altered get files, so ui, fonts and secret stay absent. broken
            // is written by hand as text that is no bundle container.
            this.set.Write(this.folders.Builtin, "1.0.0", "basic", "level", "altered");
            File.WriteAllText(Path.Combine(this.folders.Builtin, "broken.bundle"), "{not a container");
            File.AppendAllText(Path.Combine(this.folders.Builtin, "altered.bundle"), " ");
            StartApp(BundleLauncher);

            // A missing bundle still completes the handle, with a null asset rather than an
            // exception.
            AssetHandle missing = Await(AssetManager.LoadAsync("assets/ui/title.txt"));
            Assert.True(missing.IsCompleted);
            Assert.Null(missing.Asset);
            Assert.Null(AssetManager.Load("assets/broken/a.txt"));
            Assert.Null(AssetManager.Load("assets/secret/key.txt"));
            Assert.Null(Await(AssetManager.LoadAsync("assets/altered/a.txt")).Asset);
            // An asset that no bundle lists gives null as well.
            Assert.Null(AssetManager.Load("assets/none.txt"));
        }

        [Fact]
        public void SynchronousLoadLoadsDependencyBundlesAndRefusesWwwBundles()
        {
            // extra becomes a dependency of the memory-loaded secret, so the synchronous load of
            // secret must load extra first.
            this.set.Add("extra", BundleSet.FromFile, "1", "assets/extra/data.txt");
            this.set.Dependencies["assets/secret/key.txt"] = new[] { "assets/extra/data.txt" };
            this.set.Write(this.folders.Builtin, "1.0.0");
            StartApp(BundleLauncher);

            Assert.Equal("assets/secret/key.txt@1", Text(AssetManager.Load("assets/secret/key.txt")));
            Assert.True(this.Loader.isLoad(this.set["extra"].Id));
            // The database lists every spec in the set, extra included.
            Assert.Equal(this.set.Bundles.Count, BundleLoader.getBundleDatabase().BundleInfos.Length);

            // A bundle loaded through WWW can't load synchronously; that leaves the bundle to a later async load.
            Assert.Null(AssetManager.Load("assets/ui/title.txt"));
            Assert.Equal("assets/ui/title.txt@1", Text(Await(AssetManager.LoadAsync("assets/ui/title.txt")).Asset));
        }

        [Fact]
        public void DefaultDecryptorDecryptsWhatEncryptWroteAndFailsOnOtherBytes()
        {
            byte[] plain = Encoding.UTF8.GetBytes("bundle bytes");
            // Encrypt and Decrypt must round-trip: the ciphertext differs from the plain bytes and
            // decrypts back to them.
            byte[] encrypted = BundleDefaultDecryptor.Encrypt(plain);
            Assert.NotEqual(plain, encrypted);
            Assert.Equal(plain, new BundleDefaultDecryptor().Decrypt(encrypted));

            this.set.Write(this.folders.Builtin, "1.0.0");
            // The database written above keeps secret's earlier decryptor setting, while the file
            // is rewritten from the spec with Decryptor -1. Loading it must throw a
            // CryptographicException rather than return null.
            this.set["secret"].Decryptor = -1;
            File.WriteAllBytes(Path.Combine(this.folders.Builtin, "secret.bundle"), this.set["secret"].Bytes());
            StartApp(BundleLauncher);
            Assert.ThrowsAny<CryptographicException>(() => AssetManager.Load("assets/secret/key.txt"));
        }

        [Fact]
        public void ProcessorsNamedInTheDatabaseRunOnTheirBundles()
        {
            // Clearing the shader cache first means Shaders.Find can only see what this test's
            // shader processor stores.
            Shaders.CleanCache();
            this.set.Processors.Add("CoreFoundation.Assets.Bundle.BundleAssembliesProcessor");
            this.set.Processors.Add("CoreFoundation.Assets.Bundle.BundleShaderProcessor");
            // Processor values 0 and 1 follow the order the two processors were added: code goes
            // to the assemblies processor, shaders to the shader processor.
            BundleSpec code = this.set.Add("code", BundleSet.FromFile, "1");
            code.Processor = 0;
            // The entry carries the emitted plugin assembly as base64 inside a TextAsset.
            code.Entries.Add("{\"name\":\"assets/code/plugin.bytes\",\"type\":\"TextAsset\",\"base64\":\"" + Convert.ToBase64String(PluginAssembly()) + "\"}");
            BundleSpec shaders = this.set.Add("shaders", BundleSet.FromFile, "1");
            shaders.Processor = 1;
            shaders.Entries.Add("{\"name\":\"assets/shaders/toon.shader\",\"type\":\"Shader\"}");
            // Both bundles are preloads, so their processors run during StartApp without any asset
            // request.
            this.set.Preloads.AddRange(new[] { "code", "shaders" });
            this.set.Write(this.folders.Builtin, "1.0.0");
            // The type is absent before startup, so finding it afterwards shows the assemblies
            // processor loaded it from the bundle.
            Assert.Null(ReflectHelper.GetType("Downloaded.Plugin"));

            StartApp(BundleLauncher);
            Assert.NotNull(ReflectHelper.GetType("Downloaded.Plugin"));
            Shader cached = Shaders.Find("toon");
            // The cached shader must be a different object from the engine's Shader.Find result,
            // showing it came through the processor.
            Assert.NotSame(Shader.Find("toon"), cached);
        }

        [Fact]
        public void AutoUnloadStrategyUnloadsABundleOnceNoneOfItsAssetsLives()
        {
            this.set.Add("hud", BundleSet.FromFile, "1", "assets/hud/a.txt");
            // basic is Persistent, so it must survive the refresh even though no asset from it is
            // held.
            this.set["basic"].Persistent = true;
            this.set.Write(this.folders.Builtin, "1.0.0");
            StartApp(BundleLauncher);
            LoadAndDrop("assets/hud/a.txt", "assets/basic/shared.txt");
            // A secret asset stays referenced through held, and GC.KeepAlive at the end keeps it
            // alive until after the refresh, so secret's bundle must stay loaded.
            UnityEngine.Object held = AssetManager.Load("assets/secret/key.txt");
            Assert.True(this.Loader.isLoad(this.set["hud"].Id));

            // RefreshAsync(true) is expected to unload hud, whose only loaded asset was dropped
            // inside LoadAndDrop.
            Await(AssetManager.RefreshAsync(true));
            Assert.False(this.Loader.isLoad(this.set["hud"].Id));
            Assert.True(this.Loader.isLoad(this.set["basic"].Id));
            Assert.True(this.Loader.isLoad(this.set["secret"].Id));
            GC.KeepAlive(held);
        }

        /// <summary>
        /// NoInlining keeps the loaded assets' references inside this method's own frame, so the
        /// calling test no longer holds them when the refresh runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadAndDrop(params string[] names)
        {
            foreach (string name in names)
            {
                Assert.NotNull(Await(AssetManager.LoadAsync(name)).Asset);
            }
        }

        /// <summary>A small assembly, as a game's downloaded code would be, with one type: Downloaded.Plugin.</summary>
        private static byte[] PluginAssembly()
        {
            // PersistedAssemblyBuilder builds a saveable assembly against the core library. Save
            // writes its image into the stream, and those bytes become the bundle entry.
            PersistedAssemblyBuilder assembly = new PersistedAssemblyBuilder(new AssemblyName("Downloaded"), typeof(object).Assembly);
            assembly.DefineDynamicModule("Downloaded").DefineType("Downloaded.Plugin", TypeAttributes.Public).CreateType();
            using (MemoryStream stream = new MemoryStream())
            {
                assembly.Save(stream);
                return stream.ToArray();
            }
        }
    }
}
