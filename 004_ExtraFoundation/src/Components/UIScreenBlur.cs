/*
 * Fills a RawImage with a blurred copy of what a camera has rendered. Refersh starts a coroutine
 * that picks the root canvas camera, or the static UICamera, and adds a command buffer that copies
 * the camera's final image into a full-size temporary texture. After two frames it blurs that copy
 * into a smaller texture, drops the command buffer and the temporary, and shows the result. Clear,
 * which also runs on disable, stops the coroutine and releases both textures. The blur material is
 * static and shared by every instance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    [RequireComponent(typeof(RawImage))]
    [AddComponentMenu("MelvaLio/Extra/UI Screen Blur")]
    public class UIScreenBlur : MonoBehaviour
    {
        [SerializeField]
        private bool auto = true;
        /// <summary>
        /// Picks the downsample divisor 1 &lt;&lt; scale, so 0 to 3 gives 1, 2, 4 or 8.
        /// </summary>
        [SerializeField]
        [Range(0, 3)]
        private int scale = 2;
        [SerializeField]
        private float blurIntensity = 0.64f;
        /// <summary>
        /// When set, OnEnable centres the image on the root canvas and gives it the canvas size.
        /// </summary>
        [SerializeField]
        private bool froceFull = false;


        /// <summary>
        /// Shared by all instances and created on first use, so its _BlurIntensity holds whatever
        /// the last run set.
        /// </summary>
        private static Material mat = null;
        private Material BulrMat
        {
            get
            {
                if (mat == null)
                {
                    var shader = CoreFoundation.Shaders.Find("Hidden/Blur");
                    mat = new Material(shader);
                }

                return mat;
            }
        }

        private Coroutine coroutine;
        private RenderTexture bulrTex = null;
        private RenderTexture temp = null;
        /// <summary>
        /// Fallback camera for canvases whose root canvas has no world camera.
        /// </summary>
        public static Camera UICamera { get;set; } 
        private Camera cacheCamera = null;
        /// <summary>
        /// 从后台切回前台—切换场景等情况
        /// 重新获取屏幕图片
        /// 并模糊处理
        /// </summary>
        public void Refersh()
        {
            Clear();

            // StartCoroutine runs ExcuteTask immediately up to its first yield, so the camera and
            // command buffer are set before Refersh returns.
            coroutine = StartCoroutine(ExcuteTask());
        }

        /// <summary>
        /// Allocates a full camera-size texture when temp is null; SubmitCommandBuffer normally
        /// allocates it first.
        /// </summary>
        private RenderTexture Temp
        {
            get
            {
                if (temp == null)
                {
                    temp = RenderTexture.GetTemporary(cacheCamera.pixelWidth, cacheCamera.pixelHeight, 0);
                    temp.filterMode = FilterMode.Trilinear;
                }
                return temp;
            }
        }

        /// <summary>
        /// Half the camera's pixel size, whatever scale is; for example 1920x1080 gives 960x540.
        /// </summary>
        private RenderTexture BulrTex
        {
            get
            {
                if (bulrTex == null)
                {
                    bulrTex = RenderTexture.GetTemporary(cacheCamera.pixelWidth / 2, cacheCamera.pixelHeight / 2, 0);
                }
                return bulrTex;
            }
        }

        public void Clear()
        {
            if(coroutine != null)
            {
                StopCoroutine(coroutine);
                coroutine = null;
            }

            if (bulrTex != null)
            {
                RenderTexture.ReleaseTemporary(bulrTex);
                bulrTex = null;
            }

            // Removes the buffer from the camera and releases temp as well.
            DestoryCommandBuffer();
        }

        protected void OnDisable()
        {
            Clear();
        }

        protected void OnEnable()
        {
            if (auto)
            {
                Refersh();
            }
            SetFullScreen(GetComponent<RawImage>());
        }

        private void SetFullScreen(RawImage rawImage)
        {
            if(froceFull && rawImage.canvas != null && rawImage.canvas.rootCanvas != null)
            {
                var screenRt = rawImage.rectTransform;
                screenRt.pivot = new Vector2(0.5f, 0.5f);
                screenRt.anchorMin = new Vector2(0.5f, 0.5f);
                screenRt.anchorMax = new Vector2(0.5f, 0.5f);
                var rootRt = rawImage.canvas.rootCanvas.transform as RectTransform;
                screenRt.transform.position = rootRt.position;
                screenRt.sizeDelta = rootRt.sizeDelta;
            }
        }

        private CommandBuffer buffer;
        /// <summary>
        /// Builds the buffer and its target texture only when none exists; Clear nulls both, so
        /// each Refersh builds fresh ones. Returns false when no camera is set.
        /// </summary>
        private bool SubmitCommandBuffer(RawImage rawImage)
        {
            if (cacheCamera == null) return false;

            if(buffer == null)
            {
                buffer = new CommandBuffer();
                buffer.name = "Virtual BackGround";
                temp = RenderTexture.GetTemporary(cacheCamera.pixelWidth, cacheCamera.pixelHeight, 0);
                temp.filterMode = FilterMode.Trilinear;
                buffer.Blit(BuiltinRenderTextureType.CameraTarget, temp);
            }

            // AfterImageEffects makes the copy include that camera's image effects.
            cacheCamera.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterImageEffects,buffer);
            return true;
        }

        private void DestoryCommandBuffer()
        {
            if(buffer != null)
            {
                if(cacheCamera != null)
                {
                    cacheCamera.RemoveCommandBuffer(UnityEngine.Rendering.CameraEvent.AfterImageEffects,buffer);
                }
                // Dropped with the camera gone too, since temp, the texture it copies into, is
                // released below.
                buffer = null;
            }

            if(temp != null)
            {
                RenderTexture.ReleaseTemporary(temp);
                temp = null;
            }
        }

        private IEnumerator ExcuteTask()
        {
            RawImage rawImage = GetComponent<RawImage>();
            if (rawImage.canvas == null || rawImage.canvas.rootCanvas == null || rawImage.canvas.rootCanvas.worldCamera == null)
            {
                cacheCamera = UICamera;
            }
            else
            {
                cacheCamera = rawImage.canvas.rootCanvas.worldCamera;
            }

            if (cacheCamera == null || BulrMat == null)
            {
                Debug.LogError("UIScreenBlur ExcuteTask : don`t find camera " + gameObject.name);
                yield break;
            }

            if (!SubmitCommandBuffer(rawImage))
            {
                yield break;
            }

            // Culls the image itself so it is not drawn while the screen is captured.
            rawImage.canvasRenderer.cull = true;
            // Two frames give the camera time to render and run the buffer's copy into temp.
            yield return null;
            yield return null;

            if (cacheCamera != null)
            {
                var div = 1 << scale;
                BulrMat.SetFloat("_BlurIntensity",blurIntensity);

                // Example: 1920x1080 with scale 2 gives div 4, so pass 1 writes a 480x270 texture,
                // which pass 0 then draws into the 960x540 BulrTex.
                var downsampled = RenderTexture.GetTemporary(cacheCamera.pixelWidth / div, cacheCamera.pixelHeight / div, 0);
                Graphics.Blit(Temp,downsampled,BulrMat,1);
                // Must come after the first Blit: it releases temp, and reading Temp afterwards
                // would allocate a new texture without the captured image.
                DestoryCommandBuffer();
                Graphics.Blit(downsampled,BulrTex,BulrMat,0);
                // The intermediate texture is needed only between the two passes.
                RenderTexture.ReleaseTemporary(downsampled);
                rawImage.texture = BulrTex;
            }

            // Shows the image again and clears the handle so Clear has nothing to stop.
            rawImage.canvasRenderer.cull = false;
            coroutine = null;
        }
    }
}
