/*
 * Extends Unity's Selectable with a long press that starts once the pointer has been held for
 * beginLongPressTime seconds, and hands clicks, long-press start and end, and state changes to
 * abstract hooks for subclasses. OnPointerDown records lastDownTime, Update checks the elapsed
 * time each frame and calls EnterLongPress once, and OnPointerUp ends the press through
 * ExitLongPress. EnterLongPress clears executeClickEvent, and only the next pointer down sets it
 * again, so the click that follows a long press is dropped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// This script is an extention of the Unity Selectable and adds long press functionality.
    /// Long press functionality can be switched on from the inspector.
    /// </summary>
    public abstract class SelectableEx : Selectable, IPointerClickHandler
    {
        /// <summary>
        /// When false, no press time is recorded, so Update never starts a long press.
        /// </summary>
        [SerializeField] protected bool longPress = false;

        // Time the pointer must be held down before a long press begins.
        [SerializeField] protected float beginLongPressTime = 1;
        // True while a long press is active.
        protected bool isLongPressed = false;
        // check if this button is being pressed.
        protected float lastDownTime = 0;
        // False once a long press has started, so the click event is skipped.
        protected bool executeClickEvent = true;

        /// <summary>
        /// True only for an active object that is not interactable; the pointer handlers below then
        /// return before doing anything, while an inactive object reports false.
        /// </summary>
        public virtual bool IsNotInteractabled
        {
            get
            {
                return IsActive() && !IsInteractable();
            }
        }

        protected virtual void Update()
        {
            if (!longPress || lastDownTime == 0 || isLongPressed)
            {
                return;
            }
            // Real time ignores Time.timeScale; e.g. down at 10.0 s with beginLongPressTime 1
            // enters the long press on the first frame at or after 11.0 s, and isLongPressed then
            // stops further checks.
            if((Time.realtimeSinceStartup - lastDownTime)>= beginLongPressTime)
            {
                EnterLongPress();
            }            
        }

        #region Button State Changes
        public override void OnPointerEnter(PointerEventData eventData)
        {
            if (IsNotInteractabled) return;
            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            if (IsNotInteractabled) return;
            base.OnPointerExit(eventData);
            DoStateTransition(currentSelectionState, false);
            eventData.selectedObject = null;            
        }

        public override void OnPointerDown(PointerEventData eventData)
        {
            if (IsNotInteractabled) return;
            base.OnPointerDown(eventData);
            // Each new press re-enables the click; only EnterLongPress disables it.
            executeClickEvent = true;
            if (longPress)
                lastDownTime = Time.realtimeSinceStartup;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            if (IsNotInteractabled) return;
            base.OnPointerUp(eventData);
            if (longPress)
                ExitLongPress();
        }

        #endregion

        #region Click Methods

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)                
                return;
            if (IsNotInteractabled) return;
            // Unity delivers pointer up before click, so after a long press ExitLongPress has
            // already run but executeClickEvent is still false and the click is skipped.
            if (!executeClickEvent) return;
            DoPointerClick();
        }
        #endregion

        #region Long Press Methods        
        protected virtual void EnterLongPress()
        {
            isLongPressed = true;
            executeClickEvent = false;
            DoEnterLongPress();            
        }

        public virtual void ExitLongPress()
        {
            // DoExitLongPress fires only if a long press actually began; the reset below runs on
            // every call, so a short press just clears the timer.
            if (isLongPressed)
            {
                DoExitLongPress();
            }
            lastDownTime = 0;
            isLongPressed = false;
        }
        #endregion

        protected override void DoStateTransition(SelectionState state, bool instant)
        {
            base.DoStateTransition(state, instant);
            // The SelectionState enum is passed as its int value after the base visual transition.
            DoStateChanged((int)state);
        }

        public abstract void DoPointerClick();
        public abstract void DoEnterLongPress();
        public abstract void DoExitLongPress();
        public abstract void DoStateChanged(int state);
    }
}
