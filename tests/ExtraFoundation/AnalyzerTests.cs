/*
 * Opens the debug console by holding the mouse on its trigger, types commands into its text field
 * through the test GUI and checks what each command changes on the app, on the console's log and
 * on its input line. The console is also built on its own, without the app, to check its log, the
 * clear and exit commands, and the swap of opaque shaders.
 */
using CoreFoundation;
using CoreFoundation.Managers;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 11: the debug console's commands, and the trigger that opens and closes it.</summary>
    public class AnalyzerTests : UITest
    {
        /// <summary>Types the command into the console's focused field and presses Return, for the next IMGUI pass.</summary>
        private static void Command(string command)
        {
            // The console reads keys only while its field has focus; focus and the event are
            // cleared after that frame so later frames run without the command's key press.
            GUI.focusedControl = "MyTextField";
            GUI.Type(command);
            UnityEngine.Event.current = new UnityEngine.Event { type = EventType.KeyDown, keyCode = KeyCode.Return };
            EngineLoop.Frame();
            GUI.focusedControl = string.Empty;
            UnityEngine.Event.current = new UnityEngine.Event();
        }

        /// <summary>Holds the mouse on the trigger for three seconds and a frame.</summary>
        private static void Hold(GameObject trigger)
        {
            trigger.SendMessage("OnMouseDown");
            // 91 frames of 1/30 s are three seconds and one frame, so the hold lasts past three
            // seconds.
            for (int i = 0; i < 91; i++)
            {
                trigger.SendMessage("OnMouseOver");
                EngineLoop.Frame();
            }

            trigger.SendMessage("OnMouseUp");
        }

        [Fact]
        public void HoldOpensTheConsoleWhoseCommandsActOnTheApp()
        {
            StartApp();
            GameObject launcher = Launcher.Instance.gameObject;
            // A disabled statistics component and a UI camera under the Launcher, and a child
            // under a root object, give the ui() and active() commands something to act on.
            PerformanceStatistics statistics = launcher.AddComponent<PerformanceStatistics>();
            statistics.enabled = false;
            GameObject uiCamera = new GameObject("UICamera");
            uiCamera.transform.SetParent(launcher.transform);
            GameObject child = new GameObject("Child");
            child.transform.SetParent(new GameObject("Root").transform);
            GameObject canvas = Ui("Canvas", null, typeof(Canvas), typeof(CanvasScaler));
            GameObject trigger = new GameObject("Trigger", typeof(PerformanceAnalyzerTrigger));

            Hold(trigger);
            PerformanceAnalyzer analyzer = canvas.GetComponent<PerformanceAnalyzer>();
            Transform panel = canvas.transform.Find("PerformanceAnalyzer");
            // The panel sorts above the canvas and holds a 420 by 200 mask that catches raycasts.
            Assert.True(panel.GetComponent<Canvas>().overrideSorting);
            Assert.Equal(GraphicRaycaster.BlockingObjects.TwoD, panel.GetComponent<GraphicRaycaster>().blockingObjects);
            Image blocker = panel.Find("RaycastMask").GetComponent<Image>();
            Assert.True(blocker.raycastTarget);
            Assert.Equal(new Vector2(420f, 200f), blocker.rectTransform.sizeDelta);

            // fps() through the OK button shows the frame rate counted over the frames played; a second one hides it.
            GUI.focusedControl = "MyTextField";
            GUI.Type("fps()");
            GUI.Press("OK");
            EngineLoop.Frames(20);
            float fps = float.Parse(GUI.Drawn.Find(t => t.StartsWith("FPS: ")).Substring(5));
            // Counting starts mid-frame, so the first half second can hold 16 frames of 1/30 s.
            Assert.InRange(fps, 1f, 32.1f);
            Command("fps()");
            EngineLoop.Frame();
            Assert.DoesNotContain(GUI.Drawn, t => t.StartsWith("FPS"));
            Command("ui()");
            // The path is written in another letter case than Root/Child, and the child is still
            // found and hidden.
            Command("active(root/CHILD)");
            Command("wireframe()");
            Assert.False(statistics.enabled);
            Assert.False(uiCamera.activeSelf);
            Assert.False(child.activeSelf);
            Assert.True(CameraManager.Main.WireFrame);
            // Each command submitted with Return leaves the input line empty.
            Assert.Equal(string.Empty, Get<string>(analyzer, "inputCommand"));

            Hold(trigger);
            // The extra frame lets the destroy take effect, since the engine removes destroyed
            // objects at the end of the frame.
            EngineLoop.Frame();
            Assert.True(analyzer == null);
            Assert.Null(canvas.transform.Find("PerformanceAnalyzer"));
        }

        [Fact]
        public void ConsoleLogsUnknownCommandsKeepsMarkedOnesAndExits()
        {
            PerformanceAnalyzer analyzer = new GameObject("Console", typeof(PerformanceAnalyzer)).GetComponent<PerformanceAnalyzer>();
            Command("nothing");
            Command("active(no/such)");
            Command("dance()");
            // A line without a call is a format error, while a path that finds nothing and a call
            // the console does not know each get their own line.
            Assert.Equal("The command format error: nothing\nCan not found the path object: no/such\nUnrecognized command: dance()\n",
                Get<string>(analyzer, "commandLog"));

            Command("@cls()");
            Assert.Equal(string.Empty, Get<string>(analyzer, "commandLog"));
            // A command starting with @ stays in the input line after it runs.
            Assert.Equal("@cls()", Get<string>(analyzer, "inputCommand"));

            Command("exit()");
            EngineLoop.Frame();
            Assert.True(analyzer == null);
        }

        [Fact]
        public void OpaqueCommandSwapsTaggedShadersAndRestoresThem()
        {
            PerformanceAnalyzer analyzer = new GameObject("Console", typeof(PerformanceAnalyzer)).GetComponent<PerformanceAnalyzer>();
            Shader own = Shader.Find("Standard");
            Material opaque = new Material(own);
            // Only the material tagged RenderType Opaque is touched; the untagged one keeps the
            // Standard shader.
            opaque.SetOverrideTag("RenderType", "Opaque");
            Material other = new Material(own);
            MeshRenderer renderer = new GameObject("Opaque", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            renderer.sharedMaterial = opaque;
            new GameObject("Other", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = other;

            Command("opaque(shader)");
            Assert.EndsWith("/Unlit/Blend", opaque.shader.name);
            Assert.Same(own, other.shader);
            // The first opaque(active) leaves the tagged renderer's object active and the second
            // hides it.
            Command("opaque(active)");
            Assert.True(renderer.gameObject.activeSelf);
            Command("opaque(active)");
            Assert.False(renderer.gameObject.activeSelf);
            // Running opaque(shader) again restores the same shader object it replaced.
            Command("opaque(shader)");
            Assert.Same(own, opaque.shader);
        }
    }
}
