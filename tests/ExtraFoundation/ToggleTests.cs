using System.Collections.Generic;
using ExtraFoundation.Components;
using UnityEngine;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 4: ToggleEx's pre-check veto, TabManager's selection and ToggleObjects.</summary>
    public class ToggleTests : UITest
    {
        private readonly List<string> selected = new List<string>();

        /// <summary>A tab bar of three ToggleEx tabs with Tab1 as the default, as a scene holds it.</summary>
        private TabManager Tabs(out ToggleEx[] tabs)
        {
            // The bar stays inactive while its tabs and TabManager are added, so the manager
            // starts only at activation, once defaultSelect and the callback are in place.
            GameObject bar = Ui("Tabs", null);
            bar.SetActive(false);
            tabs = new ToggleEx[3];
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i] = Ui("Tab" + i, bar.transform, typeof(ToggleEx)).GetComponent<ToggleEx>();
            }

            TabManager manager = bar.AddComponent<TabManager>();
            Set(manager, "defaultSelect", tabs[1]);
            manager.OnTabSelectChanged = (t, name) => selected.Add(name);
            bar.SetActive(true);
            return manager;
        }

        [Fact]
        public void TabsSelectByDefaultByClickAndByNameAndAPreCheckVetoes()
        {
            ToggleEx[] tabs;
            TabManager manager = Tabs(out tabs);
            // Activation alone selects nothing; the default tab is reported only after frames have
            // run.
            Assert.Empty(selected);
            EngineLoop.Frames(2);
            Assert.Equal(new[] { "Tab1" }, selected);
            Assert.True(tabs[1].isOn);

            Click(tabs[2].gameObject);
            Assert.Equal(new[] { "Tab1", "Tab2" }, selected);
            Assert.False(tabs[1].isOn);

            // The veto answers false only for Tab0, so clicking Tab0 leaves it off and reports
            // nothing.
            manager.OnPreCheckTabItem = (t, name) => name != "Tab0";
            Click(tabs[0].gameObject);
            Assert.False(tabs[0].isOn);
            Click(tabs[1].gameObject);
            Assert.True(tabs[1].isOn);

            // Selecting by name is not subject to the pre-check: Tab0 turns on although the veto
            // still refuses it.
            manager.SetSelectTabByName("Tab0");
            Assert.True(tabs[0].isOn);
            Assert.Equal(new[] { "Tab1", "Tab2", "Tab1", "Tab0" }, selected);
        }

        [Fact]
        public void SelectedTabStaysOnAndARefreshKeepsOneListener()
        {
            ToggleEx[] tabs;
            TabManager manager = Tabs(out tabs);
            EngineLoop.Frames(2);
            // Clicking the tab that is already selected leaves it on.
            Click(tabs[1].gameObject);
            Assert.True(tabs[1].isOn);

            // Refreshing twice must not stack listeners: one click on Tab2 is reported exactly
            // once.
            manager.RefreshTabItems();
            manager.RefreshTabItems();
            Click(tabs[2].gameObject);
            Assert.Equal("Tab2", selected[selected.Count - 1]);
            Assert.Single(selected.FindAll(name => name == "Tab2"));
        }

        [Fact]
        public void ToggleObjectsFollowTheToggle()
        {
            GameObject shown = new GameObject("Shown");
            GameObject hidden = new GameObject("Hidden");
            GameObject go = Ui("Toggle", null);
            // The null entry in actives is tolerated. On add the objects follow the toggle's off
            // state, so Shown is hidden and Hidden stays active.
            AddFilled<ToggleObjects>(go, null, ("actives", new[] { shown, null }), ("deactives", new[] { hidden }));
            Assert.False(shown.activeSelf);
            Assert.True(hidden.activeSelf);

            Click(go);
            Assert.True(shown.activeSelf);
            Assert.False(hidden.activeSelf);
        }
    }
}
