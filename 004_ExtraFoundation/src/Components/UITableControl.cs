/*
 * Builds a row or column of tab-like items from a template and keeps one of them selected. Perform
 * runs in Awake, and in edit mode whenever the live clone count differs from tableCount. It
 * destroys the old clones, clones the template tableCount times, labels the clones from the
 * comma-separated itemNames and lays them out. Each item's look comes from two bit masks plus the
 * selected index: a cleared bit i in hidedMask hides item i, and a cleared bit in disableMask
 * disables it. Clicks flow from an item through OnItemClicked, which moves the selection and
 * raises ItemClickedEvent.
 */
using System;
using System.Collections.Generic;
using CoreFoundation.Helpers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/UITableControl")]
    public sealed class UITableControl : UIBehaviour
    {
        /// <summary>
        /// Raised after the selection changes, with the clicked item and its new index.
        /// </summary>
        public Action<UITableItem, int> ItemClickedEvent = null;
        [SerializeField]
        private UITableItem itemTemplate = default;
        [SerializeField]
        private GridLayoutGroup.Axis axis = default;
        [SerializeField]
        private Selectable.Transition transition = Selectable.Transition.SpriteSwap;
        [SerializeField]
        private int tableCount = 0;
        /// <summary>
        /// Serialized but hidden from the inspector; Update counts its non-null entries against
        /// tableCount.
        /// </summary>
        [SerializeField]
        [HideInInspector]
        private List<UITableItem> cacheItems = new List<UITableItem>();
        [SerializeField]
        private Vector2 spacing;
        [SerializeField]
        private int selectIndex = 0;
        /// <summary>
        /// The default 0xFF sets bits 0 to 7 only, so items from index 8 on start disabled (or, for
        /// hidedMask, hidden) until their bits are set.
        /// </summary>
        [SerializeField]
        private uint disableMask = 0xFF;
        [SerializeField]
        private uint hidedMask = 0xFF;
        [SerializeField]
        private string itemNames = string.Empty;

        public int SelectIndex
        {
            get { return selectIndex; }
            // Goes through OnItemClicked, so disabled items are refused and ItemClickedEvent
            // fires; values at or past the item count, or equal to the current index, are ignored.
            set
            {
                if (value >= cacheItems.Count) return;


                if (selectIndex == value) return;
                var item = cacheItems[value];
                OnItemClicked(item);
            }
        }
        public int TableCount { get { return tableCount; } }
        public UITableItem GetItem(int index)
        {
            if (index < 0 || index >= cacheItems.Count)
                return null;

            return cacheItems[index];
        }
        public void ChangeItemDisableValue(int index, bool value)
        {
            ChangeMaskValue(ref disableMask, index, value);
        }
        public void ChangeHidedValue(int index, bool value)
        {
            ChangeMaskValue(ref hidedMask, index, value);
        }

        #region 调度algin graph
        private void Perform()
        {
            // Without a template or a positive count, the old clones are left in place.
            if (itemTemplate == null || tableCount <= 0)
                return;

            for (int i = 0; i < cacheItems.Count; i++)
            {
                var item = cacheItems[i];
                if (item != null)
                {
                    // Old clones are destroyed first, so rebuilding does not stack new clones on
                    // top of old ones.
                    UObjectHelper.DestroyImmediate(item.gameObject);
                }
            }
            cacheItems.Clear();

            var parent = transform as RectTransform;
            var go = itemTemplate.gameObject;
            // Missing names leave the label empty; for example itemNames "A,B" with tableCount 3
            // labels the items A, B and empty.
            var textArr = itemNames.Split(',');
            for (int i = 0; i < tableCount; i++)
            {
                var element = UObjectHelper.Clone(go, parent) as GameObject;
                if (!Application.isPlaying)
                    element.hideFlags = HideFlags.DontSave;
                if (!element.activeSelf)
                    element.SetActive(true);
                element.transform.localScale = Vector3.one;
                element.transform.localRotation = Quaternion.identity;
                element.transform.localPosition = Vector3.zero;
                var rt = element.transform as RectTransform;
                // Matching the parent pivot lines up the anchoredPosition offsets set in ReLayout
                // with the parent.
                rt.pivot = parent.pivot;
                element.name = string.Format("Element_{0}", i);

                var uiItem = element.GetComponent<UITableItem>();
                // Connects the item's click directly to this control's selection logic.
                uiItem.ItemClickEvent = OnItemClicked;
                uiItem.SetIndex(i);
                cacheItems.Add(uiItem);

                string text = string.Empty;
                if (textArr != null && textArr.Length > i)
                {
                    text = textArr[i];
                }
                uiItem.SetText(text);
                // Status is applied before ReLayout, so ReLayout already knows which items are
                // hidden.
                UpdateItemStatus(i);
            }
            ReLayout();
        }
        /// <summary>
        /// Places visible items one after another, and hidden items take no slot. Example with item
        /// size 100x40 and spacing (10, 6): horizontal gives x 0, 110, 220, and vertical gives y 0,
        /// -46, -92.
        /// </summary>
        private void ReLayout()
        {
            var lastSize = Vector2.zero;
            var num = 0;
            for (int i = 0; i < cacheItems.Count; i++)
            {
                var item = cacheItems[i];
                if (item.ItemState == UITableItemStatus.Hided)
                    continue;

                var go = item.gameObject;
                var rt = go.transform as RectTransform;

                // Only the first visible item's size is used for every step.
                if (lastSize == Vector2.zero)
                {
                    lastSize = rt.sizeDelta;
                }

                var newPos = Vector2.zero;
                if (axis == GridLayoutGroup.Axis.Horizontal)
                {
                    newPos = new Vector2((lastSize.x + spacing.x) * num, 0);
                }
                else
                {
                    newPos = new Vector2(0, (lastSize.y + spacing.y) * num * -1);
                }
                rt.anchoredPosition = newPos;
                num++;
            }
        }

        #endregion

        /// <summary>
        /// With value true the bit is cleared (disabled or hidden); otherwise it is set. The item
        /// then shows the state both masks give. Only indices 0 to 31 fit in the mask.
        /// </summary>
        private void ChangeMaskValue(ref uint mask, int index, bool value)
        {
            if (value)
            {
                // 1 << index is 8 for index 3, so only bit 3 changes.
                mask &= ~(uint)(1 << index);
            }
            else
            {
                mask |= (uint)(1 << index);
            }
            UpdateItemStatus(index);
        }

        private void OnItemClicked(UITableItem item)
        {
            // Clicking the selected item or a disabled one does nothing.
            if (selectIndex == item.Index || item.ItemState == UITableItemStatus.Diabeld) return;

            // The old item is set to Normal directly, without consulting the masks.
            UpdateItemStatus(selectIndex, UITableItemStatus.Normal);
            UpdateItemStatus(item.Index, UITableItemStatus.Selected);
            selectIndex = item.Index;

            ItemClickedEvent?.Invoke(item, selectIndex);
            return;
        }

        /// <summary>
        /// Hidden wins over disabled, which wins over selected; only then is the item Normal.
        /// </summary>
        private void UpdateItemStatus(int index)
        {
            // Example with hidedMask 0xFB: bit 2 is 0, so item 2 is hidden whatever disableMask
            // says.
            var result = ((hidedMask >> index) & 0x01) == 0;
            if (result)
            {
                UpdateItemStatus(index, UITableItemStatus.Hided);
                return;
            }
            result = ((disableMask >> index) & 0x01) == 0;
            if (result)
            {
                UpdateItemStatus(index, UITableItemStatus.Diabeld);
                return;
            }
            if (selectIndex == index)
            {
                UpdateItemStatus(index, UITableItemStatus.Selected);
            }
            else
            {
                UpdateItemStatus(index, UITableItemStatus.Normal);
            }
        }

        public void UpdateItemStatus(int index, UITableItemStatus status)
        {
            // Indices outside the list are ignored.
            var item = GetItem(index);
            if (item == null)
                return;
            item.RefreshGraphic(status, transition);
        }
        protected override void Awake()
        {
            base.Awake();
            Perform();
        }

        /// <summary>
        /// Edit mode only: keeps the template inactive and rebuilds when the count of live clones
        /// differs from tableCount.
        /// </summary>
        private void Update()
        {
            if (Application.isPlaying)
                return;

            if (itemTemplate == null || tableCount <= 0)
                return;

            if (itemTemplate.gameObject.activeSelf)
                itemTemplate.gameObject.SetActive(false);

            var num = 0;
            for (int i = 0; i < cacheItems.Count; i++)
            {
                if (cacheItems[i] != null)
                    ++num;
            }
            if (num != tableCount)
            {
                Perform();
            }
        }
    }
}
