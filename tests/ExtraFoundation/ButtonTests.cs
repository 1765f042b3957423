/*
 * Drives UIButtonEx with pointer and submit events and records both its listeners, in the events
 * list, and the calls its animation and audio plug-ins get, in a static list shared by the two
 * plug-ins. Plug-in types are set on UIButtonEx before a button is made, so the button adds them
 * when created; Dispose sets those static types back to null and clears the shared list so no test
 * leaks into the next.
 */
using System.Collections.Generic;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 3: UIButtonEx's click, press, release, long press and submit, and the plug-ins it adds.</summary>
    public class ButtonTests : UITest
    {
        private readonly List<string> events = new List<string>();

        /// <summary>The animation and audio plug-ins a game registers; they record what the button tells them.</summary>
        public class AnimPlugin : UIButtonAnimPluginBase
        {
            public static readonly List<string> Calls = new List<string>();

            public override void OnPointerDown(float endValue, float duration, int type)
            {
                // The last field shows the plug-in was given its button before the first press.
                Calls.Add("down " + endValue + " " + duration + " " + type + " " + (ownerButton != null));
            }

            public override void OnPointerUp(float endValue, float duration, int type)
            {
                Calls.Add("up " + endValue);
            }
        }

        public class AudioPlugin : UIButtonAudioPluginBase
        {
            public override void DoPointerClick(AudioClip audioClip)
            {
                AnimPlugin.Calls.Add("click sound");
            }

            public override void OnPointerDown(AudioClip audioClip)
            {
                AnimPlugin.Calls.Add("down sound");
            }

            public override void OnPointerUp(AudioClip audioClip)
            {
            }
        }

        public override void Dispose()
        {
            // The plug-in types are static fields on UIButtonEx, so they are reset through
            // reflection.
            Set(typeof(UIButtonEx), "AnimPluginType", null);
            Set(typeof(UIButtonEx), "AudioPluginType", null);
            AnimPlugin.Calls.Clear();
            base.Dispose();
        }

        private UIButtonEx Button()
        {
            GameObject go = Ui("Button", null, typeof(Image), typeof(UIButtonEx));
            UIButtonEx button = go.GetComponent<UIButtonEx>();
            button.OnClick.AddListener(() => events.Add("click"));
            button.OnDown.AddListener(() => events.Add("down"));
            button.OnUp.AddListener(() => events.Add("up"));
            button.OnEnterLongPress.AddListener(() => events.Add("long"));
            button.OnExitLongPress.AddListener(() => events.Add("long end"));
            return button;
        }

        [Fact]
        public void ButtonClicksLongPressesSubmitsAndAddsItsPlugins()
        {
            UIButtonEx.SetAnimPluginType<AnimPlugin>();
            UIButtonEx.SetAudioPluginType<AudioPlugin>();
            UIButtonEx button = Button();
            Assert.NotNull(button.GetComponent<AnimPlugin>());

            Click(button.gameObject);
            Assert.Equal(new[] { "down", "up", "click" }, events);
            // A press scales to 0.8 over 0.1 s with type 0 and the release goes back to 1; the
            // audio plug-in records the press and the click, but its release call records nothing.
            Assert.Equal(new[] { "down 0.8 0.1 0 True", "down sound", "up 1", "click sound" }, AnimPlugin.Calls);

            events.Clear();
            button.LongPress = true;
            button.BeginLongPressTime = 0.5f;
            PointerEventData press = Pointer(button.gameObject);
            button.OnPointerDown(press);
            // With frames of 1/30 s, ten frames are about 0.33 s, short of the 0.5 s wait, and
            // twenty are about 0.67 s, past it.
            EngineLoop.Frames(10);
            Assert.DoesNotContain("long", events);
            EngineLoop.Frames(10);
            Assert.Contains("long", events);
            button.OnPointerUp(press);
            button.OnPointerClick(press);
            // A click after a long press raises nothing, and the long press ends before the up
            // event.
            Assert.Equal(new[] { "down", "long", "long end", "up" }, events);

            events.Clear();
            CanvasRenderer look = button.targetGraphic.canvasRenderer;
            button.OnSubmit(press);
            Assert.Equal(new[] { "click" }, events);
            // Submit shows the pressed colour at once and goes back to the normal colour after a
            // few frames.
            Assert.Equal(button.colors.pressedColor, look.GetColor());
            EngineLoop.Frames(5);
            Assert.Equal(button.colors.normalColor, look.GetColor());
        }

        [Fact]
        public void OtherButtonsAndAnUninteractableButtonDoNotClick()
        {
            UIButtonEx button = Button();
            Click(button.gameObject, PointerEventData.InputButton.Right);
            Assert.DoesNotContain("click", events);

            events.Clear();
            button.interactable = false;
            Click(button.gameObject);
            Assert.Empty(events);
        }

        [Fact]
        public void ForbiddenSoundSkipsTheAudioPlugin()
        {
            UIButtonEx.SetAudioPluginType<AudioPlugin>();
            // With sound forbidden in PlayerPrefs the audio plug-in records nothing; no animation
            // plug-in is set in this test, so the shared list stays empty.
            PlayerPrefs.SetInt("Sound_Forbidden", 1);
            UIButtonEx button = Button();

            Click(button.gameObject);
            Assert.Equal(new[] { "down", "up", "click" }, events);
            Assert.Empty(AnimPlugin.Calls);
        }

        [Fact]
        public void DestroyedButtonLetsGoOfItsListeners()
        {
            UIButtonEx button = Button();
            // The event object is kept so it can be invoked after the button is gone; its
            // listeners no longer run.
            UIButtonEx.ButtonEvent onClick = button.OnClick;
            UnityEngine.Object.DestroyImmediate(button.gameObject);

            onClick.Invoke();
            Assert.Empty(events);
        }
    }
}
