/*
 * Turns the object each time a camera is about to render it. It can face that camera fully, turn
 * only about world Y, or lie flat pointing up, with an optional time-driven spin on top.
 * OnWillRenderObject records the camera and calls UpdateRotation. That method advances the clock,
 * runs the chosen mode and then lets SetForward swap which local axis does the facing. The modes
 * share deltaTime, lastTime and tempAngle, and OnEnable resets them.
 */
using CoreFoundation;
using UnityEngine;

namespace ExtraFoundation.Components {
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/Advance Billboard")]
    public class AdvanceBillboard : MonoBehaviour {

        public enum BillboardType {
            Billboard,
            VerticalBillboard,
            HorizontalBillboard,
        }

        public enum ForwardAxis {
            Z,
            X,
            Y,
            NZ,
            NX,
            NY,
        }

        [SerializeField]
        private BillboardType billboardOption;
        [SerializeField]
        private ForwardAxis forwardType;
        [SerializeField]
        private bool seprateAxes;
        [SerializeField]
        private ScalableFloat angularVelocity;
        /// <summary>
        /// Per-axis spin rates in degrees per second for separate-axes Billboard: x about the
        /// camera's right, y about its up, z about its forward.
        /// </summary>
        [SerializeField]
        private Vector3 angle2;

        private Camera curCamera;
        private float deltaTime;
        private float lastTime;
        private Transform cameraTrans;
        /// <summary>
        /// Accumulated spin, reset in OnEnable; in degrees, except in separate-axes mode where it
        /// counts scaled seconds that angle2 multiplies.
        /// </summary>
        private float tempAngle;

        public void UpdateRotation() {

            if (curCamera == null || cameraTrans == null) return;

            SetTime();

            switch (billboardOption) {
                case BillboardType.Billboard:
                    BillboardRotation();
                    break;
                case BillboardType.VerticalBillboard:
                    VerticalBillboardRotation();
                    break;
                case BillboardType.HorizontalBillboard:
                    HorizontalBillboardRotation();
                    break;
            }

            SetForward(transform);
        }

        private void BillboardRotation() {

            //让质点旋转时刻对着摄影机
            Vector3 forward = cameraTrans.forward;
            Vector3 up = cameraTrans.up;

            //两个轴对齐  
            transform.rotation = Quaternion.LookRotation(forward, up);
            // The base rotation copies the camera's own forward and up, so the object lies
            // parallel to the view plane rather than aiming at the camera position.
            if (!seprateAxes) {

                //使质点绕摄影机轴旋转
                float r = angularVelocity.GetValue(lastTime);
                // A rate of about zero returns with the plain camera-aligned rotation and leaves
                // tempAngle unchanged.
                if (Mathf.Approximately(r, 0)) return;

                tempAngle += r * deltaTime;
                transform.rotation = Quaternion.AngleAxis(tempAngle, forward) * transform.rotation;
            } else {

                // Here tempAngle is elapsed scaled time: with angle2 = (0, 0, 30), after 2 seconds
                // the z spin is 60 degrees.
                tempAngle += deltaTime;

                Vector3 angles = angle2 * tempAngle;
                Quaternion x = Quaternion.AngleAxis(angles.x, cameraTrans.right);
                Quaternion y = Quaternion.AngleAxis(angles.y, up);
                Quaternion z = Quaternion.AngleAxis(angles.z, forward);

                // Rightmost factors act first: the z spin, then x, then y, all about the camera's
                // axes.
                transform.rotation = y * x * z * transform.rotation;
            }
        }

        /// <summary>
        /// Z keeps the computed rotation. Every other case rebuilds it from the transform's current
        /// axes; for example, X makes the old right the new forward with the same up, and NZ turns
        /// it half around about up.
        /// </summary>
        private void SetForward(Transform trans) {
            switch (forwardType) {
                case ForwardAxis.Z:
                    break;
                case ForwardAxis.Y:
                    trans.rotation = Quaternion.LookRotation(trans.up, -trans.forward);
                    break;
                case ForwardAxis.X:
                    trans.rotation = Quaternion.LookRotation(trans.right, trans.up);
                    break;
                case ForwardAxis.NZ:
                    trans.rotation = Quaternion.LookRotation(-trans.forward, trans.up);
                    break;
                case ForwardAxis.NY:
                    trans.rotation = Quaternion.LookRotation(-trans.up, trans.forward);
                    break;
                case ForwardAxis.NX:
                    trans.rotation = Quaternion.LookRotation(-trans.right, trans.up);
                    break;
            }
        }

        private void VerticalBillboardRotation() {
            Vector3 upCamVec = Vector3.up;
            //这是checkCam的局部坐标系的forward方向向量  
            Vector3 forwardCamVec = curCamera.worldToCameraMatrix.MultiplyVector(Vector3.back);
            // The two cross products drop the vertical part: (0.6, 0.8, 0) gives right (0, 0,
            // -0.6) and forward (0.6, 0, 0), which LookRotation normalizes, so the object turns
            // only about world Y.
            Vector3 rightCamVec = Vector3.Cross(upCamVec, forwardCamVec);
            forwardCamVec = Vector3.Cross(rightCamVec, upCamVec);
            //物体始终面向摄像机-->旋转  
            transform.rotation = Quaternion.LookRotation(forwardCamVec, upCamVec);

            //绕摄像机坐标轴旋转  
            float r = angularVelocity.GetValue(lastTime);
            if (Mathf.Approximately(r, 0)) return;

            tempAngle += r * deltaTime;
            Quaternion spin = Quaternion.AngleAxis(tempAngle, forwardCamVec);
            transform.rotation = spin * transform.rotation;
        }

        private void HorizontalBillboardRotation() {
            transform.forward = Vector3.up;

            //绕世界空间y轴旋转  
            float r = angularVelocity.GetValue(lastTime);
            if (Mathf.Approximately(r, 0)) return;

            tempAngle += r * deltaTime;
            Quaternion spin = Quaternion.AngleAxis(tempAngle, Vector3.up);
            transform.rotation = spin * transform.rotation;
        }

        /// <summary>
        /// Runs once per camera that renders the object, scene view cameras included, so each
        /// camera sees its own facing; a second camera in the same frame gets a deltaTime near
        /// zero.
        /// </summary>
        private void OnWillRenderObject() {
            curCamera = Camera.current;
            cameraTrans = curCamera.transform;
            UpdateRotation();
        }
        
        private void SetTime() {
            // Real time scaled by Time.timeScale: 0.02 s real at timeScale 0.5 gives 0.01, and
            // timeScale 0 freezes the spin.
            deltaTime = Time.realtimeSinceStartup - lastTime;
            deltaTime *= Time.timeScale;
            lastTime = Time.realtimeSinceStartup;
        }

        private void OnEnable() {
            lastTime = Time.realtimeSinceStartup;
            tempAngle = 0;
        }
    }
}
