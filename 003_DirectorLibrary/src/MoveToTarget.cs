/*
 * Moves the actor in world space from its cached starting position toward another Transform,
 * resolved through a UObjectAgent, following a curve, and puts it back on restore. The target
 * position is read every frame, so a moving target is followed while the start stays fixed.
 */
using UnityEngine;
using Director;
using CoreFoundation;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Move To Target", typeof(DirectorActorTrack))]
    public class MoveToTarget : DirectorClip
    {
        #region Fields

        [SerializeField]
        AnimationCurve curve = AnimationCurve.Linear(0, 0, 1, 1);

        [SerializeField, UOAType(typeof(Transform))]
        UObjectAgent toTarget = new UObjectAgent();
        
        Vector3 pointCache = Vector3.zero;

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
            if(self != null)
            {
                pointCache = self.position;
            }
        }
        
        protected override void OnRestoring()
        {
            Transform self = Target;
            if(self != null)
            {
                self.position = pointCache;
            }

            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            Transform self = Target;
            if (curve == null || toTarget == null || self == null)
                return;

            // If the agent yields no Transform, the actor is left where it is for this frame.
            Transform target = toTarget.To<Transform>();
            if (target == null)
                return;

            float duration = Duration;
            float factor = duration == 0 ? 0 : (selfTime / duration);
            // Example: start (0,0,0), target (0,0,4) and curve value 0.25 give (0,0,1); a curve
            // value of 1 lands exactly on the target.
            var pointDelta = target.position - pointCache;
            float value  = curve.Evaluate(factor);
            self.position =  pointCache + pointDelta * value;
        }

        #endregion
    }
}
