/*
 * Shakes the main camera by rewriting its worldToCameraMatrix rather than moving its transform.
 * Enter and reverse enter add the clip to a static set when a main camera exists. A static
 * constructor hooks Camera.onPreCull so that, before the main camera culls, every clip in the set
 * evaluates its curves at runTime/Duration, with OnStay keeping runTime current. The static
 * refCount and localToWorldMatrix are shared by all shaking clips. The first clip to modify the
 * camera captures its transform, and when the count drops to zero the camera matrix is reset.
 * Exit, reverse exit, running past Duration, and OnDisable all end the shake through
 * CompleteShake.
 */
using CoreFoundation;
using Director;
using CoreFoundation.Variables;
using UnityEngine.Profiling;
using CoreFoundation.Managers;
using System.Collections.Generic;
using UnityEngine;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Camera Shake", typeof(DirectorGlobalTrack))]
    public class CameraShake : DirectorClip
    {
        [SerializeField]
        Space space = Space.World;

        [SerializeField]
        Vector3 positionForce = new Vector3(0, 4, 0);

        /// <summary>
        /// The default curve alternates peaks of 1, 0.8, 0.6, 0.4 and 0.2 with zeros and ends at 0
        /// when t is 1, so the offset dies out at the clip's end.
        /// </summary>
        [SerializeField]
        AnimationCurve positionCurve = new AnimationCurve(
            new Keyframe(0f, 0f),
            new Keyframe(0.1f, 1f),
            new Keyframe(0.2f, 0f),
            new Keyframe(0.3f, 0.8f),
            new Keyframe(0.4f, 0f),
            new Keyframe(0.5f, 0.6f),
            new Keyframe(0.6f, 0f),
            new Keyframe(0.7f, 0.4f),
            new Keyframe(0.8f, 0f),
            new Keyframe(0.9f, 0.2f),
            new Keyframe(1f, 0f)
        );

        [SerializeField]
        Vector3 rotationForce = Vector3.zero;

        [SerializeField]
        AnimationCurve rotationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

        /// <summary>
        /// Number of clips currently modifying the camera, shared by every instance.
        /// </summary>
        static int refCount = 0;
        /// <summary>
        /// Camera transform as it was at the last shake, used to strip that transform out of the
        /// view matrix before the current one is applied.
        /// </summary>
        static Matrix4x4 localToWorldMatrix;
        static HashSet<CameraShake> shakes = new HashSet<CameraShake>();

        float runTime = 0;

        /// <summary>
        /// Previous shake matrix, inverted on the next shake so offsets replace each other instead
        /// of piling up.
        /// </summary>
        Matrix4x4 lastOffset = Matrix4x4.identity;
        bool isModify = false;

        protected override void OnReverseExit()
        {
            base.OnRestoring();

            CompleteShake();
        }

        protected override void OnExit()
        {
            base.OnExit();
            CompleteShake();
        }

        protected override void OnEnter()
        {
            base.OnEnter();

            if(CameraManager.MainCamera != null)
            {
                shakes.Add(this);
            }
        }

        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();

            if (CameraManager.MainCamera != null)
            {
                shakes.Add(this);
            }
        }

        protected override void OnStay(float selfTime)
        {
            runTime = selfTime;
            if (runTime > Duration)
            {
                CompleteShake();
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // With m22 at -1 this matches a zero shake, TRS(0, identity, (1,1,-1)). Its inverse
            // then cancels the z flip already in Unity's view matrix on the first shake.
            lastOffset.m22 = -1;
        }

        void SetTargetShakePhase(Vector3 phaseP, Vector3 phaseE)
        {
            var cam = CameraManager.MainCamera;
            if (!isModify)
            {
                // Only the first clip across all instances captures the transform, so overlapping
                // shakes share one baseline.
                if (refCount <= 0)
                {
                    localToWorldMatrix = cam.transform.localToWorldMatrix;
                }
                refCount += 1;
                isModify = true;
            }

            var phaseQ = Quaternion.Euler(phaseE);
            var shakeMatrix = Matrix4x4.TRS(phaseP, phaseQ, new Vector3(1, 1, -1));
            var worldToLocal = cam.transform.worldToLocalMatrix;
            var worldToCamera = cam.worldToCameraMatrix;

            // The current view matrix times the stale local-to-world leaves only the
            // camera-to-view part, with last frame's transform removed.
            var mixMatrix = worldToCamera * localToWorldMatrix;

            // Read right to left: apply the current camera transform inverse, undo the stale
            // transform, undo the last shake, then apply the new shake.
            cam.worldToCameraMatrix = shakeMatrix * lastOffset.inverse * mixMatrix * worldToLocal;

            localToWorldMatrix = cam.transform.localToWorldMatrix;
            lastOffset = shakeMatrix;

        }

        void RunCurve(float runTime)
        {
            Vector3 localForcePoint;

            if (space == Space.Self)
            {
                Transform xform = CameraManager.MainCamera.transform;
                // In Self space the force follows the camera's orientation; in World space it is
                // used as given.
                localForcePoint = xform.TransformDirection(positionForce);
            }
            else
            {
                localForcePoint = positionForce;
            }

            // For example, runTime 0.3 with Duration 0.6 gives 0.5; the default curve yields 0.6
            // there, so the default force (0,4,0) offsets by (0,2.4,0).
            float time = runTime / Duration;

            Vector3 position = localForcePoint * positionCurve.Evaluate(time);
            Vector3 rotation = rotationForce * rotationCurve.Evaluate(time);


            SetTargetShakePhase(position, rotation);
        }

        void CompleteShake()
        {
            var cam = CameraManager.MainCamera;
            if (cam != null)
            {
                // A zero shake is applied first so the last offset is removed while this clip
                // still counts as modifying.
                SetTargetShakePhase(Vector3.zero, Vector3.zero);
                shakes.Remove(this);
                isModify = false;

                refCount -= 1;
                // The count is clamped at zero, and the camera is returned to its automatic view
                // matrix only when no shake remains.
                if (refCount <= 0)
                {
                    refCount = 0;
                    cam.ResetWorldToCameraMatrix();
                }
            }
        }

        static CameraShake()
        {
            // Runs once for the type, so one handler serves every instance.
            Camera.onPreCull += Shake;
        }

        static void Shake(Camera camera)
        {
            // Other cameras are ignored, so the matrix rewrite only touches the main camera.
            if (CameraManager.MainCamera == null || CameraManager.MainCamera != camera)
                return;

            foreach (var shake in shakes)
            {
                shake.Shake();
            }
        }

        void Shake()
        {
                RunCurve(runTime);
        }

        void OnDisable()
        {
            CompleteShake();
        }
    }
}
