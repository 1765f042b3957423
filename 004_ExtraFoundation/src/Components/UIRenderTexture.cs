/*
 * A RawImage that shows a camera's output from a temporary texture, with a background texture
 * drawn behind the scene and an optional fade pass. Changes made through the setters or the
 * inspector only raise a flag, which LateUpdate handles once. It reallocates textures when needed
 * and re-records two command buffers on the camera: one blits the background before opaque
 * geometry, and one blends the camera image into a second texture before image effects. Disabling
 * or swapping the camera detaches the buffers and releases the textures.
 */
using System;
using CoreFoundation;
using UnityEngine;
using UnityEngine.Rendering;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [AddComponentMenu("MelvaLio/Extra/UI RenderTexture")]
    public class UIRenderTexture : UnityEngine.UI.RawImage
    {
        #region inspector

        [SerializeField]
        private int width = 200;
        [SerializeField]
        private int height = 200;
        [SerializeField]
        private Camera srcCamera;
        [SerializeField]
        private Texture background;
        [SerializeField]
        private Rect backgroundRegion = new Rect(0, 0, 1, 1);
        /// <summary>
        /// Sent to the shader as _tile for repeating the background, 1 to 16 per axis.
        /// </summary>
        [Range(1, 16)]
        [SerializeField]
        private int tileX = 1;
        [Range(1, 16)]
        [SerializeField]
        private int tileY = 1;

        /// <summary>
        /// Sent as _Fade; used only while enableFade is on.
        /// </summary>
        [Range(0, 1)]
        [SerializeField]
        private float fade = 0;
        [SerializeField]
        private bool enableFade;
        [SerializeField]
        private Texture2D fadeTex;
        #endregion

        private Material mat;

        /// <summary>
        /// image is the camera's target with depth; temp holds the faded result and exists only
        /// while fading.
        /// </summary>
        private RenderTexture image;
        private RenderTexture temp;
        private CommandBuffer buffer;
        private CommandBuffer fadebuffer;
        /// <summary>
        /// Raised by every setter that changes a value and by enable or validate; LateUpdate works
        /// only while it is set, then clears it.
        /// </summary>
        private bool isChange;

        public Camera SrcCamera
        {
            get { return srcCamera; }
            set
            {
                // The old camera is detached before the swap, which removes its command buffers
                // and target texture; the new camera gets them on the next LateUpdate.
                if (srcCamera != value)
                {
                    ResetCamera();
                    srcCamera = value;
                    isChange = true;
                }
            }
        }
        public int TextureWidth
        {
            get { return width; }
            set
            {
                if (width != value)
                {
                    width = value;
                    isChange = true;
                }
            }
        }
        public int TextureHeight
        {
            get { return height; }
            set
            {
                if (height != value)
                {
                    height = value;
                    isChange = true;
                }
            }
        }
        public Texture BackgroundTexture
        {
            get { return background; }
            set { if (value != background) { background = value; isChange = true; } }
        }
        public Rect BackgroundRegion
        {
            get { return backgroundRegion; }
            set { if (value != backgroundRegion) { backgroundRegion = value; isChange = true; } }
        }

        #region Unity methods
        protected override void OnDisable()
        {
            base.OnDisable();
            // The shown texture is cleared before the temporaries it points at are released.
            texture = null;
            ResetCamera();
            ReleaseRenderTexture();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Forces a rebuild on the next LateUpdate, since disabling released the textures and
            // buffers.
            isChange = true;
            if (mat == null)
            {
                mat = new Material(Shaders.Find("MelvaLio/UI/RenderToTexture"));
            }
            if (background == null)
            {
                // A missing background falls back to black so the background pass has a texture to
                // blit.
                background = Texture2D.blackTexture;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (mat)
            {
                DestroyObject(mat);
            }
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            // Inspector edits to fields without setters, such as tiles, fade, fadeTex and
            // enableFade, reach the render only through this flag.
            isChange = true;
        }
        #endregion

        #region private method
        private bool IsReady()
        {
            // LateUpdate does nothing until a camera and material exist and both sizes are
            // positive.
            if (srcCamera == null || mat == null || width<= 0 || height <= 0)
            {
                return false;
            }
            return true;
        }

        private void SetRenderTexture()
        {
            // The camera's render needs a 24-bit depth buffer; temp is only a blit target and gets
            // none.
            image = RenderTexture.GetTemporary(width, height, 24);
            if (enableFade)
            {
                temp = RenderTexture.GetTemporary(width, height, 0);
                texture = temp;
            }
            else
            {
                texture = image;
            }

            // The camera renders into image every frame; only the command buffers wait for a
            // change.
            SrcCamera.targetTexture = image;
        }

        private void ReleaseRenderTexture()
        {
            if (image)
            {
                RenderTexture.ReleaseTemporary(image);
                image = null;
            }

            if (temp)
            {
                RenderTexture.ReleaseTemporary(temp);
                temp = null;
            }
        }

        private void ResetCamera()
        {
            if (srcCamera)
            {
                srcCamera.targetTexture = null;
                if (buffer != null)
                {
                    srcCamera.RemoveCommandBuffer(CameraEvent.BeforeForwardOpaque, buffer);
                    buffer.Release();
                    buffer = null;
                }
                if (fadebuffer != null)
                {
                    srcCamera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, fadebuffer);
                    fadebuffer.Release();
                    fadebuffer = null;
                }
            }
            else
            {
                if (buffer != null)
                {
                    buffer.Release();
                    buffer = null;
                }
                if (fadebuffer != null)
                {
                    fadebuffer.Release();
                    fadebuffer = null;
                }
            }
        }

        protected virtual void LateUpdate()
        {
            if (!IsReady()) return;

            if (isChange)
            {
                // Checks temp, which is only allocated when fade is on; without fade textures are
                // reallocated on every change, and so they are when the camera no longer renders
                // into image (a new camera).
                if (!enableFade || temp == null || temp.width != width || temp.height != height || srcCamera.targetTexture != image)
                {
                    ReleaseRenderTexture();
                    SetRenderTexture();
                }
                RenderBackgound();
                FadeRender();
                isChange = false;
            }
        }

        private void RenderBackgound()
        {
            if (background == null) return;
            // Created once and attached before opaque geometry, so the background is in the target
            // before the scene draws over it; on later changes it is only cleared and re-recorded.
            if (buffer == null)
            {
                buffer = new CommandBuffer();
                SrcCamera.AddCommandBuffer(CameraEvent.BeforeForwardOpaque, buffer);
            }
            buffer.Clear();

            // Repeat lets region and tile UVs outside 0..1 wrap instead of clamping.
            background.wrapMode = TextureWrapMode.Repeat;
            buffer.Blit(background, BuiltinRenderTextureType.CameraTarget, mat, 0);

            // Set after the blit is recorded, which works because the buffer reads the material's
            // current values when the camera executes it.
            mat.mainTextureOffset = backgroundRegion.position;
            mat.mainTextureScale = backgroundRegion.size;
            mat.SetVector("_tile", new Vector4(tileX, tileY, 0, 0));
            var scaleOffset = new Vector4
            (
                      backgroundRegion.x,
                      backgroundRegion.y,
                      backgroundRegion.width,
                      backgroundRegion.height
            );
            // The region also reaches the shader as (x, y, width, height).
            mat.SetVector("_backgroundOffsetScale", scaleOffset);
        }

        private void FadeRender()
        {
            // Turning fade off drops its buffer from the camera; textures were reallocated before,
            // so the image shows the camera's own texture again.
            if (!enableFade)
            {
                if (fadebuffer != null)
                {
                    srcCamera.RemoveCommandBuffer(CameraEvent.BeforeImageEffects, fadebuffer);
                    fadebuffer.Release();
                    fadebuffer = null;
                }
                return;
            }
            if (fadebuffer == null)
            {
                fadebuffer = new CommandBuffer();
                SrcCamera.AddCommandBuffer(CameraEvent.BeforeImageEffects, fadebuffer);
            }
            fadebuffer.Clear();
            image.wrapMode = TextureWrapMode.Repeat;
            // Pass 1 writes the blended result into temp, the texture this RawImage shows while
            // fading.
            fadebuffer.Blit(image, temp, mat, 1);

            mat.SetTexture("_BackgoundTex", background);
            mat.SetFloat("_Fade", fade);
            // The USE_FADE keyword switches the shader's use of _FadeTex on only when a fade
            // texture is set.
            if (fadeTex != null)
            {
                fadeTex.wrapMode = TextureWrapMode.Repeat;
                mat.EnableKeyword("USE_FADE");
                mat.SetTexture("_FadeTex", fadeTex);
            }
            else
            {
                mat.DisableKeyword("USE_FADE");
            }
        }

        #endregion
    }
}
