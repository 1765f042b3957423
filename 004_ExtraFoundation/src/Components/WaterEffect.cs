/*
 * Renders a planar reflection for a water surface whose material uses one named shader. OnEnable
 * checks the renderer's shared material, moves the object to layer 4 and sends the light
 * direction. Then, each time the main camera renders the object, a hidden mirror camera draws the
 * scene reflected across the plane through the object's position with its up normal. It draws into
 * a square temporary texture that is bound to the material as _WaterReflectionTex. Cameras and
 * textures are created lazily by their properties and are released or destroyed in OnDisable.
 */
using UnityEngine;

namespace ExtraFoundation.Components
{
    [AddComponentMenu("MelvaLio/Water Effect")]
    public class WaterEffect : MonoBehaviour
    {
        /// <summary>
        /// Layer bits the reflection camera may draw; -1 sets every bit, and layer 4 is always
        /// removed in OnReflection.
        /// </summary>
        [SerializeField]
        private LayerMask reflectLayers = -1;
        [SerializeField]
        private LayerMask refractiveLayers = -1;
        /// <summary>
        /// Edge length in pixels of the square render textures; a change makes the texture
        /// properties reallocate on next use.
        /// </summary>
        [SerializeField]
        private int textureSize = 512;
        [SerializeField]
        private Camera reflectionCamera;
        [SerializeField]
        private Camera refractiveCamera;
        [SerializeField]
        private Vector3 lightDir = new Vector3(-45, 20, 0);

        private RenderTexture reflectionTex;
        private RenderTexture refractiveTex;

        private Material material;
        /// <summary>
        /// Set only by OnEnable; guards OnValidate and OnWillRenderObject against a missing or
        /// non-matching material.
        /// </summary>
        private bool isSupport;
        private void OnEnable()
        {
            Renderer mRenderer = GetComponent<Renderer>();
            if (mRenderer == null || mRenderer.sharedMaterial == null)
            {
                isSupport = false;
                return;
            }
            // The shared material is written directly, so every renderer sharing it gets the same
            // light direction and reflection texture.
            material = mRenderer.sharedMaterial;
            if (material.shader == null || material.shader.name != "MelvaLio/Effect/ReflectionWater")
            {
                isSupport = false;
                return;
            }
            // Layer 4 is masked out of the cameras' culling masks, which keeps the surface out of
            // its own reflection.
            gameObject.layer = 4;
            isSupport = true;
            OnValidate();
        }

        private void OnValidate()
        {
            if (isSupport)
            {
                // Rotates forward by the Euler angles, so (0,0,0) yields (0,0,1).
                Vector3 temp = Quaternion.Euler(lightDir) * Vector3.forward;
                material.SetVector("_LightDir", temp.normalized);
            }
        }

        private void OnDisable()
        {
            if (reflectionTex)
            {
                RenderTexture.ReleaseTemporary(reflectionTex);
                reflectionTex = null;
            }
            if (refractiveTex)
            {
                RenderTexture.ReleaseTemporary(refractiveTex);
                refractiveTex = null;
            }
            if (reflectionCamera)
            {
                Destroy(reflectionCamera.gameObject);
            }
            if (refractiveCamera)
            {
                Destroy(refractiveCamera.gameObject);
            }
        }

        private void OnWillRenderObject()
        {
            // Only the main camera triggers a render, which also stops the reflection camera's own
            // Render call from re-entering here.
            if (Camera.current != Camera.main || !isSupport)
                return;
            OnReflection();
        }

        private void OnReflection()
        {
            Camera cam = ReflectionCamera;
            Transform mainTransform = Camera.current.transform;
            Vector3 euler = mainTransform.eulerAngles;
            euler.x = -euler.x;
            cam.CopyFrom(Camera.current);

            // Composing the main view with the mirror matrix renders the world as if reflected
            // through the water plane.
            Matrix4x4 mirrorTran = CreateMirrorMatrix(transform.up, transform.position);
            cam.worldToCameraMatrix = Camera.current.worldToCameraMatrix * mirrorTran;

            // The water plane, expressed in the mirrored camera's space, makes the oblique
            // projection clip everything beneath the surface, so underwater geometry does not show
            // in the reflection.
            Vector4 plane = CreatePlaneSpace(transform.up, transform.position, cam.worldToCameraMatrix);
            cam.projectionMatrix = Camera.current.CalculateObliqueMatrix(plane);

            // The transform is placed at the mirrored camera position with pitch negated; the
            // rendered view comes from the matrix set above.
            cam.transform.position = mirrorTran.MultiplyPoint(mainTransform.position);
            cam.transform.eulerAngles = euler;
            cam.cullingMask = reflectLayers & ~(1 << 4);
            cam.targetTexture = ReflectionTex;

            // Mirroring reverses triangle winding, so culling is inverted for this render and
            // restored right after so other cameras are unaffected.
            GL.invertCulling = true;
            cam.Render();
            material.SetTexture("_WaterReflectionTex", ReflectionTex);
            GL.invertCulling = false;
        }

        private void OnRefractive()
        {
            Camera cam = RefractiveCamera;
            Transform mainTransform = Camera.current.transform;
            cam.CopyFrom(Camera.current);

            cam.transform.position = mainTransform.position;
            cam.transform.rotation = mainTransform.rotation;
            Vector4 plane = CreatePlaneSpace(transform.up, transform.position, cam.worldToCameraMatrix);
            cam.projectionMatrix = Camera.current.CalculateObliqueMatrix(plane);
            cam.cullingMask = refractiveLayers & ~(1 << 4);
            cam.targetTexture = RefractiveTex;
            material.SetTexture("_WaterRefractiveTex", refractiveTex);
        }

        private Camera ReflectionCamera
        {
            get
            {
                if (reflectionCamera == null)
                {
                    GameObject temp = new GameObject("ReflectionCamera");
                    reflectionCamera = temp.AddComponent<Camera>();
                    // Rendered by hand in OnReflection, with culling inverted, never on its own.
                    reflectionCamera.enabled = false;
                    reflectionCamera.transform.parent = transform;
                    temp.hideFlags = HideFlags.HideAndDontSave;
                }
                return reflectionCamera;
            }
        }

        private Camera RefractiveCamera
        {
            get
            {
                if (refractiveCamera == null)
                {
                    GameObject temp = new GameObject("RefractiveCamera");
                    refractiveCamera = temp.AddComponent<Camera>();
                    refractiveCamera.enabled = true;
                    refractiveCamera.transform.parent = transform;
                    temp.hideFlags = HideFlags.HideAndDontSave;
                }
                return refractiveCamera;
            }
        }

        private RenderTexture ReflectionTex
        {
            get
            {
                if (!reflectionTex || reflectionTex.width != textureSize)
                {
                    if (reflectionTex != null) RenderTexture.ReleaseTemporary(reflectionTex);
                    // Uses a 16-bit depth buffer. A new texture is fetched when none exists or
                    // textureSize has changed; going from 512 to 1024 releases the 512 texture
                    // first.
                    reflectionTex = RenderTexture.GetTemporary(textureSize, textureSize, 16);
                    reflectionTex.name = "WaterReflection";
                    reflectionTex.isPowerOfTwo = true;
                    reflectionTex.hideFlags = HideFlags.DontSave;
                }
                return reflectionTex;
            }
        }

        private RenderTexture RefractiveTex
        {
            get
            {
                if (!refractiveTex || refractiveTex.width != textureSize)
                {
                    if (refractiveTex != null) RenderTexture.ReleaseTemporary(refractiveTex);
                    refractiveTex = RenderTexture.GetTemporary(textureSize, textureSize, 16);
                    refractiveTex.name = "WaterRefractive";
                    refractiveTex.isPowerOfTwo = true;
                    refractiveTex.hideFlags = HideFlags.DontSave;
                }
                return refractiveTex;
            }
        }

        /// <summary>
        /// Builds the reflection I - 2nn^T plus a translation of -2dn across the plane through pos
        /// with unit normal n. For n=(0,1,0) and pos=(0,2,0), d=-2, m11=-1 and m13=4, so y=5 maps
        /// to -1, mirrored about y=2.
        /// </summary>
        private Matrix4x4 CreateMirrorMatrix(Vector3 normal, Vector3 pos)
        {
            float d = -Vector3.Dot(normal, pos);
            Vector3 tran = normal * (-2 * d);

            Matrix4x4 mirror = Matrix4x4.identity;
            mirror.m00 = 1 - 2 * normal.x * normal.x;
            mirror.m01 = -2 * normal.x * normal.y;
            mirror.m02 = -2 * normal.x * normal.z;
            mirror.m03 = tran.x;

            mirror.m10 = -2 * normal.y * normal.x;
            mirror.m11 = 1 - 2 * normal.y * normal.y;
            mirror.m12 = -2 * normal.y * normal.z;
            mirror.m13 = tran.y;

            mirror.m20 = -2 * normal.x * normal.z;
            mirror.m21 = -2 * normal.y * normal.z;
            mirror.m22 = 1 - 2 * normal.z * normal.z;
            mirror.m23 = tran.z;

            return mirror;
        }

        /// <summary>
        /// Returns the plane through pos with the given normal in the space of trans as (n, -n·p),
        /// the camera-space form CalculateObliqueMatrix takes; a normal (0,1,0) through (0,-3,0)
        /// gives w = 3.
        /// </summary>
        private Vector4 CreatePlaneSpace(Vector3 normal, Vector3 pos, Matrix4x4 trans)
        {
            Vector3 camPos = trans.MultiplyPoint(pos);
            Vector4 plane = trans.MultiplyVector(normal).normalized;
            plane.w = -Vector3.Dot(plane, camPos);
            return plane;
        }
    }
}
