/*
 * Gives each timed node a fire time and a way to queue events on the player with a sort priority.
 * The priority packs the parent's priority, a field derived from the node's Ordinal and, in the
 * lowest bits, a rank for the event type. The player dispatches events that share a time in
 * descending priority. An Enter event queued here is also offered to each dependent graph whose
 * Priority is not below this one, unless the player already holds that event for the dependent.
 */
namespace Director
{
    using System;
    using UnityEngine;

    [Serializable]
    public abstract class DirectorGraph : DirectorObject
    {
        /// <summary>
        /// The numeric values matter. PushEvent stores 4 minus the value in the low bits of the
        /// priority, so Enter (0) adds 4 and ReverseExit (4) adds 0, which puts Enter first at
        /// equal time and priority.
        /// </summary>
        protected enum EventType
        {
            Enter,
            ReverseEnter,
            Stay,
            Exit,
            ReverseExit
        }

        [SerializeField, Tooltip("The start time of this graph.")]
        private float firetime = 0f;
        [SerializeField, HideInInspector]
        private DirectorGraph[] dependents = new DirectorGraph[0];

        /// <summary>
        /// Set in OnInitialize from GetInstanceID and used as this graph's key in the player's
        /// event queue.
        /// </summary>
        private int instanceId = 0;
        private uint backwardPriority = 0;

        public float Firetime
        {
            get { return firetime; }
            set { firetime = Mathf.Max(0, value); }
        }

        public DirectorGraph[] DependentGraphs
        {
            get { return dependents; }
        }

        /// <summary>
        /// Cached by OnOptimize; before that it is recomputed on each read.
        /// </summary>
        public uint BackwardPriority
        {
            get
            {
                if(Optimized)
                {
                    return backwardPriority;
                }
                return GetBackwardPriority();
            }
        }

        protected abstract void PushEvent(float eventTime);

        protected override void OnInitialize()
        {
            base.OnInitialize();
            instanceId = base.GetInstanceID();
        }

        protected override void OnOptimize()
        {
            backwardPriority = GetBackwardPriority();
            base.OnOptimize();
        }

        public sealed override void Tick(float playbackTime)
        {
            OnTick(playbackTime);
        }

        protected void PushEvent(float eventTime, Action callback, EventType type, bool forward)
        {
            uint priority = 0;
            uint eventId = (uint)(type);
            // Forward events rank by Priority and backward ones by BackwardPriority, so the order
            // among siblings flips with the play direction.
            priority = forward ? Priority : BackwardPriority;
            priority = priority | (4 - eventId);

            player.PushGraphEvent(instanceId, firetime, (int)eventId, eventTime, callback, forward, priority);

            /*
             * Pass the event to the dependent node.
             */
            if (type != EventType.Enter)
            {
                return;
            }

            for (int i = 0; i < dependents.Length; ++i)
            {
                var dependent = dependents[i];

                // Dependents ranked lower than this graph are skipped. The check against queued
                // events keeps a dependent from being queued twice with the same time and event
                // id.
                if (dependent.Priority < Priority)
                {
                    continue;
                }

                //Check for good event type.
                bool exists = player.ContainsGraphEvent(dependent.instanceId, eventTime, (int)eventId);

                if(!exists)
                {
                    dependent.PushEvent(eventTime);
                }                
            }
        }

        /// <summary>
        /// Same as the overload above, except that on dispatch the callback receives the time since
        /// the fire time, which is eventTime minus firetime.
        /// </summary>
        protected void PushEvent(float eventTime, Action<float> callback, EventType type, bool forward)
        {
            uint eventId = (uint)type;
            uint priority = 0;
            priority = forward ? Priority : BackwardPriority;
            priority = priority | (4 - eventId);

            player.PushGraphEvent(instanceId, firetime, (int)eventId, eventTime, callback, forward, priority);

            /*
             * Pass the event to the dependent node.
             */
            if (type != EventType.Enter)
            {
                return;
            }

            for (int i = 0; i < dependents.Length; ++i)
            {
                var dependent = dependents[i];

                if(dependent.Priority < Priority)
                {
                    continue;
                }

                //Check for good event type.
                bool exists = player.ContainsGraphEvent(dependent.instanceId, eventTime, (int)eventId);

                if(!exists)
                {
                    dependent.PushEvent(eventTime);
                } 
            }
        }
    
        protected override uint GetPriority()
        {
            int innerBits = 6, outerBits = 4;
            uint upperBits = 0x3F;
            
            uint priority = parent.Priority;
            // 32 - 4 * 6 is 8, so the field starts at bit 8, and a lower Ordinal gives a larger
            // value. Ordinal 2 gives 61 << 8 = 15616 and Ordinal 3 gives 60 << 8 = 15360, so
            // earlier siblings sort first going forward.
            priority |= (upperBits - (uint)Ordinal) << (32 - outerBits * innerBits);
            return priority;
        }

        protected virtual uint GetBackwardPriority()
        {
            int innerBits = 6, outerBits = 4;
            
            uint priority = parent.Priority;
            // Ordinal is used as is, so the order reverses: Ordinal 3 (768) outranks Ordinal 2
            // (512) when playing backward.
            priority |= (uint)Ordinal << (32 - outerBits * innerBits);
            return priority;
        }
    }
}
