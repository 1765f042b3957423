/*
 * Places the track's Target transform relative to another transform on each stay. The position is
 * cached on caching and written back on restoring. The offset direction comes from pitch and yaw,
 * is rotated into the other transform's frame when space is Self, and is scaled by distance.
 * Distances below 0.001 snap Target onto the other transform, and Target can optionally copy its
 * rotation.
 */
using UnityEngine;
using CoreFoundation;
using Director;
using CoreFoundation.Variables;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Transform/Follow Target", typeof(DirectorActorTrack))]
    public class FollowTarget : DirectorClip
    {
        [SerializeField]
        private NEnum space = new NEnum(Space.Self);

        [SerializeField]
        private float yaw = 0;

        [SerializeField]
        private float pitch = 0;

        [SerializeField]
        private float distance = 0;

        [SerializeField]
        [UOAType(typeof(Transform))]
        private UObjectAgent target = new UObjectAgent();

        [SerializeField]
        private bool isLookAtTargetForward = false;

        /// <summary>
        /// Only position is cached, so a rotation copied during play is not undone on restoring.
        /// </summary>
        private Vector3 pointCache = Vector3.zero;
        
        protected override void OnRefresh()
        {
            target.Refresh();
            base.OnRefresh();
        }

        protected override void OnCaching()
        {
            base.OnCaching();
            Transform xform = Target;
            if (xform != null)
            {
                pointCache = xform.position;
            }
        }

        protected override void OnRestoring()
        {
            Transform xform = Target;
            if(xform != null)
            {
                xform.position = pointCache;
            }
            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);

            Transform self = Target;

            if (self == null)
                return;

            Transform other = target.To<Transform>();

            if(other == null)
            {
                return;
            }

            Vector3 forwardPoint = ConvertVecForward(pitch, yaw);
            // Negative distances also take this branch and snap onto the other transform.
            if (distance < 0.001f)
            {
                Target.position = other.position;
            }
            else
            {

                if ((Space)space.Value == Space.Self)
                {
                    // World space keeps the pitch/yaw direction in world axes.
                    forwardPoint = other.TransformDirection(forwardPoint);
                }

                Target.position = other.position + forwardPoint * distance;

            }

            if (isLookAtTargetForward)
            {
                Target.rotation = other.rotation;
            }

        }

        /// <summary>
        /// For example, pitch 0 and yaw 90 give (1,0,0), while pitch 90 and yaw 0 give (0,-1,0).
        /// </summary>
        private Vector3 ConvertVecForward(float pitch, float yaw)
        {
            Quaternion quaternion = Quaternion.Euler(pitch, yaw, 0);
            return quaternion * Vector3.forward;
        }
    }
}
