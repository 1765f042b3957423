// Stand-in for the Unity engine's Camera (UnityEngine): holds what is set on it, maps points with a simple
// perspective or orthographic model of its transform, and on Render calls the camera messages of the scripts;
// nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2
    }

    public partial class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);

        public static CameraCallback onPreCull;

        private readonly Dictionary<CameraEvent, List<CommandBuffer>> commandBuffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        private float? aspectSet;
        private Matrix4x4? projectionSet;
        private Matrix4x4? worldToCameraSet;
        private bool rendering;

        /// <summary>The camera being rendered, while Render runs.</summary>
        public static Camera current { get; private set; }

        /// <summary>The first enabled camera tagged "MainCamera", else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera[] cameras = allCameras;
                // Unlike Unity, which gives null when no enabled camera is tagged "MainCamera",
                // this stub falls back to the first enabled camera, which is the one with the
                // lowest depth because allCameras is sorted by depth.
                return cameras.FirstOrDefault(c => c.CompareTag("MainCamera")) ?? cameras.FirstOrDefault();
            }
        }

        /// <summary>The enabled cameras, by depth.</summary>
        public static Camera[] allCameras
        {
            get { return ((Camera[])FindObjectsOfType(typeof(Camera))).Where(c => c.isActiveAndEnabled).OrderBy(c => c.depth).ToArray(); }
        }

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        public float orthographicSize { get; set; } = 5f;

        public float depth { get; set; }

        public int cullingMask { get; set; } = -1;

        public float[] layerCullDistances { get; set; } = new float[32];

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        public DepthTextureMode depthTextureMode { get; set; }

        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public RenderTexture targetTexture { get; set; }

        public int pixelWidth
        {
            get { return (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width)); }
        }

        public int pixelHeight
        {
            get { return (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height)); }
        }

        /// <summary>Width over height of the view unless set.</summary>
        public float aspect
        {
            get { return aspectSet ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { aspectSet = value; }
        }

        /// <summary>From the camera's settings unless set.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (projectionSet.HasValue)
                {
                    return projectionSet.Value;
                }

                Matrix4x4 m = Matrix4x4.identity;
                float n = nearClipPlane, f = farClipPlane;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                }
                else
                {
                    float cot = 1f / (float)Math.Tan(fieldOfView * Math.PI / 360.0);
                    m.m00 = cot / aspect;
                    m.m11 = cot;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                    m.m33 = 0f;
                }

                return m;
            }
            set
            {
                projectionSet = value;
            }
        }

        /// <summary>The transform's world-to-local with z flipped (the camera looks down -z) unless set.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get { return worldToCameraSet ?? Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1f, 1f, -1f)) * transform.worldToLocalMatrix; }
            set { worldToCameraSet = value; }
        }

        public void ResetWorldToCameraMatrix()
        {
            worldToCameraSet = null;
        }

        /// <summary>The stand-in does not clip: the projection is returned unchanged.</summary>
        public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane)
        {
            return projectionMatrix;
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!commandBuffers.TryGetValue(evt, out list))
            {
                commandBuffers[evt] = list = new List<CommandBuffer>();
            }

            // The buffers are only stored here for GetCommandBuffers to read back. Render never
            // runs them at their CameraEvent, unlike Unity, which executes a camera's command
            // buffers during its rendering.
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (commandBuffers.TryGetValue(evt, out list))
            {
                list.Remove(buffer);
            }
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            List<CommandBuffer> list;
            return commandBuffers.TryGetValue(evt, out list) ? list.ToArray() : new CommandBuffer[0];
        }

        /// <summary>Takes the other camera's settings, its place and its layer.</summary>
        public void CopyFrom(Camera other)
        {
            fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane;
            farClipPlane = other.farClipPlane;
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            depth = other.depth;
            cullingMask = other.cullingMask;
            layerCullDistances = (float[])other.layerCullDistances.Clone();
            clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor;
            depthTextureMode = other.depthTextureMode;
            rect = other.rect;
            targetTexture = other.targetTexture;
            aspectSet = other.aspectSet;
            projectionSet = other.projectionSet;
            worldToCameraSet = other.worldToCameraSet;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>x, y in 0..1 across the view, z the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize(position.z);
            Vector3 local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(local.z);
            return new Vector3(local.x / (2f * half.x) + 0.5f, local.y / (2f * half.y) + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewport(position));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 viewport = ScreenToViewport(position);
            viewport.z = nearClipPlane;
            Vector3 origin = ViewportToWorldPoint(viewport);
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        private Vector3 ScreenToViewport(Vector3 position)
        {
            float width = targetTexture != null ? targetTexture.width : Screen.width;
            float height = targetTexture != null ? targetTexture.height : Screen.height;
            return new Vector3((position.x - rect.x * width) / pixelWidth, (position.y - rect.y * height) / pixelHeight, position.z);
        }

        /// <summary>Half the width and height of the view at the distance.</summary>
        private Vector2 HalfSize(float distance)
        {
            float halfHeight = orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        /// <summary>
        /// Calls onPreCull and the camera messages of the enabled scripts: OnPreCull, OnWillRenderObject on the objects
        /// with an enabled Renderer on a layer the camera sees, OnPreRender, OnPostRender, then OnRenderImage chained
        /// through temporaries into the target texture.
        /// </summary>
        public void Render()
        {
            if (rendering)
            {
                return;
            }

            Camera previous = current;
            rendering = true;
            current = this;
            try
            {
                if (onPreCull != null)
                {
                    onPreCull(this);
                }

                SendToScripts(gameObject, "OnPreCull");
                foreach (Renderer r in FindObjectsOfType(typeof(Renderer)))
                {
                    // Unlike Unity, which sends OnWillRenderObject only to objects that survive
                    // culling, this stub sends it to every enabled Renderer whose layer bit is set
                    // in cullingMask. It does no frustum test and ignores layerCullDistances and
                    // farClipPlane.
                    if (r.enabled && (cullingMask & (1 << r.gameObject.layer)) != 0)
                    {
                        SendToScripts(r.gameObject, "OnWillRenderObject");
                    }
                }

                SendToScripts(gameObject, "OnPreRender");
                SendToScripts(gameObject, "OnPostRender");
                List<MonoBehaviour> effects = gameObject.GetComponents<MonoBehaviour>()
                    .Where(b => b.isActiveAndEnabled && EngineLoop.FindMethod(b.GetType(), "OnRenderImage", 2) != null).ToList();
                RenderTexture source = effects.Count > 0 ? RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24) : null;
                for (int i = 0; i < effects.Count; i++)
                {
                    RenderTexture dest = i == effects.Count - 1 ? targetTexture : RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24);
                    Call(effects[i], "OnRenderImage", source, dest);
                    RenderTexture.ReleaseTemporary(source);
                    source = dest;
                }
            }
            finally
            {
                current = previous;
                rendering = false;
            }
        }

        private static void SendToScripts(GameObject target, string message)
        {
            foreach (MonoBehaviour b in target.GetComponents<MonoBehaviour>())
            {
                if (b.isActiveAndEnabled)
                {
                    Call(b, message);
                }
            }
        }

        private static void Call(MonoBehaviour target, string message, params object[] args)
        {
            MethodInfo method = EngineLoop.FindMethod(target.GetType(), message, args.Length);
            if (method == null)
            {
                return;
            }

            try
            {
                method.Invoke(target, args.Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                EngineLoop.Report(e.InnerException);
            }
        }
    }
}
