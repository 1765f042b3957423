/*
 * Exercises four helper components. The first is a pointer listener that forwards presses,
 * releases, clicks and drags to delegates. The second is an input field whose character limit
 * counts some characters as more than one. The third is a set of guide elements that click or
 * toggle what they sit on and raise a static enable event, and the fourth is a data element that
 * reads typed values and arrays by key. Every callback appends to the shared events list, and each
 * test compares that list's order with the expected sequence. FillData writes straight into the
 * data set's private lists, as its serialized data would.
 */
using System;
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Variables;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 5: the event trigger listener, the weighted input limit, guide elements and data elements.</summary>
    public class HelperTests : UITest
    {
        /// <summary>
        /// This is the shared log of callback names. xUnit builds a new instance of the test class
        /// for each test, so every test starts with the log empty.
        /// </summary>
        private readonly List<string> events = new List<string>();

        [Fact]
        public void HelpersListenLimitGuideAndReadData()
        {
            GameObject target = Ui("Target", null);
            UIEventTriggerListener listener = UIEventTriggerListener.Get(target);
            // Get returns the listener already on the object rather than adding a second one.
            Assert.Same(listener, UIEventTriggerListener.Get(target));
            listener.Clicked = go => events.Add("click " + go.name);
            listener.Down = go => events.Add("down");
            listener.Up = go => events.Add("up");
            listener.Dragging = go => events.Add("drag");
            Click(target);
            listener.OnDrag(Pointer(target));
            Assert.Equal(new[] { "down", "up", "click Target", "drag" }, events);

            GameObject fieldObject = Ui("Field", null);
            // The object is kept inactive while the field is added and set up, so the field's
            // enable step runs only once the limit and text are in place.
            fieldObject.SetActive(false);
            UIInputFieldEx field = fieldObject.AddComponent<UIInputFieldEx>();
            field.characterLimit = 5;
            field.text = "ab中文";
            fieldObject.SetActive(true);
            // With a limit of 5, the expected text fits a letter counting one and each of these
            // characters counting two. So a, b and 中 make 4, and adding 文 would make 6.
            Assert.Equal("ab中", field.text);
            foreach (char c in "文xy")
            {
                field.ProcessEvent(new UnityEngine.Event { type = EventType.KeyDown, character = c });
            }

            // The keys are typed one by one. 文 would reach 6 and is dropped, x reaches 5 and
            // stays, and y would reach 6 and is dropped.
            Assert.Equal("ab中x", field.text);
            fieldObject.SetActive(false);
            // A limit of 0 lets the later y through, even though the text then counts 6.
            field.characterLimit = 0;
            fieldObject.SetActive(true);
            field.ProcessEvent(new UnityEngine.Event { type = EventType.KeyDown, character = 'y' });
            Assert.Equal("ab中xy", field.text);

            GameObject guideObject = Ui("Guide", null);
            guideObject.SetActive(false);
            UIGuideElement guide = guideObject.AddComponent<UIGuideElement>();
            Set(guide, "elementName", "Start");
            Action<UIGuideElement> enabled = g => events.Add("enabled " + g.ElementName);
            // The event is static, so the handler is removed in finally to keep it from firing
            // during other tests.
            UIGuideElement.EnbaleEvent += enabled;
            try
            {
                guideObject.SetActive(true);
            }
            finally
            {
                UIGuideElement.EnbaleEvent -= enabled;
            }

            Button button = Ui("Button", guideObject.transform, typeof(Image), typeof(Button)).GetComponent<Button>();
            button.onClick.AddListener(() => events.Add("button"));
            guide.ClickEvent += g => events.Add("guide click");
            Assert.True(guide.DoClick());
            Click(guideObject);
            // The first four entries come from the listener checks above, so the guide's entries
            // start at index 4.
            Assert.Equal(new[] { "enabled Start", "button", "guide click" }, events.GetRange(4, 3));

            UIDataElement data = Ui("Data", null, typeof(UIDataElement)).GetComponent<UIDataElement>();
            Image image = button.GetComponent<Image>();
            // count is an int value, icon is an object value, and icons is an array holding the
            // button's image.
            FillData(data.getData(), "count", new NValue { Type = MutableType.Int, Value = 3 },
                "icon", new NValue { Type = MutableType.Object, Value = image }, "icons", new NArray(new[] { image }));
            Assert.Equal(3, data.GetInt("count"));
            Assert.Same(image, data.GetObject("icon"));
            Assert.Equal(new[] { image }, data.GetImages("icons"));
            // count holds an int rather than an array, so asking for raw images under it gives
            // null.
            Assert.Null(data.GetRawImages("count"));
        }

        /// <summary>Fills a data set's keys and values as its serialized data does.</summary>
        private static void FillData(UFullDataSet dataSet, params object[] entries)
        {
            // Entries come as a key followed by its value, and an odd count throws when the
            // missing last value is read. Array values go to the array key and array lists, and
            // the rest go to the key and value lists, so each key stays at the same index as its
            // value.
            for (int i = 0; i < entries.Length; i += 2)
            {
                bool array = entries[i + 1] is NArray;
                Get<List<string>>(dataSet, array ? "arrayKeys" : "keys").Add((string)entries[i]);
                if (array)
                {
                    Get<List<NArray>>(dataSet, "arrays").Add((NArray)entries[i + 1]);
                }
                else
                {
                    Get<List<NValue>>(dataSet, "values").Add((NValue)entries[i + 1]);
                }
            }
        }

        [Fact]
        public void ListenerRaisesUpOnlyWhenReleasedOverItself()
        {
            GameObject target = Ui("Target", null);
            UIEventTriggerListener listener = UIEventTriggerListener.Get(target);
            listener.Up = go => events.Add("up");

            // Releases whose pointer target is another object, or null, raise nothing.
            listener.OnPointerUp(Pointer(new GameObject("Elsewhere")));
            listener.OnPointerUp(Pointer(null));
            Assert.Empty(events);
            listener.OnPointerUp(Pointer(target));
            Assert.Equal(new[] { "up" }, events);
        }

        [Fact]
        public void GuideFallsBackToAListItemAndTogglesWithoutChangingTheToggle()
        {
            GameObject itemObject = Ui("Item", null, typeof(UIListViewItem), typeof(DynamicUIGuideElement));
            UIGuideElement guide = itemObject.GetComponent<DynamicUIGuideElement>();
            itemObject.GetComponent<UIListViewItem>().ItemClickEvent += item => events.Add("item");
            // Without a set name, the dynamic guide names itself starting with this prefix.
            Assert.StartsWith("Dynamic UIGuideElement_", guide.ElementName);
            Assert.True(guide.Effective);
            Assert.True(guide.DoClick());
            // On a list item with no toggle below it, a click succeeds but a toggle reports false.
            Assert.False(guide.DoToogle());

            Toggle toggle = Ui("Toggle", itemObject.transform, typeof(Toggle)).GetComponent<Toggle>();
            toggle.onValueChanged.AddListener(on => events.Add("toggle " + on));
            // The toggle's listener hears true, while the toggle's own isOn stays false.
            Assert.True(guide.DoToogle());
            Assert.False(toggle.isOn);
            Assert.Equal(new[] { "item", "toggle True" }, events);

            // A guide with neither a button nor a list item reports that it could not click.
            Assert.False(Ui("Plain", null, typeof(UIGuideElement)).GetComponent<UIGuideElement>().DoClick());
        }
    }
}
