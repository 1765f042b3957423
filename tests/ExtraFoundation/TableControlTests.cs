using System.Collections.Generic;
using ExtraFoundation.Components;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.ExtraFoundation
{
    /// <summary>Job 2: the tab table clones its template into named items, lays them out and selects on click.</summary>
    public class TableControlTests : UITest
    {
        private readonly List<KeyValuePair<UITableItem, int>> clicked = new List<KeyValuePair<UITableItem, int>>();

        /// <summary>A table of count items from a 100x40 template with a label, as a scene holds it.</summary>
        private UITableControl Table(int count, uint hidedMask = 0xFF, uint disableMask = 0xFF, bool vertical = false, Transform panel = null)
        {
            GameObject template = Ui("Item", null, typeof(UITableItem));
            ((RectTransform)template.transform).sizeDelta = new Vector2(100f, 40f);
            Text label = Ui("Label", template.transform, typeof(Text)).GetComponent<Text>();
            UITableItem item = template.GetComponent<UITableItem>();
            Set(item, "contentText", label);
            Set(item, "selectColor", Color.red);
            Set(item, "disabledColor", Color.blue);
            template.SetActive(false);

            UITableControl table = AddFilled<UITableControl>(Ui("Table", panel), "{\"itemNames\":\"A,B,C,D\",\"spacing\":{\"x\":10,\"y\":20}}",
                ("itemTemplate", item), ("tableCount", count), ("hidedMask", hidedMask), ("disableMask", disableMask),
                ("axis", vertical ? GridLayoutGroup.Axis.Vertical : GridLayoutGroup.Axis.Horizontal));
            table.ItemClickedEvent = (i, index) => clicked.Add(new KeyValuePair<UITableItem, int>(i, index));
            return table;
        }

        [Fact]
        public void TableBuildsNamedItemsInARowAndSelectsOnClick()
        {
            UITableControl table = Table(4, hidedMask: 0xFF & ~2u, disableMask: 0xFF & ~4u);

            Assert.Equal(4, table.transform.childCount);
            UITableItem[] items = { table.GetItem(0), table.GetItem(1), table.GetItem(2), table.GetItem(3) };
            Assert.Equal("Element_3", items[3].name);
            Assert.Equal("D", items[3].GetComponentInChildren<Text>().text);
            // Item 1 is hidden by its cleared mask bit.
            Assert.False(items[1].gameObject.activeSelf);
            Assert.Equal(new Vector2(0f, 0f), items[0].rectTransform.anchoredPosition);
            // Each step is width 100 plus spacing 10, and hidden item 1 takes no slot, so item 2
            // sits at 110.
            Assert.Equal(new Vector2(110f, 0f), items[2].rectTransform.anchoredPosition);
            Assert.Equal(new Vector2(220f, 0f), items[3].rectTransform.anchoredPosition);
            // The first item starts selected.
            Assert.Equal(UITableItemStatus.Selected, items[0].ItemState);
            Assert.Equal(Color.red, items[0].color);
            Assert.Equal(Color.blue, items[2].color);

            Click(items[2].gameObject);
            // A click on a disabled item raises nothing.
            Assert.Empty(clicked);
            Click(items[3].gameObject);
            Assert.Equal(3, table.SelectIndex);
            Assert.Equal(new KeyValuePair<UITableItem, int>(items[3], 3), clicked[0]);
            Assert.Equal(UITableItemStatus.Normal, items[0].ItemState);
            Assert.Equal(Color.red, items[3].color);

            table.SelectIndex = 0;
            Assert.Equal(UITableItemStatus.Selected, items[0].ItemState);
            // Setting SelectIndex raises the click event as a click does.
            Assert.Equal(0, clicked[1].Value);
        }

        [Fact]
        public void ClickOnTheSelectedItemRaisesNothingAndMasksChangeTheItems()
        {
            UITableControl table = Table(3, vertical: true);
            // Vertically, each step is height 40 plus spacing 20. Item 2 sits at -2 × 60.
            Assert.Equal(new Vector2(0f, -120f), table.GetItem(2).rectTransform.anchoredPosition);

            Click(table.GetItem(0).gameObject);
            table.SelectIndex = 0;
            table.SelectIndex = 5;
            // Clicking the selected item, setting the same index or setting an index out of range
            // raises nothing.
            Assert.Empty(clicked);

            table.ChangeItemDisableValue(1, true);
            Click(table.GetItem(1).gameObject);
            Assert.Empty(clicked);
            table.ChangeItemDisableValue(1, false);
            Click(table.GetItem(1).gameObject);
            Assert.Equal(1, table.SelectIndex);

            table.ChangeItemDisableValue(1, true);
            table.ChangeItemDisableValue(1, false);
            // Re-enabling the selected item keeps it selected.
            Assert.Equal(UITableItemStatus.Selected, table.GetItem(1).ItemState);

            table.ChangeHidedValue(2, true);
            table.ChangeItemDisableValue(2, true);
            Assert.False(table.GetItem(2).gameObject.activeSelf);
            // An index past the items gives null.
            Assert.Null(table.GetItem(3));

            // A panel not yet shown: its table takes the changes when it wakes.
            GameObject panel = new GameObject("Panel");
            panel.SetActive(false);
            table = Table(3, panel: panel.transform);
            table.ChangeHidedValue(1, true);
            table.ChangeItemDisableValue(0, false);
            // Changes made on an inactive table are applied when it wakes.
            panel.SetActive(true);
            Assert.False(table.GetItem(1).gameObject.activeSelf);
            Assert.Equal(UITableItemStatus.Selected, table.GetItem(0).ItemState);

            // Without a colour or sprite transition a hidden item shows again too.
            Set(table, "transition", Selectable.Transition.None);
            table.ChangeHidedValue(1, false);
            Assert.True(table.GetItem(1).gameObject.activeSelf);
        }
    }
}
