/*
 * Loads and unloads a registered scene and checks the SceneManager events, the scene's Root and
 * the configurator calls. Other tests cover name lookup, scenes that are not in the build, and the
 * objects the manager updates each frame. RegisterLevel hands Unity's scene manager a build action
 * that creates a "Stray" root and a "Root" with a SceneRoot. The SceneRoot's mapper data creates a
 * RecordingConfigurator labelled "level", which logs what the root calls on it. Strategy logs add,
 * remove and update calls, and Live counts its updates while it reports itself alive.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Managers;
using UnityEngine;
using Xunit;
using USceneManager = UnityEngine.SceneManagement.SceneManager;

namespace Tests.CoreFoundation
{
    /// <summary>A scene configurator named in a SceneRoot's mappers; records what the root asks of it.</summary>
    public class RecordingConfigurator : ISceneConfigurator
    {
        /// <summary>
        /// Static, because the configurator is created by a mapper from its class name, not by the
        /// test; RegisterLevel clears it.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();

        /// <summary>
        /// Filled from the mapper data with "level".
        /// </summary>
        public string label = string.Empty;

        public void OnInitializing()
        {
            Calls.Add("Initializing " + label);
        }

        public void OnSceneLoaded()
        {
            Calls.Add("Loaded " + label);
        }
    }

    public class SceneTests : EngineTest
    {
        private const string LevelPath = "Assets/Scenes/Level1.unity";

        private sealed class Strategy : ISceneStrategy
        {
            public readonly List<string> Calls = new List<string>();

            public void OnAdded(SceneObject sceneObject)
            {
                Calls.Add("Added " + sceneObject.Graph.name);
            }

            public void OnRemoved(SceneObject sceneObject)
            {
                Calls.Add("Removed " + sceneObject.Graph.name);
            }

            public void OnUpdating()
            {
                Calls.Add("Updating");
            }
        }

        private sealed class Live : LiveObject
        {
            private readonly Transform graph;
            public bool Alive = true;
            public int Updates;

            public Live(string name)
            {
                graph = new GameObject(name).transform;
            }

            public override Transform Graph => graph;

            /// <summary>
            /// While false, the manager must skip OnUpdating, so a resting object's Updates stays
            /// 0.
            /// </summary>
            public override bool IsAlive => Alive;

            public override void OnUpdating()
            {
                Updates++;
            }
        }

        /// <summary>Registers a level whose build makes a root with a SceneRoot (one configurator) and a stray root.</summary>
        private static void RegisterLevel(string path)
        {
            RecordingConfigurator.Calls.Clear();
            USceneManager.Register(path, () =>
            {
                // After the load the test expects Stray to be gone, while Root stays as the
                // scene's Root.
                new GameObject("Stray");
                AddFilled<SceneRoot>(new GameObject("Root"), "{\"configuratorMappers\":[{\"className\":"
                    + "\"Tests.CoreFoundation.RecordingConfigurator\",\"dataSet\":{\"keys\":[\"label\"],"
                    + "\"values\":[{\"type\":3,\"stringValue\":\"level\"}]}}]}");
            });
        }

        [Fact]
        public void LoadAsyncAndUnloadAsyncRaiseTheirEvents()
        {
            StartApp();
            RegisterLevel(LevelPath);
            List<string> events = new List<string>();
            SceneManager.Loaded += s => events.Add("Loaded " + s.Name);
            // The scene on either side of a switch can be null, hence the null-conditional reads.
            SceneManager.Switched += (last, current) => events.Add("Switched " + last?.Name + " " + current?.Name);
            SceneManager.Unloaded += s => events.Add("Unloaded " + s.Name);

            YieldHandle load = SceneManager.LoadAsync(LevelPath);
            Assert.True(EngineLoop.RunUntil(() => load.IsCompleted, 10));
            // Loading a scene that is already loaded raises no further events: only one Switched
            // and Loaded pair is expected.
            YieldHandle again = SceneManager.LoadAsync(LevelPath);
            Assert.True(EngineLoop.RunUntil(() => again.IsCompleted, 10));
            // Lower case still finds "Level1", the file name without folder or extension.
            Scene level = SceneManager.GetByName("level1");

            // The switch comes from the Persist scene and is raised before Loaded.
            Assert.Equal(new[] { "Switched Persist Level1", "Loaded Level1" }, events);
            Assert.Same(level, SceneManager.CurrentScene);
            Assert.True(level.IsValid());
            Assert.Equal("Root", level.Root.name);
            Assert.Null(GameObject.Find("Stray"));
            // The configurator hears Initializing before Loaded.
            Assert.Equal(new[] { "Initializing level", "Loaded level" }, RecordingConfigurator.Calls);

            events.Clear();
            YieldHandle unload = SceneManager.UnloadAsync(LevelPath);
            Assert.True(EngineLoop.RunUntil(() => unload.IsCompleted, 10));

            Assert.Contains("Unloaded Level1", events);
            Assert.Null(SceneManager.GetByName("Level1"));
            Assert.Null(GameObject.Find("Root"));
            // After unloading, the name no longer resolves, the Root is destroyed and the Scene
            // object reports itself invalid.
            Assert.False(level.IsValid());
        }

        [Fact]
        public void LoadFinishesWhenTheSceneHasLoaded()
        {
            StartApp();
            RegisterLevel(LevelPath);
            List<Scene> loaded = new List<Scene>();
            SceneManager.Loaded += loaded.Add;

            Assert.True(SceneManager.Load(LevelPath));
            // Another folder and other letter case name the same scene: Load answers true, yet
            // only one Loaded event is expected.
            Assert.True(SceneManager.Load("Other/LEVEL1.unity"));
            // Load finishes over later frames, so two frames pass before its results are checked.
            EngineLoop.Frames(2);

            Scene level = Assert.Single(loaded);
            Assert.Same(level, SceneManager.CurrentScene);
            Assert.Equal(new[] { "Initializing level", "Loaded level" }, RecordingConfigurator.Calls);
            Assert.True(SceneManager.Unload(LevelPath));
            Assert.DoesNotContain(level, SceneManager.SceneList);
        }

        [Fact]
        public void SceneThatIsNotInTheBuildIsNotListed()
        {
            StartApp();

            // A path with no registered build is refused by Load and Unload alike, and no scene is
            // listed for it.
            Assert.False(SceneManager.Load("Assets/Scenes/Missing.unity"));
            Assert.Null(SceneManager.GetByName("Missing"));
            Assert.False(SceneManager.Unload("Assets/Scenes/Missing.unity"));
        }

        [Fact]
        public void StrategyAndLiveObjectsFollowTheApp()
        {
            StartApp();
            Strategy first = new Strategy();
            Strategy second = new Strategy();
            Live live = new Live("Live");
            Live resting = new Live("Resting") { Alive = false };
            SceneManager.SetStrategy(first);
            SceneManager.AddObject(live);
            // The duplicate add is ignored: only one "Added Live" is logged.
            SceneManager.AddObject(live);
            SceneManager.AddObject(resting);

            EngineLoop.Frames(2);
            // Replacing the strategy tells the old one that every object is removed and the new
            // one that every object is added.
            SceneManager.SetStrategy(second);
            SceneManager.RemoveObject(resting);
            // The second removal is ignored, so "Removed Resting" appears once in second.Calls.
            SceneManager.RemoveObject(resting);
            EngineLoop.Frame();

            Assert.Equal(new[] { "Added Live", "Added Resting", "Updating", "Updating", "Removed Live", "Removed Resting" }, first.Calls);
            Assert.Equal(new[] { "Added Live", "Added Resting", "Removed Resting", "Updating" }, second.Calls);
            // Two frames under the first strategy and one under the second give 3 updates; resting
            // is never alive, so it gets none.
            Assert.Equal(3, live.Updates);
            Assert.Equal(0, resting.Updates);
        }
    }
}
