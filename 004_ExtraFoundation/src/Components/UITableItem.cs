/*
 * A clickable Image used as one entry of UITableControl, which redraws itself for its status. The
 * control sets its index and click callback, then calls RefreshGraphic with a status and
 * transition mode. The item stores that status, swaps its sprite, image color and label color, and
 * shows or hides its GameObject. Clicks reach the callback only while the status is Normal.
 */
using System;
using CoreFoundation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    public class UITableItem : Image, IPointerClickHandler
    {
        /// <summary>
        /// Set by the table; receives this item when it is clicked.
        /// </summary>
        public Action<UITableItem> ItemClickEvent;
        /// <summary>
        /// Stays -1 until the table calls SetIndex.
        /// </summary>
        [SerializeField]
        private int index = -1;
        [SerializeField]
        private Text contentText = null;

        [SerializeField]
        private Sprite normalSprite = null;
        [SerializeField]
        private Sprite selectSprite = null;
        [SerializeField]
        private Sprite disabledSprite = null;

        [SerializeField]
        private Color normalColor = Color.white;
        [SerializeField]
        private Color selectColor = Color.white;
        [SerializeField]
        private Color disabledColor = Color.white;

        [SerializeField]
        private Color normalTextColor = Color.white;
        [SerializeField]
        private Color selectTextColor = Color.white;
        [SerializeField]
        private Color disabledTextColor = Color.white;

        [SerializeField]
        private UFullDataSet dataSet = null;

        /// <summary>
        /// Starts as Normal, so a fresh item is clickable before any RefreshGraphic call.
        /// </summary>
        private UITableItemStatus itemState = UITableItemStatus.Normal;

        public int Index { get { return index; } }
        public UITableItemStatus ItemState { get { return itemState; } }

        public void SetText(string str)
        {
            if (contentText == null) return;
            contentText.text = str;
        }
        public UnityEngine.Object GetObject(string key)
        {
            return dataSet.GetObject(key).Value;
        }
        protected override void Awake()
        {
            base.Awake();
        }

        internal void SetIndex(int value)
        {
            index = value;
        }

        /// <summary>
        /// Hided only deactivates the object, and the sprite and colors keep their last values;
        /// every other status reactivates it.
        /// </summary>
        internal void RefreshGraphic(UITableItemStatus status, Selectable.Transition transition)
        {
            itemState = status;
            if (status == UITableItemStatus.Hided)
            {
                UpdateActive(false);
                return;
            }
            switch (transition)
            {
                // None and Animation ignore status and always show the normal sprite and colors.
                case Selectable.Transition.None:
                case Selectable.Transition.Animation:
                    {
                        UpdateSprite(normalSprite);
                        UpdateSpriteColor(normalColor);
                        UpdateTextColor(normalTextColor);
                    }
                    break;
                // Both ColorTint and SpriteSwap change the sprite and both colors together.
                case Selectable.Transition.ColorTint:
                case Selectable.Transition.SpriteSwap:
                    {
                        switch (status)
                        {
                            case UITableItemStatus.Normal:
                                {
                                    UpdateSprite(normalSprite);
                                    UpdateSpriteColor(normalColor);
                                    UpdateTextColor(normalTextColor);
                                }
                                break;
                            case UITableItemStatus.Selected:
                                {
                                    UpdateSprite(selectSprite);
                                    UpdateSpriteColor(selectColor);
                                    UpdateTextColor(selectTextColor);
                                }
                                break;
                            case UITableItemStatus.Diabeld:
                                {
                                    UpdateSprite(disabledSprite);
                                    UpdateSpriteColor(disabledColor);
                                    UpdateTextColor(disabledTextColor);
                                }
                                break;
                        }
                    }
                    break;
            }
            UpdateActive(true);
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // Selected and disabled items ignore clicks, so clicking the current tab does not fire
            // again; hidden items are inactive and receive no clicks.
            if (itemState == UITableItemStatus.Normal)
            {
                ItemClickEvent?.Invoke(this);
            }
        }

        /// <summary>
        /// Each Update method writes only when the value differs, so unchanged values are not
        /// reassigned.
        /// </summary>
        internal void UpdateTextColor(Color c)
        {
            if (contentText == null) return;
            if (contentText.color == c) return;
            contentText.color = c;
        }

        internal void UpdateSprite(Sprite sp)
        {
            if (sprite == sp) return;
            sprite = sp;
        }
        internal void UpdateSpriteColor(Color c)
        {
            if (this.color == c) return;
            this.color = c;
        }

        internal void UpdateActive(bool active)
        {
            // Skipping when already in the wanted state avoids repeated enable or disable
            // callbacks.
            if (gameObject.activeSelf == active) return;
            gameObject.SetActive(active);
        }
    }
}
