/*
 * Tests CameraManager with a recording image effect and a counting controller. It checks the order
 * of effect callbacks by priority, a render-texture target scaled by the render setting, effect
 * lookup and removal by name, and a late camera that builds effects from serialized mappers. Calls
 * and Blits are static, so effects created from JSON are recorded too; the test constructor clears
 * both lists.
 */
using System.Collections.Generic;
using CoreFoundation.Managers;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    /// <summary>
    /// An image effect that records each step the camera asks of it, and as a game's effect its refreshes: Refresh(2, 1)
    /// switches it on and (2, -1) off.
    /// </summary>
    public class RecordingEffect : ImageEffect
    {
        /// <summary>
        /// Shared by every instance, so assertions see the interleaving of all effects' callbacks.
        /// </summary>
        public static readonly List<string> Calls = new List<string>();
        public static readonly List<RenderTexture[]> Blits = new List<RenderTexture[]>();

        public bool valid = true;
        public readonly List<string> Refreshes = new List<string>();
        public int Level;

        public override void Refresh(int key, float value)
        {
            Refreshes.Add(key + ":" + value);
            // Only key 2 changes Level: Refresh(2, 1) adds 1 and Refresh(2, -1) subtracts 1; other
            // keys are only logged.
            Level += key == 2 ? (int)value : 0;
        }

        protected override void OnInitialize() { Calls.Add("Initialize " + Name); }

        protected override void OnShutdown() { Calls.Add("Shutdown " + Name); }

        /// <summary>
        /// Setting valid to false lets a test make the effect report itself invalid.
        /// </summary>
        protected override bool IsValid() { return valid; }

        protected override void OnPreRender() { Calls.Add("PreRender " + Name); }

        protected override void OnPostRender() { Calls.Add("PostRender " + Name); }

        protected override void OnRenderImage(RenderTexture src, RenderTexture dst)
        {
            Calls.Add("RenderImage " + Name);
            Blits.Add(new[] { src, dst });
        }
    }

    public class CameraTests : EngineTest
    {
        /// <summary>
        /// Counts how often the manager drives the controller's update and late update.
        /// </summary>
        private sealed class Controller : CameraController
        {
            public int Updates;
            public int LateUpdates;

            public override void OnUpdating() { Updates++; }

            public override void OnLateUpdating() { LateUpdates++; }
        }

        public CameraTests()
        {
            RecordingEffect.Calls.Clear();
            RecordingEffect.Blits.Clear();
        }

        [Fact]
        public void MainCameraRunsControllerEffectsAndRenderTexture()
        {
            StartApp();
            CameraManager main = CameraManager.Main;
            Controller controller = new Controller { IsEnabled = true };
            main.Controller = controller;
            main.AddImageEffect(new RecordingEffect { Name = "Blur", Priority = 5 });
            main.AddImageEffect(new RecordingEffect { Name = "Gray", Priority = 1 });
            List<RenderTexture> targets = new List<RenderTexture>();
            main.TargetChange = targets.Add;
            // Enabling the render setting at 0.5 makes the camera draw into a 640 by 360 texture,
            // reported once through TargetChange.
            main.SetRenderSetting(true, 0.5f);

            EngineLoop.Frame();
            // The first frame includes set-up, so the lists are cleared to record one steady
            // frame.
            RecordingEffect.Calls.Clear();
            RecordingEffect.Blits.Clear();
            EngineLoop.Frame();

            Assert.Same(main, controller.Manager);
            // Both frames count, so there are two of each update.
            Assert.Equal((2, 2), (controller.Updates, controller.LateUpdates));
            // Lower priority goes first: Gray (1) pre-renders before Blur (5), post-render runs in
            // reverse, and images are processed Gray then Blur.
            Assert.Equal(new[] { "PreRender Gray", "PreRender Blur", "PostRender Blur", "PostRender Gray", "RenderImage Gray",
                "RenderImage Blur" }, RecordingEffect.Calls);
            RenderTexture target = Assert.Single(targets);
            Assert.Equal((640, 360), (target.width, target.height));
            Assert.Same(target, main.Camera.targetTexture);
            // The effects form a chain: Gray's output is Blur's input, and Blur writes into the
            // target texture.
            Assert.Same(RecordingEffect.Blits[0][1], RecordingEffect.Blits[1][0]);
            Assert.Same(target, RecordingEffect.Blits[1][1]);
            // Screen coordinates still map to the centre ray even though the camera draws into a
            // smaller texture.
            Ray centre = main.ScreenPointToRay(new Vector3(640f, 360f, 0f));
            Assert.True(Vector3.Angle(main.transform.forward, centre.direction) < 0.01f);

            main.SetRenderSetting(false, 0.5f);
            EngineLoop.Frame();
            Assert.Null(main.Camera.targetTexture);
            Assert.True(Vector3.Angle(main.transform.forward, main.ScreenPointToRay(new Vector3(640f, 360f, 0f)).direction) < 0.01f);
            // Turning the setting off reports null after the target.
            Assert.Equal(new RenderTexture[] { target, null }, targets);
        }

        [Fact]
        public void EffectsAreFoundRemovedAndSkippedByName()
        {
            StartApp();
            CameraManager main = CameraManager.Main;
            RecordingEffect gray = new RecordingEffect { Name = "Gray" };
            main.AddImageEffect(gray);
            // The duplicate add is ignored: "Initialize Gray" appears once in the calls.
            main.AddImageEffect(gray);
            main.AddImageEffect(new RecordingEffect { Name = "Off", IsEnabled = false });
            main.AddImageEffect(new RecordingEffect { Name = "Edge" });

            Assert.Same(gray, main.GetImageEffect("Gray"));
            Assert.Null(main.GetImageEffect("Missing"));
            // An invalid effect still gets its pre-render and post-render calls, but the calls
            // show no RenderImage for it.
            gray.valid = false;
            EngineLoop.Frame();
            Assert.True(main.RemoveImageEffect("Gray"));
            Assert.False(main.RemoveImageEffect("Gray"));
            // The disabled "Off" effect is initialized but gets no render calls; removal shuts
            // Gray down.
            Assert.Equal(new[] { "Initialize Gray", "Initialize Off", "Initialize Edge", "PreRender Gray", "PreRender Edge",
                "PostRender Edge", "PostRender Gray", "RenderImage Edge", "Shutdown Gray" }, RecordingEffect.Calls);
        }

        [Fact]
        public void CameraThatWakesAfterStartUpMapsItsEffectsAndIsNotMain()
        {
            StartApp();
            CameraManager main = CameraManager.Main;
            GameObject other = new GameObject("Other Camera");
            RenderTexture minimap = new RenderTexture(256, 256, 16);
            other.AddComponent<Camera>().targetTexture = minimap;

            // The effect is built from its class name, with Priority 7 taken from the data set,
            // and is then found by its short class name.
            CameraManager manager = AddFilled<CameraManager>(other, "{\"mainCamera\":true,\"effectMappers\":[{\"className\":"
                + "\"Tests.CoreFoundation.RecordingEffect\",\"dataSet\":{\"keys\":[\"Priority\"],\"values\":[{\"type\":0,\"intValue\":7}]}}]}");

            // A camera that wakes after start-up does not take over Main, even though its data
            // asks to be the main camera.
            Assert.Same(main, CameraManager.Main);
            Assert.Equal(7, manager.GetImageEffect("RecordingEffect").Priority);
            Assert.Equal(new[] { "Initialize RecordingEffect" }, RecordingEffect.Calls);

            // The scene's own target texture stays on the camera and is never handed back as a temporary.
            EngineLoop.Frame();
            Assert.Same(minimap, manager.Camera.targetTexture);
            Object.Destroy(other);
            EngineLoop.Frame();
            Assert.DoesNotContain(minimap, RenderTexture.releasedTemporaries);
        }
    }
}
