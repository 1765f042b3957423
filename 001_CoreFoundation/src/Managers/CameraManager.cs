/*
 * Wraps a Unity camera to run an optional controller, a chain of image effects sorted by priority,
 * and optional rendering into a scaled render texture. Awake runs Prepare and then Initialize,
 * either at once when the App singleton exists or later from one-shot App.Preparing and
 * App.Initializing handlers. Prepare attaches a hidden ImageEffectProcessor and may claim the
 * static main slot, and Initialize builds effects from serialized mappers into that processor's
 * list. Each frame after App.IsInitialized, Update and LateUpdate drive the controller, and
 * LateUpdate enables the processor only while an effect is valid, then swaps the camera's target
 * texture and reports the change through TargetChange.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using CoreFoundation;

namespace CoreFoundation.Managers
{
    [AddComponentMenu("MelvaLio/Camera Manager")]
    [RequireComponent(typeof(Camera))]
    public sealed class CameraManager : MonoBehaviour
    {
        //==============================================
        // UI Main Camera singleton.(return null if not set)
        //==============================================

        public static CameraManager Main
        {
            get
            {
                return mainCameraManager;
            }
        }

        /// <summary>
        /// Prefers the camera of the manager that claimed the main slot. When no manager has
        /// claimed it, this falls back to Camera.main, which can itself be null.
        /// </summary>
        public static Camera MainCamera
        {
            get
            {
                if (mainCameraManager != null)
                {
                    return mainCameraManager.Camera;
                }

                return Camera.main;
            }
        }

        //==============================================
        // Property && Indexer
        //==============================================

        public Camera Camera
        {
            get
            {
                return this.unityCamera;
            }
        }

        /// <summary>
        /// Setting a controller also points its Manager back to this instance, so the two stay
        /// linked. Setting null only clears this side and leaves the previous controller's Manager
        /// as it was.
        /// </summary>
        public CameraController Controller
        {
            get
            {
                return this.cameraController;
            }

            set
            {
                this.cameraController = value;

                if (this.cameraController != null)
                {
                    this.cameraController.Manager = this;
                }
            }
        }

        /// <summary>
        /// Read in OnPreRender to turn GL wireframe on for this camera's render only; OnPostRender
        /// unconditionally turns it back off.
        /// </summary>
        public bool WireFrame
        {
            get;
            set;
        }

        /// <summary>
        /// Invoked from LateUpdate with the new target texture each time it changes. The argument
        /// is null when rendering switches back to the screen.
        /// </summary>
        public Action<RenderTexture> TargetChange
        {
            get;
            set;
        }

        //==============================================
        // Public Method
        //==============================================

        public void SetRenderSetting(bool isRenderTex, float scale)
        {
            // Only stores the settings. LateUpdate creates, resizes or drops the render texture on
            // its next run, while ScreenPointToRay uses the new scale immediately.
            this.isRenderTex = isRenderTex;
            this.scale = scale;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            // Maps screen pixels into render-texture pixels while keeping the depth; at scale 0.5
            // the point (800, 600, 10) becomes (400, 300, 10). On screen the point is used as is.
            Vector3 finalPosition = this.isRenderTex ? position * scale : position;
            finalPosition.z = position.z;

            return this.unityCamera.ScreenPointToRay(finalPosition);
        }

        /// <summary>
        /// Initializes and appends the effect once; an effect already in the list is ignored, so
        /// DoInitialize is not repeated. Its position in the chain comes from the processor's
        /// per-frame priority sort, not from the order of insertion.
        /// </summary>
        public void AddImageEffect(ImageEffect imageEffect)
        {
            if (!this.processor.ImageEffectList.Contains(imageEffect))
            {
                imageEffect.DoInitialize();

                this.processor.ImageEffectList.Add(imageEffect);
            }
        }

        /// <summary>
        /// Looks up the first effect with this name. When none matches, the lookup yields null and
        /// the overload returns false.
        /// </summary>
        public bool RemoveImageEffect(string name)
        {
            return this.RemoveImageEffect(this.GetImageEffect(name));
        }

        /// <summary>
        /// DoShutdown runs only when the effect was actually in the list, so removing the same
        /// effect twice shuts it down once.
        /// </summary>
        public bool RemoveImageEffect(ImageEffect imageEffect)
        {
            if (imageEffect == null)
            {
                return false;
            }

            if (this.processor.ImageEffectList.Remove(imageEffect))
            {
                imageEffect.DoShutdown();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search by Name. With duplicate names, the effect that comes first in the current
        /// priority order is returned.
        /// </summary>
        public ImageEffect GetImageEffect(string name)
        {
            List<ImageEffect> imageEffectList = this.processor.ImageEffectList;

            for (int i = 0; i < imageEffectList.Count; i++)
            {
                ImageEffect imageEffect = imageEffectList[i];

                if (imageEffect.Name == name)
                {
                    return imageEffect;
                }
            }

            return null;
        }

        //==============================================
        // Unity Status
        //==============================================

        private void Awake()
        {
            // Initialize fills the processor that Prepare creates, so Prepare has to run first, as
            // the else branch does directly. Each handler unsubscribes itself before running, so
            // each step happens once.
            if (Singleton<App>.Instance == null)
            {
                // Declared as null first so the lambda can refer to itself when it unsubscribes.
                Action<Whether> preparingCallback = null;
                preparingCallback = (Whether result) =>
                {
                    App.Preparing -= preparingCallback;

                    this.Prepare();
                };

                App.Preparing += preparingCallback;

                Action<Whether> initializingCallback = null;
                initializingCallback = (Whether result) =>
                {
                    App.Initializing -= initializingCallback;

                    this.Initialize();
                };

                App.Initializing += initializingCallback;
            }
            else
            {
                this.Prepare();
                this.Initialize();
            }
        }

        private void OnDestroy()
        {
            if (this.renderTexture != null)
            {
                // The texture from GetTemporary in LateUpdate is handed back to the pool.
                RenderTexture.ReleaseTemporary(this.renderTexture);
            }

            // The processor is still null if Prepare never ran, for example when the object is
            // destroyed before App.Preparing is raised.
            if (processor == null)
            {
                return;
            }

            List<ImageEffect> imageEffectList = this.processor.ImageEffectList;

            if (imageEffectList != null)
            {
                for (int i = 0; i < imageEffectList.Count; i++)
                {
                    // Every effect still in the list is shut down together with the camera.
                    // Effects removed earlier were already shut down by RemoveImageEffect.
                    imageEffectList[i].DoShutdown();
                }
            }
        }

        private void Update()
        {
            // No controller or effect work happens until App.IsInitialized is true; the
            // processor's callbacks check the same flag.
            if (!App.IsInitialized)
            {
                return;
            }

            if (this.Controller != null && this.Controller.IsEnabled)
            {
                this.Controller.OnUpdating();
            }
        }

        private void LateUpdate()
        {
            if (!App.IsInitialized)
            {
                return;
            }

            if (this.Controller != null && this.Controller.IsEnabled)
            {
                this.Controller.OnLateUpdating();
            }

            if (this.processor != null)
            {
                // Counts effects that are enabled and report valid after their update. The
                // processor component stays enabled only when the count is above zero, so with no
                // usable effect Unity does not call its OnRenderImage chain.
                int validCount = 0;

                List<ImageEffect> imageEffectList = this.processor.ImageEffectList;

                for (int i = 0; i < imageEffectList.Count; i++)
                {
                    ImageEffect imageEffect = imageEffectList[i];

                    if (imageEffect == null || !imageEffect.IsEnabled)
                    {
                        continue;
                    }

                    imageEffect.DoUpdating();

                    // Validity is checked after DoUpdating, so an effect's own update can decide
                    // whether it takes part in this frame.
                    if (imageEffect.CheckIsValid())
                    {
                        validCount++;
                    }
                }

                this.processor.enabled = validCount > 0;
            }

            // temp holds the texture the camera targets now and current becomes the wanted target.
            // Comparing the two afterwards detects a change.
            RenderTexture current = this.renderTexture;
            RenderTexture temp = current;

            if (this.isRenderTex)
            {
                // The size follows the screen on every frame. At 1920x1080 and scale 0.5 the
                // texture is 960x540 with a 32-bit depth buffer, and the cast truncates, so a
                // width of 1921 also gives 960.
                int width = (int)(Screen.width * this.scale);
                int height = (int)(Screen.height * this.scale);

                // An existing texture of the right size is kept. A new temporary texture is
                // requested only on first use or after the size changes.
                if (temp == null || temp.width != width || temp.height != height)
                {
                    current = RenderTexture.GetTemporary(width, height, 32);
                }
            }
            else
            {
                // Turning render-to-texture off sets the target to null, so the camera renders to
                // the screen again.
                current = null;
            }

            if (temp != current)
            {
                // The camera is pointed at the new texture before the old one is released.
                // TargetChange is then told of the switch, including a switch to null.
                this.unityCamera.targetTexture = this.renderTexture = current;

                if (temp != null)
                {
                    RenderTexture.ReleaseTemporary(temp);
                }

                if (this.TargetChange != null)
                {
                    this.TargetChange(current);
                }
            }
        }

        private void OnPreRender()
        {
            // GL.wireframe is global state, so it is set only around this camera's render and
            // reset in OnPostRender, which keeps other cameras from drawing in wireframe.
            GL.wireframe = this.WireFrame;
        }

        private void OnPostRender()
        {
            GL.wireframe = false;
        }

        private void Prepare()
        {
            // Creates the processor that Initialize and AddImageEffect add to. It starts disabled
            // until LateUpdate finds a valid effect.
            this.unityCamera = this.GetComponent<Camera>();

            this.processor = this.gameObject.AddComponent<ImageEffectProcessor>();
            this.processor.enabled = false;

            // Only the first camera flagged as main takes the static slot. Any later one logs an
            // error and works as a normal camera.
            if (mainCamera)
            {
                if (mainCameraManager == null)
                {
                    mainCameraManager = this;
                }
                else
                {
                    Log.Error("The main camera already exists.");
                }
            }
        }

        private void Initialize()
        {
            // Builds the object for each serialized mapper. A failed Map is skipped quietly, a
            // null instance logs a warning, and an instance that is not an ImageEffect is dropped
            // without a message. Unlike AddImageEffect, no duplicate check is made here.
            for (int i = 0; i < this.effectMappers.Count; i++)
            {
                ObjectMapper mapper = this.effectMappers[i];

                if (!mapper.Map())
                {
                    continue;
                }

                if (mapper.Instance == null)
                {
                    Log.Warning("Image effect mapper instance failed: " + mapper.ClassName);
                    continue;
                }

                ImageEffect imageEffect = mapper.Instance as ImageEffect;

                if (imageEffect != null)
                {
                    imageEffect.DoInitialize();

                    this.processor.ImageEffectList.Add(imageEffect);
                }
            }
        }

        [SerializeField]
        private bool mainCamera = false;

#pragma warning disable 0414

        /// <summary>
        /// Serialized mapper list that Initialize turns into image effects. It is hidden from the
        /// default inspector and tagged with ImageEffect through MapType.
        /// </summary>
        [SerializeField, HideInInspector, MapType(true, typeof(ImageEffect))]
        private List<ObjectMapper> effectMappers = new List<ObjectMapper>();

#pragma warning restore 0414

        /// <summary>
        /// Shared by all instances. It is set by the first Prepare of a camera whose mainCamera
        /// flag is on.
        /// </summary>
        private static CameraManager mainCameraManager = null;

        private Camera unityCamera = null;
        private CameraController cameraController = null;
        private ImageEffectProcessor processor = null;
        /// <summary>
        /// Temporary texture the camera currently renders into, or null when it renders to the
        /// screen. It is released here when it changes or when the manager is destroyed.
        /// </summary>
        private RenderTexture renderTexture = null;
        private bool isRenderTex = false;
        /// <summary>
        /// Ratio of render-texture size to screen size. ScreenPointToRay also uses it to scale
        /// screen points.
        /// </summary>
        private float scale = 1f;

        /// <summary>
        /// Hidden component added to the camera's GameObject so it receives that camera's render
        /// callbacks. It holds the effect list and runs each stage of the effects.
        /// </summary>
        [AddComponentMenu("")]
        private class ImageEffectProcessor : MonoBehaviour
        {
            public List<ImageEffect> ImageEffectList
            {
                get
                {
                    return this.imageEffectList;
                }
            }

            private void Update()
            {
                if (!App.IsInitialized)
                {
                    return;
                }

                // Re-sorted every frame by ascending Priority, so lower values run first in
                // pre-cull, pre-render and the image chain. List.Sort is not stable, so effects
                // with equal priority may swap places between frames.
                this.imageEffectList.Sort(this.SortByPriority);
            }

            private void OnPreCull()
            {
                if (!App.IsInitialized)
                {
                    return;
                }

                for (int i = 0; i < this.imageEffectList.Count; i++)
                {
                    ImageEffect imageEffect = this.imageEffectList[i];

                    if (!imageEffect.IsEnabled)
                    {
                        continue;
                    }

                    imageEffect.DoPreCull();
                }
            }

            private void OnPreRender()
            {
                if (!App.IsInitialized)
                {
                    return;
                }

                for (int i = 0; i < this.imageEffectList.Count; i++)
                {
                    ImageEffect imageEffect = this.imageEffectList[i];

                    if (!imageEffect.IsEnabled)
                    {
                        continue;
                    }

                    imageEffect.DoPreRender();
                }
            }

            private void OnPostRender()
            {
                if (!App.IsInitialized)
                {
                    return;
                }

                // Walks the list backwards so the post-render hooks unwind in the reverse of
                // pre-render order.
                for (int i = this.imageEffectList.Count - 1; i >= 0; i--)
                {
                    ImageEffect imageEffect = this.imageEffectList[i];

                    if (!imageEffect.IsEnabled)
                    {
                        continue;
                    }

                    imageEffect.DoPostRender();
                }
            }

            private void OnRenderImage(RenderTexture src, RenderTexture dst)
            {
                if (!App.IsInitialized)
                {
                    return;
                }

                // Valid effects are collected first so the last one is known in advance and can
                // write straight to dst.
                this.validList.Clear();

                for (int i = 0; i < this.imageEffectList.Count; i++)
                {
                    ImageEffect imageEffect = this.imageEffectList[i];

                    if (!imageEffect.IsEnabled || !imageEffect.CheckIsValid())
                    {
                        continue;
                    }

                    this.validList.Add(imageEffect);
                }

                // With one valid effect it renders src to dst directly. With three effects A, B
                // and C, A renders src into temporary T1, B renders T1 into T2 and T1 is released,
                // then C renders T2 into dst and T2 is released. src itself is never released
                // here.
                RenderTexture current = src;

                for (int i = 0; i < this.validList.Count; i++)
                {
                    ImageEffect imageEffect = this.validList[i];

                    RenderTexture temp = current;

                    if (i == this.validList.Count - 1)
                    {
                        imageEffect.DoRenderImage(current, dst);
                    }
                    else
                    {
                        // Intermediate textures match src in size, depth and format, so every pass
                        // reads and writes the same kind of texture.
                        current = RenderTexture.GetTemporary(src.width, src.height, src.depth, src.format);

                        imageEffect.DoRenderImage(temp, current);
                    }

                    if (temp != src)
                    {
                        RenderTexture.ReleaseTemporary(temp);
                    }
                }
            }

            private int SortByPriority(ImageEffect a, ImageEffect b)
            {
                // Ascending order: a priority of 1 sorts before 5.
                return a.Priority.CompareTo(b.Priority);
            }

            private List<ImageEffect> imageEffectList = new List<ImageEffect>();
            private List<ImageEffect> validList = new List<ImageEffect>();
        }
    }
}
