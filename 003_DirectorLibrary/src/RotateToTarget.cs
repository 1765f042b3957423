/*
 * Turns the actor in world space from its cached rotation toward facing another Transform, along a
 * curve, and restores the saved rotation afterwards. The look direction is recomputed each frame
 * from the current positions, so the end rotation tracks a moving target or actor.
 */
using UnityEngine;
using Director;
using CoreFoundation;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Rotate To Target", typeof(DirectorActorTrack))]
    public class RotateToTarget : DirectorClip
    {
        #region Fields

        [SerializeField]
        AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField, UOAType(typeof(Transform))]
        UObjectAgent toTarget = new UObjectAgent();

        Quaternion rotationCache = Quaternion.identity;

        #endregion

        #region ActionItem Override Methods
        
        protected override void OnRefresh()
        {
            toTarget.Refresh();

            base.OnRefresh();
        }

        protected override void OnCaching()
        {
            base.OnCaching();

            Transform self = Target;
            if (self == null)
                return;

            rotationCache = self.rotation;
        }
        
        protected override void OnRestoring()
        {
            Transform self = Target;
            if(self != null)
            {
                self.rotation = rotationCache;
            }

            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Transform self = Target;
            if (curve == null || toTarget == null || self == null)
                return;

            Transform target = toTarget.To<Transform>();
            // Coinciding positions give no direction, so the frame is skipped and the last
            // rotation stays.
            if (target == null || target.position == self.position)
                return;
                
            float duration = Duration;
            float factor = duration == 0 ? 0 : (selfTime / duration);
            float value = curve.Evaluate(factor);

            Vector3 dir = target.position - self.position;
            if(dir == Vector3.zero)
                return;

            Quaternion to = Quaternion.LookRotation(dir.normalized);

            // Quaternion.Lerp clamps the curve value to 0..1 and blends from the start: 0 keeps
            // the cached rotation, and 1 faces the target.
            self.rotation = Quaternion.Lerp(rotationCache, to, value);
        }

        #endregion
    }
}
