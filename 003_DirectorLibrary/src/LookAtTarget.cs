/*
 * Turns the actor toward another Transform, resolved through a UObjectAgent, once when state is
 * cached, and restores the saved rotation afterwards. OnRefresh refreshes the agent ahead of the
 * base refresh.
 */
using UnityEngine;
using Director;
using CoreFoundation;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Look At Target", typeof(DirectorActorTrack))]
    public class LookAtTarget : DirectorAction
    {
        #region Fields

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

            // Saved before the target lookup, so restoring still works when the target is missing
            // or coincides with the actor.
            rotationCache = Target.rotation;
            Transform target = toTarget.To<Transform>();
            // Unity's Vector3 equality is approximate, so near-coincident positions also skip the
            // turn and leave the rotation unchanged.
            if (target == null || target.position == Target.position)
                return;

            Vector3 dir = target.position - self.position;
            if (dir == Vector3.zero)
                return;

            self.rotation = Quaternion.LookRotation(dir.normalized);
        }

        protected override void OnRestoring()
        {
            Transform self = Target;
            if (self != null)
            {
                self.rotation = rotationCache;
            }

            base.OnRestoring();
        }

        #endregion
    }
}
