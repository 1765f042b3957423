// Stand-in for the Unity engine's Graphic, MaskableGraphic, BaseMeshEffect and the mesh, material, clipping and raycast
// interfaces (UnityEngine.UI). A dirty graphic is rebuilt once per frame, before the cameras render, as the engine's
// canvas update does: OnPopulateMesh fills a VertexHelper, every IMeshModifier on the object changes it, and the result
// goes to the CanvasRenderer as a Mesh; the material passes through every IMaterialModifier. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    public interface IMaterialModifier
    {
        Material GetModifiedMaterial(Material baseMaterial);
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    /// <summary>Something that a RectMask2D clips.</summary>
    public interface IClippable
    {
        GameObject gameObject { get; }

        RectTransform rectTransform { get; }

        void RecalculateClipping();

        void Cull(Rect clipRect, bool validRect);

        void SetClipRect(Rect value, bool validRect);
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract partial class Graphic : UIBehaviour
    {
        [SerializeField]
        protected Material m_Material;

        [SerializeField]
        private Color m_Color = Color.white;

        [SerializeField]
        private bool m_RaycastTarget = true;

        private bool verticesDirty;
        private bool materialDirty;

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color != value)
                {
                    m_Color = value;
                    SetVerticesDirty();
                }
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The nearest Canvas among the object and its parents.</summary>
        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        public CanvasRenderer canvasRenderer
        {
            get { return GetComponent<CanvasRenderer>(); }
        }

        public virtual Material defaultMaterial
        {
            get { return Canvas.GetDefaultCanvasMaterial(); }
        }

        /// <summary>The material after every IMaterialModifier on the object.</summary>
        public virtual Material materialForRendering
        {
            get
            {
                Material result = m_Material != null ? m_Material : defaultMaterial;
                foreach (IMaterialModifier modifier in GetComponents<IMaterialModifier>())
                {
                    result = modifier.GetModifiedMaterial(result);
                }

                return result;
            }
        }

        public virtual Texture mainTexture
        {
            get { return Texture2D.whiteTexture; }
        }

        /// <summary>Only held: the mesh is always built through a VertexHelper here.</summary>
        protected bool useLegacyMeshGeneration { get; set; }

        /// <summary>The mesh that a rebuild fills; one per graphic here (the engine shares one and copies it).</summary>
        protected Mesh workerMesh { get; } = new Mesh();

        public virtual void SetAllDirty()
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetVerticesDirty()
        {
            verticesDirty = true;
            CanvasUpdateRegistry.Register(this);
        }

        public virtual void SetMaterialDirty()
        {
            materialDirty = true;
            CanvasUpdateRegistry.Register(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetAllDirty();
        }

        protected override void OnRectTransformDimensionsChange()
        {
            SetVerticesDirty();
        }

        protected override void OnValidate()
        {
            base.OnValidate();
            SetAllDirty();
        }

        /// <summary>The rectangle as one quad in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            AddQuad(vh, new Rect(0f, 0f, 1f, 1f));
        }

        /// <summary>Four corners (bottom left, top left, top right, bottom right) and two triangles.</summary>
        internal void AddQuad(VertexHelper vh, Rect uv)
        {
            Rect r = rectTransform.rect;
            vh.Clear();
            vh.AddVert(new Vector3(r.x, r.y), color, new Vector2(uv.x, uv.y));
            vh.AddVert(new Vector3(r.x, r.y + r.height), color, new Vector2(uv.x, uv.y + uv.height));
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height), color, new Vector2(uv.x + uv.width, uv.y + uv.height));
            vh.AddVert(new Vector3(r.x + r.width, r.y), color, new Vector2(uv.x + uv.width, uv.y));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        /// <summary>The canvas update's work for this graphic: the mesh and then the material, where dirty.</summary>
        internal void Rebuild()
        {
            if (verticesDirty)
            {
                verticesDirty = false;
                VertexHelper vh = new VertexHelper();
                OnPopulateMesh(vh);
                foreach (IMeshModifier modifier in GetComponents<IMeshModifier>())
                {
                    modifier.ModifyMesh(vh);
                }

                vh.FillMesh(workerMesh);
                canvasRenderer.SetMesh(workerMesh);
            }

            if (materialDirty)
            {
                materialDirty = false;
                canvasRenderer.SetMaterial(materialForRendering, 0);
            }
        }
    }

    /// <summary>A Graphic that the nearest RectMask2D clips, and culls when it lies outside the mask.</summary>
    public abstract partial class MaskableGraphic : Graphic, IClippable
    {
        private RectMask2D parentMask;

        public virtual void RecalculateClipping()
        {
            RectMask2D mask = IsActive() ? MaskUtilities.GetRectMaskForClippable(this) : null;
            if (parentMask != null && mask != parentMask)
            {
                parentMask.RemoveClippable(this);
            }

            if (mask != null)
            {
                mask.AddClippable(this);
            }

            parentMask = mask;
        }

        public virtual void Cull(Rect clipRect, bool validRect)
        {
            Rect own = MaskUtilities.CanvasRect(rectTransform);
            canvasRenderer.cull = !validRect || own.x > clipRect.x + clipRect.width || own.x + own.width < clipRect.x
                || own.y > clipRect.y + clipRect.height || own.y + own.height < clipRect.y;
        }

        public virtual void SetClipRect(Rect value, bool validRect)
        {
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            RecalculateClipping();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            RecalculateClipping();
        }

        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            RecalculateClipping();
        }
    }

    /// <summary>A component that changes the mesh of the Graphic on its object.</summary>
    public abstract partial class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic
        {
            get { return GetComponent<Graphic>(); }
        }

        public abstract void ModifyMesh(VertexHelper vh);

        protected override void OnEnable()
        {
            base.OnEnable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (graphic != null)
            {
                graphic.SetVerticesDirty();
            }
        }
    }

    /// <summary>The engine's canvas update: clipping, then the rebuild of dirty graphics, once a frame.</summary>
    internal static class CanvasUpdateRegistry
    {
        private static readonly List<Graphic> dirty = new List<Graphic>();
        internal static readonly List<RectMask2D> clippers = new List<RectMask2D>();

        internal static void Register(Graphic graphic)
        {
            if (!dirty.Contains(graphic))
            {
                dirty.Add(graphic);
            }
        }

        internal static void PerformUpdate()
        {
            clippers.RemoveAll(c => c == null);
            foreach (RectMask2D clipper in clippers.ToArray())
            {
                if (clipper.IsActive())
                {
                    clipper.PerformClipping();
                }
            }

            Graphic[] graphics = dirty.ToArray();
            dirty.Clear();
            foreach (Graphic graphic in graphics)
            {
                if (graphic != null && graphic.IsActive())
                {
                    graphic.Rebuild();
                }
            }
        }
    }
}

namespace UnityEngine
{
    public partial class Canvas
    {
        /// <summary>Stand-in only: the player loop's call, after LateUpdate and before the cameras render.</summary>
        internal static void SendWillRenderCanvases()
        {
            UI.CanvasUpdateRegistry.PerformUpdate();
        }
    }

    public partial class CanvasRenderer
    {
        public void SetMaterial(Material material, int index)
        {
        }
    }
}
