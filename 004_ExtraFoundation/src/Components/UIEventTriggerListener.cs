/*
 * Forwards pointer, selection and drag events to plain Action callbacks, each called with this
 * GameObject. Get returns the listener already on an object or adds one, so callers can attach
 * handlers without setting anything up first.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// UI事件触发
    /// </summary>
    public class UIEventTriggerListener : EventTrigger
    {
        public Action<GameObject> Clicked;
        public Action<GameObject> Down;
        public Action<GameObject> Entered;
        public Action<GameObject> Exited;
        public Action<GameObject> Up;
        public Action<GameObject> Selected;
        public Action<GameObject> UpdateSelected;
        public Action<GameObject> Dragging;


        public static UIEventTriggerListener Get(GameObject go)
        {
            UIEventTriggerListener listener = go.GetComponent<UIEventTriggerListener>();
            if (listener == null)
            {
                // 动态添加监听组件
                listener = go.AddComponent<UIEventTriggerListener>();
            }
            return listener;
        }

        /// <summary>
        /// Only this override calls the EventTrigger base, so entries configured on the trigger
        /// itself run for clicks but not for the other events handled here.
        /// </summary>
        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            if (null != Clicked)
            {
                Clicked(gameObject);
            }
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (null != Down)
            {
                Down(gameObject);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (null != Entered)
            {
                Entered(gameObject);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (null != Exited)
            {
                Exited(gameObject);
            }
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // Up fires only when the object under the pointer at release has the same name as this
            // object; a release over anything else, or over nothing, is ignored.
            GameObject curUIObject = eventData.pointerCurrentRaycast.gameObject;
            if (curUIObject != null && curUIObject.name == gameObject.name)
            {
                if (null != Up)
                {
                    Up(gameObject);
                }
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            if (null != Selected)
            {
                Selected(gameObject);
            }
        }

        /// <summary>
        /// The event system sends this on each update while the object stays selected, so
        /// UpdateSelected fires repeatedly, not once.
        /// </summary>
        public override void OnUpdateSelected(BaseEventData eventData)
        {
            if (null != UpdateSelected)
            {
                UpdateSelected(gameObject);
            }
        }

        /// <summary>
        /// Called for every drag event while dragging, so Dragging fires many times and receives no
        /// delta or position.
        /// </summary>
        public override void OnDrag(PointerEventData eventData)
        {
            if (null != Dragging)
            {
                Dragging(gameObject);
            }
        }
    }
}
