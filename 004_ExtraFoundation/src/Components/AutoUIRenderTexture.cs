/*
 * Shows in this RawImage what srcCamera renders, in a temporary RenderTexture sized from the
 * screen pixels that the image's rect covers, times backgroundScale. Each LateUpdate measures the
 * rect again when the transform has changed, then fetches or resizes the texture and lets
 * BackgroundManager.Instance draw its registered elements into it. BackgroundTextureUpdate then
 * points the camera at that texture, or at a second glay texture that is blitted into it through a
 * material. The change flag decides when camera settings are rewritten; enabling, validation,
 * resizing, both property setters, and a background appearing or vanishing all raise it. Disabling
 * releases both textures, gives the camera back its target and saved clear flags, and destroys the
 * material.
 */
using CoreFoundation;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

#region Using Statement

#endregion

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 摄像机角度与UI划分类
    /// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/Auto UI RenderTexture")]
    public class AutoUIRenderTexture : RawImage
    {
        /// <summary>
        /// Multiplies pixelSize to give the main texture's size; for example, 960 x 540 at 1.5
        /// gives 1440 x 810.
        /// </summary>
        [SerializeField] private float backgroundScale = 1.5f;

        [SerializeField] private bool enableGlay;

        /// <summary>
        /// Plays the same role as backgroundScale, for the glay texture.
        /// </summary>
        [SerializeField] private float glayScale = 1.5f;

        [SerializeField] private Camera srcCamera;

        [SerializeField] private bool notNeedBackground = false;

        private RenderTexture tempTex;

        private RenderTexture glayTex;

        /// <summary>
        /// Width and height, in screen pixels, of the rect as seen by the root canvas camera.
        /// LateUpdate renders nothing while either is below 1.
        /// </summary>
        private Vector2 pixelSize;

        /// <summary>
        /// Viewport corners of the rect as (minX, minY, maxX, maxY), passed to BackgroundManager as
        /// its clip region.
        /// </summary>
        private Vector4 viewportPoint;

        private Vector3[] tempPos = new Vector3[4];

        private CommandBuffer buffer;

        /// <summary>
        /// The camera's own clear flags, written back by OnResetCamera.
        /// </summary>
        private CameraClearFlags clearFlags;

        /// <summary>
        /// When true, the next LateUpdate rewrites uvRect, texture and the camera's clear flags,
        /// background color and target.
        /// </summary>
        private bool change = true;

        /// <summary>
        /// Whether the last BackgroundManager.Render drew anything; when this flips, it counts as a
        /// change.
        /// </summary>
        private bool hasBackground;

        private Material glayMat;

        public Camera SrcCamera
        {
            get { return srcCamera; }
            set
            {
                // The old camera is reset before being replaced, so it keeps no target texture
                // from this image.
                if (srcCamera != value)
                {
                    ResetCamera();
                    srcCamera = value;
                    if (srcCamera != null)
                    {
                        clearFlags = srcCamera.clearFlags;
                    }
                    change = true;
                }
            }
        }

        public bool EnableGlay
        {
            get { return enableGlay; }
            set
            {
                if (enableGlay != value)
                {
                    enableGlay = value;
                    // Turning glay off frees its texture at once; the camera is switched back to
                    // the main texture on the next LateUpdate through change.
                    if (!value)
                    {
                        ReleaseGlayTexture();
                    }

                    change = true;
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Gives back both temporary textures, restores the camera's target and clear flags,
            // and destroys the glay material.
            ReleaseRenderTexture();
            ReleaseGlayTexture();
            ResetCamera();
            ClearSource();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            change = true;
            // A camera assigned in the inspector has its own clear flags saved here, for
            // OnResetCamera to give back.
            if (srcCamera != null)
                clearFlags = srcCamera.clearFlags;
            // Forces LateUpdate to measure the rect on the first frame, since pixelSize stays zero
            // until OnRectTransformChange runs.
            transform.hasChanged = true;
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            change = true;
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            change = true;
        }

        protected void LateUpdate()
        {
            // The root canvas camera is used to measure the rect; without it, or without a source
            // camera, nothing is rendered.
            Camera camera = canvas.rootCanvas.worldCamera;
            if (camera == null || srcCamera == null)
                return;

            if (transform.hasChanged == true)
            {
                change = true;
                transform.hasChanged = false;
                OnRectTransformChange();
            }

            // Skips a rect too small to cover a pixel, which also keeps a zero-sized texture from
            // being requested.
            if (pixelSize.y < 1 || pixelSize.x < 1)
            {
                return;
            }

            RenderTexture tex = GetRenderTexture();
            if (!notNeedBackground)
            {
                // Render returns false when no background elements are registered; in that case
                // the camera must clear to transparent itself. Elements coming or going count as a
                // change, so the clear flags follow them.
                bool texChange = BackgroundManager.Instance.Render(tex, camera, viewportPoint);
                change |= texChange != hasBackground;
                hasBackground = texChange;
                BackgroundTextureUpdate(change, tex, texChange);
            }
            else
            {
                // With notNeedBackground set, the camera always clears to transparent itself.
                BackgroundTextureUpdate(change, tex, false);
            }

            // Lowered only after the update, so every request raised this frame is applied once.
            change = false;
        }


        /// <summary>
        /// Applies camera settings only when change is true. With a background present, the camera
        /// clears only depth, so its picture is drawn over what BackgroundManager left in tex;
        /// otherwise it clears to transparent black. With glay on, the camera renders instead into
        /// the glay texture, also cleared to transparent.
        /// </summary>
        protected virtual void BackgroundTextureUpdate(bool change, RenderTexture tex, bool texChange)
        {
            if (change)
            {
                uvRect = new Rect(0, 0, 1, 1);
                texture = tex;
                if (enableGlay)
                {
                    srcCamera.clearFlags = CameraClearFlags.SolidColor;
                    srcCamera.backgroundColor = new Color(0, 0, 0, 0);
                    srcCamera.targetTexture = GetGlayTexture();
                }
                else
                {
                    if (texChange)
                    {
                        srcCamera.clearFlags = CameraClearFlags.Depth;
                    }
                    else
                    {
                        srcCamera.clearFlags = CameraClearFlags.SolidColor;
                        srcCamera.backgroundColor = new Color(0, 0, 0, 0);
                    }

                    srcCamera.targetTexture = tex;
                }
            }

            // Runs every frame, not only on change: the glay texture is drawn into tex through the
            // glay material.
            if (enableGlay)
                Graphics.Blit(GetGlayTexture(), tex, GetGlayMat());
        }

        protected Vector2 PixelSize
        {
            get { return pixelSize; }
        }

        private void OnRectTransformChange()
        {
            UpdateSizeData();
            SetVerticesDirty();
        }

        /// <summary>
        /// World corners 0 (bottom left) and 2 (top right) go to viewport space. For example,
        /// corners at (0.25, 0.25) and (0.75, 0.75) on a 1920 x 1080 camera give a size of 0.5 x
        /// 0.5 and a pixelSize of 960 x 540.
        /// </summary>
        private void UpdateSizeData()
        {
            Camera camera = canvas.rootCanvas.worldCamera;
            if (camera == null)
                return;
            rectTransform.GetWorldCorners(tempPos);
            Vector3 start = camera.WorldToViewportPoint(tempPos[0]);
            Vector3 end = camera.WorldToViewportPoint(tempPos[2]);
            viewportPoint = new Vector4(start.x, start.y, end.x, end.y);
            Vector2 size = end - start;
            float width = Mathf.RoundToInt(size.x * camera.pixelWidth);
            float height = Mathf.RoundToInt(size.y * camera.pixelHeight);

            pixelSize = new Vector2(width, height);
        }

        /// <summary>
        /// Width and height are truncated to int. The texture, with a 24-bit depth buffer, is kept
        /// while its size matches, and is released and fetched again when pixelSize or
        /// backgroundScale change that size.
        /// </summary>
        private RenderTexture GetRenderTexture()
        {
            Vector2 bsize = pixelSize * backgroundScale;
            int width = (int)bsize.x;
            int height = (int)bsize.y;

            if (tempTex == null)
            {
                tempTex = RenderTexture.GetTemporary(width, height, 24);
            }
            else
            {
                if (tempTex.width != width || tempTex.height != height)
                {
                    ReleaseRenderTexture();
                    tempTex = RenderTexture.GetTemporary(width, height, 24);
                }
            }

            return tempTex;
        }

        private void ReleaseRenderTexture()
        {
            if (tempTex)
            {
                RenderTexture.ReleaseTemporary(tempTex);
                tempTex = null;
            }
        }

        /// <summary>
        /// Follows the same reuse rule as GetRenderTexture, but with glayScale.
        /// </summary>
        private RenderTexture GetGlayTexture()
        {
            Vector2 bsize = pixelSize * glayScale;

            int width = (int)bsize.x;
            int height = (int)bsize.y;

            if (glayTex == null)
            {
                glayTex = RenderTexture.GetTemporary(width, height, 24);
            }
            else
            {
                if (glayTex.width != width || glayTex.height != height)
                {
                    ReleaseGlayTexture();
                    glayTex = RenderTexture.GetTemporary(width, height, 24);
                }
            }

            return glayTex;
        }

        private void ReleaseGlayTexture()
        {
            if (glayTex)
            {
                RenderTexture.ReleaseTemporary(glayTex);
                glayTex = null;
            }
        }


        /// <summary>
        /// With a camera, the overridable hook restores it; with none, only the command buffer is
        /// freed.
        /// </summary>
        private void ResetCamera()
        {
            if (srcCamera != null)
            {
                OnResetCamera(srcCamera);
            }
            else
            {
                if (buffer != null)
                {
                    buffer.Release();
                    buffer = null;
                }
            }
        }

        private Material GetGlayMat()
        {
            // Built on first use from the shader that Shaders.Find returns for this name, and kept
            // until ClearSource destroys it on disable.
            if (glayMat == null)
            {
                glayMat = new Material(Shaders.Find("MelvaLio/UI/RenderToTextureGlay"));
            }

            return glayMat;
        }

        private void ClearSource()
        {
            if (glayMat != null)
            {
                Destroy(glayMat);
                glayMat = null;
            }
        }

        ///--------virutal

        //重置camera的设置
        protected virtual void OnResetCamera(Camera camera)
        {
            // Clears the target texture and restores the saved clear flags. It also detaches any
            // command buffer from BeforeForwardOpaque and releases it.
            camera.targetTexture = null;
            camera.clearFlags = clearFlags;
            if (buffer != null)
            {
                camera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, buffer);
                buffer.Release();
                buffer = null;
            }
        }
    }
}
