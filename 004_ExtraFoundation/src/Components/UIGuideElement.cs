/*
 * Marks a UI object as a guide target identified by elementName. Awake turns a non-empty name into
 * a hash ID and flags the element effective. Only effective elements raise the static enable and
 * disable events, so listeners can track which targets are live, while clicks raise the
 * per-instance ClickEvent. DoClick and DoToogle trigger the object's own controls from code.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// UIGuide元素
    /// </summary>
    [AddComponentMenu("MelvaLio/Extra/UIGuide Element")]
    public class UIGuideElement : MonoBehaviour, IPointerClickHandler
    {
        public event Action<UIGuideElement> ClickEvent;
        public static event Action<UIGuideElement> EnbaleEvent;
        public static event Action<UIGuideElement> DisableEvent;

        [SerializeField]
        protected string elementName = string.Empty;
        protected int elementID = 0;
        protected bool effective = false;


        public int ElementID
        {
            get { return elementID; }
        }

        public bool Effective
        {
            get { return effective; }
        }

        public string ElementName
        {
            get { return elementName; }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (ClickEvent == null)
                return;

            ClickEvent(this);
        }

        /// <summary>
        /// Search order is a Button on this object, then one in its children, then a UIListViewItem
        /// on this object; returns false when none exists.
        /// </summary>
        public bool DoClick()
        {
            var button = gameObject.GetComponent<Button>();
            if (button == null)
            {
                button = gameObject.GetComponentInChildren<Button>();
                if (button == null)
                {
                    var listViewItem = gameObject.GetComponent<UIListViewItem>();
                    if (listViewItem != null)
                    {
                        listViewItem.OnItemClickEventHandler();
                        return true;
                    }
                    return false;
                }
            }
            button.onClick.Invoke();
            return true;
        }

        public bool DoToogle()
        {
            var toogle = gameObject.GetComponent<Toggle>();
            if (toogle == null)
            {
                toogle = gameObject.GetComponentInChildren<Toggle>();
                if (toogle == null)
                {
                    return false;
                }
            }
            // Only the listeners run, with true; the toggle's isOn is not changed here.
            toogle.onValueChanged.Invoke(true);
            return true;
        }

        /// <summary>
        /// Subclasses must set elementName before calling this, since the ID and effective flag
        /// come from it; Unity runs Awake before the first OnEnable, so the flag is ready for the
        /// enable event.
        /// </summary>
        protected virtual void Awake()
        {
            effective = false;
            if (!string.IsNullOrEmpty(elementName))
            {
                elementID = elementName.GetHashCode();
                effective = true;
            }
        }

        private void OnEnable()
        {
            if (EnbaleEvent == null || !effective)
                return;

            EnbaleEvent(this);
        }

        private void OnDisable()
        {
            if (DisableEvent == null || !effective)
                return;

            DisableEvent(this);
        }
    }
}
