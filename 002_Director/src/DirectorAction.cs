/*
 * Turns a graph into an action that fires once at its fire time. Each tick it compares the
 * playback time with Firetime and queues an Enter event when the play head reaches it, or a
 * ReverseExit event when the play head goes back before it. The player later runs DoTrigger or
 * DoReverse through the cached delegates. Those call the OnCaching, OnTrigger, OnRestoring and
 * OnReverse hooks that subclasses override, and can switch the game object off at the point chosen
 * by the deactive field. OnStop can put back cached state and switches the object on again if the
 * action switched it off.
 */
namespace Director
{
    using System;
    using CoreFoundation.Helpers;
    using UnityEngine;

    [Serializable]
    public abstract class DirectorAction : DirectorGraph
    {
        /// <summary>
        /// Lists the nodes that can be processed.
        /// </summary>
        public enum DisablePoint
        {
            //Do nothing at the end.
            None = -1,
            //When triggered.
            Trigger = (int)EventType.Enter,
            //When reversed.
            Reverse = (int)EventType.ReverseExit,
        }

        /// <summary>
        /// DisablePoint values mirror EventType so RefreshDisableState can compare them as
        /// integers: Trigger equals Enter (0), Reverse equals ReverseExit (4), and None (-1)
        /// matches no event.
        /// </summary>
        [SerializeField, Tooltip("Disables the current action when the event is triggered.")]
        private DisablePoint deactive = DisablePoint.None;

        /// <summary>
        /// Set by a trigger and cleared by a reverse or by OnStop, so OnStop restores only when a
        /// trigger has not been undone.
        /// </summary>
        private bool hasTouched = false;
        /// <summary>
        /// Holds whether the object was active when RefreshDisableState switched it off, so OnStop
        /// switches it on again only in that case.
        /// </summary>
        private bool disabled = false;
        /// <summary>
        /// ReverseExit means not yet triggered. Apart from the resets in OnInitialize and OnStop,
        /// it changes only when a callback actually runs, so an event whose Condition fails is
        /// queued again on the next tick.
        /// </summary>
        private EventType lastEventType = EventType.ReverseExit;

        private Action onTriggerCallback = null;
        private Action onReverseCallback = null;

        public override bool IsInitialized
        {
            get { return base.IsInitialized && onTriggerCallback != null && onReverseCallback != null; }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            lastEventType = EventType.ReverseExit;
            // The delegates are built once here and reused for every queued event. IsInitialized
            // stays false until both exist.
            onTriggerCallback = new Action(DoTrigger);
            onReverseCallback = new Action(DoReverse);
        }

        protected override void OnStop()
        {
            base.OnStop();
            lastEventType = EventType.ReverseExit;

            // Restoring happens only in preview or when the player is set to restore, and only if
            // the last trigger was not already reversed.
            if(hasTouched && (player.PreviewMode || player.IsRestore))
            {
                hasTouched = false;
                OnRestoring();
            }

            if (disabled)
            {
                disabled = false;
                UObjectHelper.SetActive(base.gameObject, true);
            }
        }

        protected override void OnTick(float playbackTime)
        {
            // Queues this action's event before the base tick runs. The player dispatches the
            // queued events after every group has ticked.
            CollectEvent(playbackTime);
            base.OnTick(playbackTime);
        }

        protected virtual void OnTrigger()
        {
         
        }

        protected virtual void OnReverse()
        {

        }

        protected virtual void OnCaching()
        {

        }

        protected virtual void OnRestoring()
        {

        }

        internal virtual void DoTrigger()
        {
            if(!Condition)
            {
                return;
            }

            lastEventType = EventType.Enter;
            hasTouched = true;
            // Caches before the trigger changes the state, so a restore puts back the original.
            OnCaching();
            OnTrigger();
            RefreshDisableState();
        }

        internal virtual void DoReverse()
        {
            if (!Condition)
            {
                return;
            }

            lastEventType = EventType.ReverseExit;
            hasTouched = false;
            OnRestoring();
            OnReverse();
            RefreshDisableState();
        }

        protected override void PushEvent(float eventTime)
        {
            // Accepts a forwarded event only within 0.01 of the fire time. With Firetime 2, an
            // event at 2.005 is collected and one at 2.02 is dropped.
            float diffDelta = Firetime - eventTime;
            if(diffDelta > 0.01f || diffDelta < -0.01f)
            {
                return;
            }
            CollectEvent(eventTime);
        }

        private void CollectEvent(float playbackTime)
        {  
            var time = Firetime;

            // Each crossing of the fire time queues one event: Enter going past it, ReverseExit
            // before it once triggered, or back on it from later, so a play head held on the fire
            // time does not flip the action.
            if (lastEventType == EventType.ReverseExit)
            {
                if (playbackTime >= time)
                {
                    PushEvent(time, onTriggerCallback, EventType.Enter, true);
                }
            }
            else if (lastEventType == EventType.Enter)
            {
                // Example with fire time 1: a tick at 0.5 after a trigger queues a reverse. A tick
                // at exactly 1 queues one only when the previous time was later than 1.
                if (playbackTime < time || (playbackTime == time && player.LastPlaybackTime > time))
                {
                    PushEvent(time, onReverseCallback, EventType.ReverseExit, false);
                }
            }
        }

        private void RefreshDisableState()
        {
            // Runs after the hook, with lastEventType already set by DoTrigger or DoReverse. For
            // example, deactive Reverse (4) matches ReverseExit (4), so the object is hidden after
            // a reverse.
            if((int)lastEventType == (int)deactive)
            {
                disabled = base.gameObject.activeSelf;
                UObjectHelper.SetActive(base.gameObject, false);
            }
        }
    }
}
