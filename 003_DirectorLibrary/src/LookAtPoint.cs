/*
 * Turns the actor to face a fixed world point when the clip caches state, and puts the saved
 * rotation back when it restores. The turn happens once in OnCaching rather than per frame, so the
 * actor does not follow later changes to the point.
 */
using UnityEngine;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Look At Point", typeof(DirectorActorTrack))]
    public class LookAtPoint : DirectorAction
    {
        #region Fields

        [SerializeField]
        NVector3 point = new NVector3(Vector3.zero);

        Quaternion rotationCache = Quaternion.identity;

        #endregion

        #region ActionItem Override Methods

        protected override void OnCaching()
        {
            base.OnCaching();

            Transform self = Target;
            if(self == null)
                return;

            // The rotation is saved before the early return below, so OnRestoring has the
            // pre-action value even when no turn is made.
            rotationCache = self.rotation;
            Vector3 target = point.Value;
            Vector3 dir = target - self.position;
            // LookRotation needs a non-zero direction; an actor already at the point keeps its
            // rotation.
            if(dir == Vector3.zero)
                return;
                
            self.rotation = Quaternion.LookRotation(dir.normalized);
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

        #endregion
    }
}
