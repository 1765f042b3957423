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
        /// <summary>Types the command into the console's field and presses Enter, as the IMGUI pass delivers it.</summary>
        private static void Command(PerformanceAnalyzer analyzer, string command)
        {
            Set(analyzer, "inputCommand", command);
            GUI.focusedControl = "MyTextField";
            UnityEngine.Event.current = new UnityEngine.Event { type = EventType.KeyDown, keyCode = KeyCode.Return };
            try
            {
                Call(analyzer, "OnGUI");
            }
            finally
            {
                GUI.focusedControl = string.Empty;
                UnityEngine.Event.current = new UnityEngine.Event();
            }
        }

        /// <summary>Holds the mouse on the trigger for three seconds and a frame.</summary>
        private static void Hold(GameObject trigger)
        {
            trigger.SendMessage("OnMouseDown");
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
            PerformanceStatistics statistics = launcher.AddComponent<PerformanceStatistics>();
            GameObject uiCamera = new GameObject("UICamera");
            uiCamera.transform.SetParent(launcher.transform);
            GameObject child = new GameObject("Child");
            child.transform.SetParent(new GameObject("Root").transform);
            GameObject canvas = Ui("Canvas", null, typeof(Canvas), typeof(CanvasScaler));
            GameObject trigger = new GameObject("Trigger", typeof(PerformanceAnalyzerTrigger));

            Hold(trigger);
            PerformanceAnalyzer analyzer = canvas.GetComponent<PerformanceAnalyzer>();
            Transform panel = canvas.transform.Find("PerformanceAnalyzer");
            Assert.True(panel.GetComponent<Canvas>().overrideSorting);
            Assert.Equal(GraphicRaycaster.BlockingObjects.TwoD, panel.GetComponent<GraphicRaycaster>().blockingObjects);
            Image blocker = panel.Find("RaycastMask").GetComponent<Image>();
            Assert.True(blocker.raycastTarget);
            Assert.Equal(new Vector2(420f, 200f), blocker.rectTransform.sizeDelta);

            Command(analyzer, "fps()");
            Command(analyzer, "ui()");
            Command(analyzer, "active(root/CHILD)");
            Command(analyzer, "wireframe()");
            Assert.False(statistics.enabled);
            Assert.False(uiCamera.activeSelf);
            Assert.False(child.activeSelf);
            Assert.True(CameraManager.Main.WireFrame);
            Assert.Equal(string.Empty, Get<string>(analyzer, "inputCommand"));

            Hold(trigger);
            EngineLoop.Frame();
            Assert.True(analyzer == null);
            Assert.Null(canvas.transform.Find("PerformanceAnalyzer"));
        }

        [Fact]
        public void ConsoleLogsUnknownCommandsKeepsMarkedOnesAndExits()
        {
            PerformanceAnalyzer analyzer = new GameObject("Console", typeof(PerformanceAnalyzer)).GetComponent<PerformanceAnalyzer>();
            Command(analyzer, "nothing");
            Command(analyzer, "active(no/such)");
            Command(analyzer, "dance()");
            Assert.Equal("The command format error: nothing\nCan not found the path object: no/such\nUnrecognized command: dance()\n",
                Get<string>(analyzer, "commandLog"));

            Command(analyzer, "@cls()");
            Assert.Equal(string.Empty, Get<string>(analyzer, "commandLog"));
            Assert.Equal("@cls()", Get<string>(analyzer, "inputCommand"));

            Command(analyzer, "exit()");
            EngineLoop.Frame();
            Assert.True(analyzer == null);
        }

        [Fact]
        public void OpaqueCommandSwapsTaggedShadersAndRestoresThem()
        {
            PerformanceAnalyzer analyzer = new GameObject("Console", typeof(PerformanceAnalyzer)).GetComponent<PerformanceAnalyzer>();
            Shader own = Shader.Find("Standard");
            Material opaque = new Material(own);
            opaque.SetOverrideTag("RenderType", "Opaque");
            Material other = new Material(own);
            MeshRenderer renderer = new GameObject("Opaque", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
            renderer.sharedMaterial = opaque;
            new GameObject("Other", typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterial = other;

            Command(analyzer, "opaque(shader)");
            Assert.EndsWith("/Unlit/Blend", opaque.shader.name);
            Assert.Same(own, other.shader);
            Command(analyzer, "opaque(active)");
            Assert.True(renderer.gameObject.activeSelf);
            Command(analyzer, "opaque(active)");
            Assert.False(renderer.gameObject.activeSelf);
            Command(analyzer, "opaque(shader)");
            Assert.Same(own, opaque.shader);
        }
    }
}
