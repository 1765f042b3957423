/*
 * Rotates the actor over a clip in local or world space. OnCaching saves the starting rotation in
 * the chosen space, and OnRestoring writes it back. OnStay either applies a curve-scaled Euler
 * offset to that start or, in additive mode, keeps turning by a curve-scaled angular rate each
 * frame. The space is read on every call, so it must stay the same between caching and restoring
 * for the right rotation to come back.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Rotate Clip", typeof(DirectorActorTrack))]
    public class RotateClip : DirectorClip
    {
        #region Fields

        [SerializeField]
        private bool additiveMode = false;

        [SerializeField]
        private NEnum space = new NEnum(UnityEngine.Space.Self);

        [SerializeField]
        private AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField]
        private NVector3 angle = new NVector3(Vector3.zero);

        Quaternion rotationCache = Quaternion.identity;

        #endregion

        #region ActionItem Override Methods

        protected override void OnCaching()
        {
            base.OnCaching();

            if (Target == null)
                return;

            // Local
            if((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
            {
                rotationCache = Target.localRotation;
            }
            // World
            else
            {
                rotationCache = Target.rotation;
            }
        }
        
        protected override void OnRestoring()
        {
            Transform self = Target;
            if (self != null)
            {
                if ((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    self.localRotation = rotationCache;
                }
                else
                {
                    self.rotation = rotationCache;
                }
            }

            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Transform self = Target;
            if (curve == null || self == null)
                return;

            float duration = Duration;
            float factor = duration == 0 ? 0 : (selfTime / duration);
            float value  = curve.Evaluate(factor);
            if (additiveMode)
            {
                float deltaTime = player.IsScaleTime ? Time.deltaTime : Time.unscaledDeltaTime;
                // In additive mode, angle is degrees per second scaled by the curve, so the total
                // turn depends on the frames that run rather than on selfTime.
                Quaternion rot = Quaternion.Euler(angle.Value * value * deltaTime);
                if ((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    // Multiplying on the right turns about the object's own local axes.
                    self.localRotation *= rot;
                }
                else
                {
                    // Multiplying on the left applies it about the world axes.
                    self.rotation = rot * self.rotation;
                }
            }
            else
            {
                // Example: angle (0,90,0), a linear curve and selfTime 1 of 2 give Euler(0,45,0);
                // at the end, the full 90 degrees is applied to the cached start.
                var rot = Quaternion.Euler(angle.Value * value);
                if ((UnityEngine.Space)space.Value == UnityEngine.Space.Self)
                {
                    // The local offset goes on the right of the start rotation and the world
                    // offset on the left, matching the additive branch.
                    self.localRotation = rotationCache * rot;
                }
                else
                {
                    self.rotation = rot * rotationCache;
                }
            }
        }

        #endregion
    }
}
