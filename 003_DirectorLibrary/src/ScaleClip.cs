/*
 * Changes the actor's localScale over a clip. It either blends from the cached scale toward a
 * target scale along a curve or, in additive mode, adds a curve-scaled growth rate each frame;
 * restoring puts back the cached scale.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Scale Clip", typeof(DirectorActorTrack))]
    public class ScaleClip : DirectorClip
    {
        #region Fields

        [SerializeField]
        bool additiveMode = false;

        [SerializeField]
        AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        NVector3 scale = new NVector3(Vector3.one);

        Vector3 scaleCache = Vector3.one;
        #endregion

        #region ActionItem Override Methods

        protected override void OnCaching ()
        {
            base.OnCaching ();

            Transform self = Target;
            if(self == null)
                return;

            scaleCache = self.localScale;
        }

        protected override void OnRestoring ()
        {
            Transform self = Target;
            if (self != null)
            {
                self.localScale = scaleCache;
            }

            base.OnRestoring ();
        }

        protected override void OnStay (float selfTime)
        {
            base.OnStay (selfTime);

            Transform self = Target;
            if (curve == null || self == null)
                return;

            float duration = Duration;
            float factor = duration == 0 ? 0 : (selfTime / duration);
            float value  = curve.Evaluate(factor);
            if (additiveMode)
            {
                float deltaTime = player.IsScaleTime ? Time.deltaTime : Time.unscaledDeltaTime;
                // Scale acts as units per second here, so the default (1,1,1) grows each axis by
                // about one unit per second at a curve value of 1.
                self.localScale += scale.Value * value * deltaTime;
            }
            else
            {
                // Example: cache (1,1,1), target (3,3,3) and curve value 0.5 give (2,2,2).
                Vector3 scaleDelta = scale.Value - scaleCache;
                self.localScale = scaleCache + scaleDelta * value;
            }
        }

        #endregion
    }
}
