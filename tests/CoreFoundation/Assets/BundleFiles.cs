using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CoreFoundation;
using CoreFoundation.Assets;
using CoreFoundation.Assets.Bundle;
using CoreFoundation.Helpers;
using Tests.CoreFoundation.Bundle;
using UnityEngine;

namespace Tests.CoreFoundation.Assets
{
    /// <summary>
    /// Temp folders that the engine's paths point at while a test runs: Builtin (streaming assets), External
    /// (persistent data), Cache (temporary cache), Data (the app's data) and Server (what a test's update server serves).
    /// </summary>
    public sealed class BundleFolders : IDisposable
    {
        /// <summary>A first scene's Launcher data naming BundleLoader.</summary>
        public static readonly string BundleLauncher = EngineTest.LauncherData(EngineTest.BundleLoaderClass);

        public readonly string Root = Path.Combine(Path.GetTempPath(), "bundle-test-" + Guid.NewGuid().ToString("N"));
        private LoopbackServer http;

        public BundleFolders()
        {
            Application.streamingAssetsPath = this.Builtin;
            Application.persistentDataPath = this.External;
            Application.temporaryCachePath = this.Cache;
            Application.dataPath = this.Data;
            foreach (string folder in new[] { this.Builtin, this.External, this.Cache, this.Data, this.Server })
            {
                Directory.CreateDirectory(folder);
            }
        }

        public string Builtin { get { return Path.Combine(this.Root, "builtin"); } }

        public string External { get { return Path.Combine(this.Root, "external"); } }

        public string Cache { get { return Path.Combine(this.Root, "cache"); } }

        public string Data { get { return Path.Combine(this.Root, "data"); } }

        public string Server { get { return Path.Combine(this.Root, "server"); } }

        /// <summary>Starts the test's own update server on the Server folder; it stops when the folders go.</summary>
        public LoopbackServer Serve()
        {
            return this.http = new LoopbackServer(this.Server);
        }

        /// <summary>Quits the app as the engine does at exit, then starts it again on a fresh engine, on the same folders.</summary>
        public static void RestartApp()
        {
            new ProgramRun().Dispose();
            new ProgramRun();
            EngineTest.StartApp(BundleLauncher);
        }

        /// <summary>Runs the project's load on the player loop until its handle completes.</summary>
        public static T Await<T>(T handle) where T : YieldHandle
        {
            EngineLoop.RunUntil(() => handle.IsCompleted, 300);
            return handle;
        }

        public static string Text(UnityEngine.Object asset)
        {
            return asset == null ? null : ((TextAsset)asset).text;
        }

        public void Dispose()
        {
            this.http?.Dispose();
            Application.streamingAssetsPath = Application.persistentDataPath = Application.temporaryCachePath = Application.dataPath = null;
            try
            {
                Directory.Delete(this.Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>A test on bundle folders of its own, which go once the test's program has quit.</summary>
    public abstract class BundleTest : EngineTest
    {
        protected readonly BundleFolders folders = new BundleFolders();

        public override void Dispose()
        {
            base.Dispose();
            this.folders.Dispose();
        }
    }

    /// <summary>A run of the program as a test has it: a fresh engine at the start, the program's own exit at the end.</summary>
    internal sealed class ProgramRun : EngineTest
    {
    }

    /// <summary>One bundle of a BundleSet: its text assets read "path@version".</summary>
    public sealed class BundleSpec
    {
        public readonly string Name;
        public readonly int Method;
        public readonly string Version;
        public readonly string[] Assets;
        public bool Persistent;
        public bool Scene;
        public bool Crc;
        public int Package;
        public int Processor = -1;
        public int Decryptor = -1;

        /// <summary>More assets of the bundle, as container entries (JSON objects).</summary>
        public List<string> Entries = new List<string>();

        public BundleSpec(string name, int method, string version, params string[] assets)
        {
            this.Name = name;
            this.Method = method;
            this.Version = version;
            this.Assets = assets;
        }

        public int Id { get { return IOHelper.PathHashCode(this.Name); } }

        public byte[] Bytes()
        {
            IEnumerable<string> entries = this.Assets.Select(a => BundleSet.TextEntry(a, a + "@" + this.Version)).Concat(this.Entries);
            byte[] bytes = BundleSet.Container(this.Scene, entries.ToArray());
            return this.Decryptor >= 0 ? BundleDefaultDecryptor.Encrypt(bytes) : bytes;
        }
    }

    /// <summary>
    /// What a bundle build makes, written in the stand-in's bundle container: each bundle's file, database.bundle
    /// (a BundleDatabase named "database") and version.txt.
    /// </summary>
    public sealed class BundleSet
    {
        public const int Default = 0, FromCache = 1, FromFile = 2, FromMemory = 3;
        public const string Decryptor = "CoreFoundation.Assets.Bundle.BundleDefaultDecryptor";

        public readonly List<BundleSpec> Bundles = new List<BundleSpec>();
        public readonly List<string> Processors = new List<string>();
        public readonly List<string> Decryptors = new List<string> { Decryptor };
        public readonly List<string> Basics = new List<string>();
        public readonly List<string> Preloads = new List<string>();
        public readonly Dictionary<string, string[]> Dependencies = new Dictionary<string, string[]>();

        public BundleSpec Add(string name, int method, string version, params string[] assets)
        {
            BundleSpec spec = new BundleSpec(name, method, version, assets);
            this.Bundles.Add(spec);
            return spec;
        }

        public BundleSpec this[string name]
        {
            get { return this.Bundles.First(b => b.Name == name); }
        }

        /// <summary>Writes version.txt (when given), database.bundle and the named bundles (all when none is named).</summary>
        public void Write(string folder, string version, params string[] only)
        {
            Directory.CreateDirectory(folder);
            if (version != null)
            {
                File.WriteAllText(Path.Combine(folder, "version.txt"), version);
            }

            File.WriteAllBytes(Path.Combine(folder, "database.bundle"), this.DatabaseBundle());
            foreach (BundleSpec spec in this.Bundles.Where(b => only.Length == 0 || only.Contains(b.Name)))
            {
                File.WriteAllBytes(Path.Combine(folder, spec.Name + ".bundle"), spec.Bytes());
            }
        }

        /// <summary>
        /// What the update server holds for this platform: version.txt, the database and bundles, and config.json with the
        /// app version it asks for and where a newer app downloads (and no "enabled", which leaves the update on).
        /// </summary>
        public void Publish(string server, string version, string appVersion, string appDownloadUrl)
        {
            string folder = Path.Combine(server, Application.platform.ToString().ToLower());
            this.Write(folder, version);
            File.WriteAllText(Path.Combine(folder, "config.json"), "{\"default\":{\"name\":\"default\",\"appVersion\":\""
                + appVersion + "\",\"assetLocation\":\"\",\"appDownloadUrl\":\"" + appDownloadUrl + "\",\"serverAddress\":\"\"},\"channels\":[]}");
        }

        public byte[] DatabaseBundle()
        {
            List<string> infos = new List<string>();
            List<string> assets = new List<string>();
            foreach (BundleSpec b in this.Bundles)
            {
                byte[] bytes = b.Bytes();
                uint crc = b.Crc ? System.IO.Hashing.Crc32.HashToUInt32(bytes) : 0;
                infos.Add("{\"name\":" + Quote(b.Name) + ",\"originalNameHash\":" + IOHelper.PathHashCode("original/" + b.Name)
                    + ",\"packageIndex\":" + b.Package + ",\"version\":" + Quote(b.Version) + ",\"size\":" + bytes.Length
                    + ",\"persistent\":" + (b.Persistent ? "true" : "false") + ",\"crc\":" + crc + ",\"processor\":" + b.Processor
                    + ",\"decryptor\":" + b.Decryptor + ",\"loadMethod\":" + b.Method
                    + ",\"assetIds\":[" + string.Join(",", b.Assets.Select(a => AssetManager.AssetId(a))) + "]}");
                foreach (string asset in b.Assets)
                {
                    string[] on;
                    this.Dependencies.TryGetValue(asset, out on);
                    assets.Add("{\"assetPath\":" + Quote(asset) + ",\"dependencies\":["
                        + string.Join(",", (on ?? new string[0]).Select(a => AssetManager.AssetId(a))) + "]}");
                }
            }

            // One package path a package index: "" puts the assets at the bundle's root.
            string packages = string.Join(",", Enumerable.Repeat("\"\"", this.Bundles.Max(b => b.Package) + 1));
            string database = "{\"packagePaths\":[" + packages + "],\"processors\":" + List(this.Processors) + ",\"decryptors\":" + List(this.Decryptors)
                + ",\"basics\":[" + string.Join(",", this.Basics.Select(IOHelper.PathHashCode)) + "],\"preloads\":["
                + string.Join(",", this.Preloads.Select(IOHelper.PathHashCode)) + "],\"bundleInfos\":[" + string.Join(",", infos)
                + "],\"assetInfos\":[" + string.Join(",", assets) + "]}";
            return Container(false, "{\"name\":\"database\",\"type\":\"CoreFoundation.Assets.Bundle.BundleDatabase\",\"json\":" + database + "}");
        }

        /// <summary>The stand-in's bundle container: {"scene": flag, "assets": [entries]}.</summary>
        public static byte[] Container(bool scene, params string[] entries)
        {
            return Encoding.UTF8.GetBytes("{\"scene\":" + (scene ? "true" : "false") + ",\"assets\":[" + string.Join(",", entries) + "]}");
        }

        public static string TextEntry(string name, string text)
        {
            return "{\"name\":" + Quote(name) + ",\"type\":\"TextAsset\",\"text\":" + Quote(text) + "}";
        }

        public static string Quote(string text)
        {
            return System.Text.Json.JsonSerializer.Serialize(text);
        }

        private static string List(IEnumerable<string> items)
        {
            return "[" + string.Join(",", items.Select(Quote)) + "]";
        }
    }
}
