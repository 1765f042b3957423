/*
 * Drives InputManager with a simulated mouse and touches, one frame at a time, and records each
 * gesture event as "Kind id", with " on" when the gesture continues. The constructor starts the
 * app and subscribes to every event, and Dispose restores the static settings a test may change.
 * Each Mouse call is exactly one 0.02-second frame, so the position and time between press and
 * release are set by the sequence of calls.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Inputs;
using UnityEngine;
using Xunit;

namespace Tests.CoreFoundation
{
    public class InputTests : EngineTest
    {
        private const float Dt = 0.02f;
        private readonly List<string> events = new List<string>();

        public InputTests()
        {
            StartApp();
            // Lets the gestures of an earlier test run out.
            EngineLoop.Frames(20);
            // For example, a continued slide of pointer 0 is recorded as "Sliding 0 on".
            Action<string, List<InputData>> record = (kind, list) => list.ForEach(d => events.Add(kind + " " + d.Id + (d.Continued ? " on" : string.Empty)));
            InputManager.Down += list => record("Down", list);
            InputManager.Up += list => record("Up", list);
            InputManager.Click += list => record("Click", list);
            InputManager.DoubleClick += list => record("DoubleClick", list);
            InputManager.MultiClick += list => record("MultiClick", list);
            InputManager.Holding += list => record("Holding", list);
            InputManager.Sliding += list => record("Sliding", list);
        }

        public override void Dispose()
        {
            // Torn down before the settings are reset, so the next test starts from a fresh state.
            InputManager.Destory();
            InputManager.ValidRect = new Rect(0f, 0f, 1f, 1f);
            InputManager.EnableInput = true;
            InputManager.SetPickSelector(null);
            base.Dispose();
        }

        /// <summary>Presses the left button at the position, or moves it there while it is held, for one frame.</summary>
        private static void Mouse(bool pressed, float x, float y = 100f)
        {
            Input.mousePosition = new Vector3(x, y, 0f);
            Input.SetMouseButton(0, pressed);
            EngineLoop.Frame(Dt);
        }

        [Fact]
        public void QuickPressesGiveClickThenDoubleClick()
        {
            Mouse(true, 100f);
            Mouse(false, 100f);
            Mouse(true, 100f);
            // A 10-pixel drift on the second release still counts as a double click.
            Mouse(false, 110f);
            EngineLoop.Frames(20, Dt);

            Assert.Equal(new[] { "Down 0", "Up 0", "Click 0", "MultiClick 0", "Down 0", "MultiClick 0", "Up 0", "MultiClick 0",
                "DoubleClick 0" }, events.GetRange(0, 9));
            // After the clicks, the trailing frames report only MultiClick, and the total stays
            // between 10 and 24 events.
            Assert.All(events.GetRange(9, events.Count - 9), e => Assert.Equal("MultiClick 0", e));
            Assert.InRange(events.Count, 10, 24);
        }

        [Fact]
        public void HeldButtonHoldsAndAFastMoveSlides()
        {
            Mouse(true, 100f);
            // A 20-pixel move does not slide; the jump to 300 starts the slide and the jump to 400
            // continues it.
            Mouse(true, 120f);
            Mouse(true, 300f);
            Mouse(true, 400f);
            Mouse(false, 400f);

            // Neither a Holding nor a Click event is recorded here.
            Assert.Equal(new[] { "Down 0", "Sliding 0", "Sliding 0 on", "Up 0" }, events);
        }

        [Fact]
        public void HoldingStartsAfterItsMinimumTime()
        {
            Mouse(true, 100f);
            // 0.25 s of small frames and then one of 0.2 s pass the minimum, so Holding starts and
            // then continues every frame until Up.
            EngineLoop.Frames(5, 0.05f);
            EngineLoop.Frame(0.2f);
            Mouse(false, 100f);

            Assert.Equal(new[] { "Down 0", "Holding 0", "Holding 0 on" }, events.GetRange(0, 3));
            Assert.Equal(new[] { "Holding 0 on", "Up 0" }, events.GetRange(events.Count - 2, 2));
            Assert.All(events.GetRange(2, events.Count - 3), e => Assert.Equal("Holding 0 on", e));
        }

        [Fact]
        public void PressesOutsideTheValidRectOrWhileDisabledAreIgnored()
        {
            // Only the right half of the screen is valid, so the press at x 100 gives no Down, yet
            // its release still yields "Up 0".
            InputManager.ValidRect = new Rect(0.5f, 0f, 0.5f, 1f);
            Mouse(true, 100f);
            Mouse(false, 100f);
            InputManager.EnableInput = false;
            // With input disabled, the press and release at x 1000 record nothing, even though
            // that point lies in the valid half.
            Mouse(true, 1000f);
            Mouse(false, 1000f);

            Assert.Equal(new[] { "Up 0" }, events);
        }

        [Fact]
        public void ClickNeedsThePickedObjectToStayUnderThePointer()
        {
            GameObject left = new GameObject("Left");
            GameObject right = new GameObject("Right");
            // Objects are picked by screen half, split at x 640.
            InputManager.SetPickSelector(position => position.x < 640f ? left : right);

            Mouse(true, 100f);
            Mouse(false, 1000f);
            Mouse(true, 1000f);
            Mouse(false, 1100f);

            // Press on the left and release on the right gives no click; press and release both on
            // the right gives Click.
            Assert.Equal(new[] { "Down 0", "Up 0", "Down 0", "Up 0", "Click 0", "MultiClick 0" }, events);
        }

        [Fact]
        public void TouchesTakeThePlaceOfTheMouse()
        {
            // The mouse button is held as well, but only touch events are recorded, under the
            // finger id 3.
            Input.SetMouseButton(0, true);
            Input.SetTouches(new Touch { fingerId = 3, phase = TouchPhase.Began, position = new Vector2(50f, 50f) });
            EngineLoop.Frame(Dt);
            Input.SetTouches(new Touch { fingerId = 3, phase = TouchPhase.Ended, position = new Vector2(50f, 50f) });
            EngineLoop.Frame(Dt);
            Input.SetTouches();
            Input.SetMouseButton(0, false);

            Assert.Equal(new[] { "Down 3", "Up 3", "Click 3", "MultiClick 3" }, events);
        }
    }
}
