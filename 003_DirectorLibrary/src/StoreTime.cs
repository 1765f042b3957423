/*
 * On every stay of the clip, this writes a chosen clock reading into a float variable: engine
 * time, frame delta, their unscaled forms, or the player's playback time. The value found at play
 * is written back at stop. When reverse is set, the value seen at caching is written back on
 * restoring.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Time", typeof(DirectorGlobalTrack))]
    public class StoreTime : DirectorClip
    {
        protected override void OnPlay()
        {
            base.OnPlay();
            originCache = variable.Value;
        }

        protected override void OnStop()
        {
            variable.Value = originCache;
            base.OnStop();
        }

        protected override void OnCaching()
        {
            base.OnCaching();
            // The value is cached only when reverse is set. With it off, restoring leaves the
            // variable at the last time written.
            if(reverse == true)
                reverseCache = variable.Value;
        }

        protected override void OnRestoring()
        {
            if(reverse == true)
                variable.Value = reverseCache;
            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);
            
            // Each of the five TimeType members has a case here, so every stay writes a value.
            switch(timeType)
            {
                case TimeType.Time:
                    variable.Value = Time.time;
                    break;
                case TimeType.DeltaTime:
                    variable.Value = Time.deltaTime;
                    break;
                case TimeType.UnscaledTime:
                    variable.Value = Time.unscaledTime;
                    break;
                case TimeType.UnscaledDeltaTime:
                    variable.Value = Time.unscaledDeltaTime;
                    break;
                case TimeType.DirectorTime:
                    // DirectorTime reads the owning player's PlaybackTime instead of a
                    // UnityEngine.Time clock.
                    variable.Value = Player.PlaybackTime;
                    break;
            }
        }

        /// <summary>
        /// DirectorTime is the first member, so it is the enum's default value and also matches the
        /// field's initializer.
        /// </summary>
        private enum TimeType
        {
            DirectorTime,
            Time,
            DeltaTime,
            UnscaledTime,
            UnscaledDeltaTime
        }

        [SerializeField]
        [Tooltip("Whether to support reverse restore.")]
        private NBool reverse = new NBool(true);
        [SerializeField]
        [CustomNamedVariable(hide = true)]
        private NFloat variable = new NFloat();
        [SerializeField]
        private TimeType timeType = TimeType.DirectorTime;

        /// <summary>
        /// Taken in OnPlay and written back in OnStop.
        /// </summary>
        private float originCache = 0f;
        /// <summary>
        /// Taken in OnCaching, and only while reverse is set.
        /// </summary>
        private float reverseCache = 0f;
    }
}
