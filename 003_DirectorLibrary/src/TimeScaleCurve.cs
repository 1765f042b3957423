/*
 * Sets Time.timeScale from a curve over the clip's normalized time, saving the previous scale on
 * caching and putting it back on restoring. Clips that use Time.deltaTime when the player scales
 * time are slowed down or sped up by it.
 */
using Director;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Time Scale Curve", typeof(DirectorGlobalTrack))]
    public class TimeScaleCurve : DirectorClip
    {

        [SerializeField]
        private AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        private float timeScaleCache = 1f;

        protected override void OnCaching()
        {
            base.OnCaching();

            timeScaleCache = Time.timeScale;
        }

        protected override void OnRestoring()
        {
            Time.timeScale = timeScaleCache;

            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            // A zero duration would divide by zero, so the time scale is left as it is.
            if (curve == null || Duration == 0)
                return;

            Time.timeScale = curve.Evaluate(selfTime / Duration);
        }
    }
}
