/*
 * Covers the framework's small utilities: logging levels and handlers, the per-frame profiler
 * samples, the sensitive-word filter, Mecanim listeners, notifications, shader caching, array and
 * list helpers, Whether, the singletons and DirectoryTree. RecordingProfiler is found by the
 * framework itself and logs samples into a static list only while Recording is set. Dispose puts
 * the static Log and profiler settings back, so no test's changes leak into the next.
 */
using System;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Utilities;
using Example;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>A profiler that the framework finds by reflection; records the samples while a test asks it to.</summary>
    public class RecordingProfiler : IProfiler
    {
        /// <summary>
        /// Static, because the framework creates the profiler, not the test; Recording keeps
        /// samples from other tests out.
        /// </summary>
        public static readonly List<string> Samples = new List<string>();
        public static bool Recording;

        public void BeginSample(string name)
        {
            if (Recording) Samples.Add(name);
        }

        public void BeginSample(string name, UnityEngine.Object targetObject)
        {
            // App.gameObject is the Launcher's object, so the sample reads "Object Launcher".
            if (Recording) Samples.Add(name + " " + targetObject.name);
        }

        public void EndSample()
        {
            if (Recording) Samples.Add("end");
        }
    }

    public class UtilityTests : EngineTest
    {
        private sealed class Listener : IMecanimEventListener
        {
        }

        private sealed class Service : Singleton<Service>
        {
        }

        private sealed class Manager : SingletonComponent<Manager>
        {
        }

        private readonly RecordingLog handler = new RecordingLog();
        /// <summary>
        /// Captured when the test object is built, so that Dispose can restore it.
        /// </summary>
        private readonly ILogHandler defaultHandler = Log.LogHandler;

        public override void Dispose()
        {
            Log.LogHandler = defaultHandler;
            Log.Enable = true;
            // -1 lets every level through, which is what the other tests expect by default.
            Log.LogLevel = -1;
            RecordingProfiler.Recording = false;
            RecordingProfiler.Samples.Clear();
            base.Dispose();
        }

        /// <summary>
        /// One call at each level, so a test can see which of them a setting lets through.
        /// </summary>
        private void LogEach()
        {
            Log.Info("i");
            Log.InfoWithLevel("deep", 2);
            Log.WarningFormat("w{0}", 1);
            Log.ErrorFormat("e{0}", 2);
            Log.Exception(new Exception("x"));
        }

        [Fact]
        public void LogFollowsThePlatformSettingsLevel()
        {
            // Lowering the platform debugLevel from 3 to 1 leaves only the error and the
            // exception.
            StartApp(FirstScene.LauncherData.Replace("\"debugLevel\":3", "\"debugLevel\":1"));
            Log.LogHandler = handler;

            LogEach();

            Assert.Equal(new[] { "error e2", "exception x" }, handler.Lines);
        }

        [Fact]
        public void LogLevelEnableAndHandlerDecideWhatIsWritten()
        {
            Log.LogHandler = handler;
            // With -1, Info appears as level 3 and InfoWithLevel 2 as level 5.
            Log.LogLevel = -1;
            LogEach();
            // With a limit of 3, the level-5 "deeper" is dropped and the level-3 "info" is kept.
            Log.LogLevel = 3;
            Log.InfoWithLevelFormat(2, "{0}", "deeper");
            Log.InfoFormat("{0}", "info");
            Log.Enable = false;
            // Nothing is written while logging is disabled, and with no handler the error is
            // dropped without throwing.
            Log.Error("off");
            Log.Enable = true;
            Log.LogHandler = null;
            Log.Error("none");

            Assert.Equal(new[] { "info 3 i", "info 5 deep", "warning w1", "error e2", "exception x", "info 3 info" }, handler.Lines);
        }

        [Fact]
        public void ProfilerHearsTheSamplesOfEachFrame()
        {
            StartApp();
            RecordingProfiler.Recording = true;

            EngineLoop.Frame();
            // The sample for an object carries that object's name.
            Profiler.BeginSampleObject("Object", App.gameObject);
            Profiler.EndSample();

            List<string> samples = RecordingProfiler.Samples;
            // One frame samples AtomManager, InputManager, App and SceneManager in that order,
            // each closed by "end".
            Assert.Equal(new[] { "AtomManager.Update", "end", "InputManager.Update", "end", "App.Update", "end", "SceneManager.Update", "end",
                "Object Launcher", "end" }, samples.GetRange(samples.IndexOf("AtomManager.Update"), 10));
        }

        [Fact]
        public void FilterFindsAndMasksDictionaryWordsInAnyCase()
        {
            string[] words = { "ugly", "Bad", "badword" };
            SensitiveWordFilter filter = new SensitiveWordFilter();
            filter.LoadDictionary(words, '#');
            // After this second load, "fine" does not count as sensitive, and the masks use '*'.
            filter.LoadDictionary(new[] { "fine" }, '*');

            Assert.True(filter.HasSensitiveWord("This is BAD"));
            Assert.False(filter.HasSensitiveWord("This is fine"));
            // Matching ignores case, and a space inside a word is matched and masked as well: "u
            // gly" becomes five '*'.
            Assert.Equal("a *** and ******* and *****!", filter.ReplaceSensitiveWord("a bad and BadWord and u gly!"));
            // Loading leaves the caller's array unchanged.
            Assert.Equal(new[] { "ugly", "Bad", "badword" }, words);
            // A filter with no dictionary returns the text as it is.
            Assert.Equal("x", new SensitiveWordFilter().ReplaceSensitiveWord("x"));
        }

        [Fact]
        public void ListenersNotificationsAndShadersAreKeptForTheirCallers()
        {
            Animator animator = new GameObject("Actor").AddComponent<Animator>();
            Listener listener = new Listener();
            MecanimEventManager.AddListener(animator, listener);
            // Adding the same listener twice keeps it once; a null animator gives null rather than
            // an empty list.
            MecanimEventManager.AddListener(animator, listener);
            Assert.Equal(new IMecanimEventListener[] { listener }, MecanimEventManager.GetListeners(animator));
            MecanimEventManager.RemoveListener(animator, listener);
            Assert.Empty(MecanimEventManager.GetListeners(animator));
            Assert.Null(MecanimEventManager.GetListeners(null));

            // With no implementation set, Push answers false.
            Assert.False(AppNotification.Push("wake", DateTime.Now, false));
            List<string> pushed = new List<string>();
            AppNotification.SetImpl((message, time, repeat) => { pushed.Add(message + " " + time.Hour + " " + repeat); return true; }, () => true);
            // The int form takes an hour: 7 reaches the implementation as a time whose Hour is 7.
            AppNotification.Push("wake", 7, true);
            Assert.True(AppNotification.Clean());
            // Clears the implementation so later tests see none.
            AppNotification.SetImpl(null, null);
            Assert.Equal(new[] { "wake 7 True" }, pushed);

            Shader shader = Shaders.Find("Custom/Glow");
            Shaders.CleanCache();
            Shaders.Cache(new List<Shader> { shader, Shader.Find("Custom/Glow") });
            // Cache keeps the shader that was already found, so Find returns that same instance.
            Assert.Same(shader, Shaders.Find("Custom/Glow"));
        }

        [Fact]
        public void SmallHelpersKeepTheirRules()
        {
            int[] numbers = { 1, 2, 3 };
            Assert.True(TArray<int>.Contains(numbers, 2));
            TArray<int>.Reset(numbers, 4);
            Assert.Equal(new[] { 4, 4, 4 }, numbers);
            Assert.Empty(TArray<string>.Empty);
            int[] shared = TList<int>.ToArray(new List<int> { 1, 2 });
            // ToArray reuses one shared array: the second call returns the same instance with new
            // contents, overwriting what the first caller holds.
            Assert.Same(shared, TList<int>.ToArray(TList<int>.TempRange(new[] { 5, 6 })));
            Assert.Equal(new[] { 5, 6 }, shared);

            // And starts true and stays false after one Failed; Or starts false and turns true on
            // one Succeed; the plain form keeps the last call.
            Whether and = new Whether(Whether.Mode.And, true);
            Whether or = new Whether(Whether.Mode.Or, false);
            Whether last = new Whether(true);
            foreach (Whether w in new[] { and, or, last })
            {
                w.Failed();
                w.Succeed();
            }

            Assert.Equal((false, true, true), (and.Value, or.Value, last.Value));
        }

        [Fact]
        public void SingletonsHoldTheirOneInstance()
        {
            Service service = Singleton<Service>.Create<Service>();
            Assert.Same(service, Singleton<Service>.Create<Service>());
            // Release clears the instance, so Instance reads null afterwards.
            service.Release();
            Assert.Null(Singleton<Service>.Instance);

            Manager manager = new GameObject("Manager").AddComponent<Manager>();
            Assert.Same(manager, SingletonComponent<Manager>.Instance);
            // Destroying the component's GameObject clears SingletonComponent's Instance.
            UnityEngine.Object.DestroyImmediate(manager.gameObject);
            Assert.Null(SingletonComponent<Manager>.Instance);
        }

        [Fact]
        public void DirectoryTreeGivesARemovedFoldersFilesBackToItsParent()
        {
            // A fresh temporary folder, deleted in finally even if an assert fails.
            string root = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(root + "/levels/forest");
            System.IO.File.WriteAllText(root + "/levels/forest/tree.txt", "");
            try
            {
                DirectoryTree tree = new DirectoryTree();
                tree.Add(root);
                DirectoryNode levels = tree.Add(root + "/levels");
                tree.Add(root + "/levels/forest");
                // levels has no files of its own; tree.txt belongs to forest.
                Assert.Empty(levels.FileList);

                // Removing forest passes its file up to levels, and a second removal finds nothing
                // to remove.
                Assert.True(tree.Remove(root + "/levels/forest"));
                Assert.Equal(new[] { root + "/levels/forest/tree.txt" }, levels.FileList);
                Assert.False(tree.Remove(root + "/levels/forest"));

                // A folder added between a node and its deeper child takes that child under it.
                Assert.True(tree.Remove(root + "/levels"));
                // forest, added again, sits directly under root until levels is added between
                // them.
                tree.Add(root + "/levels/forest");
                Assert.Empty(tree.Add(root + "/levels").FileList);

                List<string> removed = new List<string>();
                tree.FileRemoved += (node, file) => removed.Add(file);
                System.IO.Directory.Delete(root + "/levels", true);
                // Refresh compares the tree with the disk and raises FileRemoved for the file the
                // deletion took away.
                tree.Refresh();
                Assert.Equal(new[] { root + "/levels/forest/tree.txt" }, removed);
            }
            finally
            {
                System.IO.Directory.Delete(root, true);
            }
        }
    }
}
