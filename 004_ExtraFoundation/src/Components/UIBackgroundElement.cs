#if UNITY_EDITOR || UNITY_EDITOR_64
using UnityEditor;
#endif
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using CoreFoundation;
using CoreFoundation.Helpers;

namespace ExtraFoundation.Components
{
    [AddComponentMenu("MelvaLio/Extra/UI Background Element")]
    [ExecuteInEditMode]
    [RequireComponent(typeof(MaskableGraphic))]
    public class UIBackgroundElement : MonoBehaviour, IMaterialModifier, IMeshModifier, IRenderElement ,IClippable
    {
        [SerializeField]
        private bool enableMask = false;
        private Mesh mesh;
        private MaskableGraphic graphic;
        private static Vector3[] corners = new Vector3[4];
        private Material material;
        private MaterialPropertyBlock properties;
        private bool validRect;
        private Rect clipRect;
        private RectMask2D ParentMask;
        private Vector4 lastClipRect;
        private Vector2 worldSize;

        public RectTransform rectTransform
        {
            get
            {
                if (graphic == null)
                {
                    graphic = GetComponent<MaskableGraphic>();
                }
                return graphic.rectTransform;
            }
        }

        public void RecalculateClipping()
        {
            
            var mask = enableMask && enabled ? MaskUtilities.GetRectMaskForClippable(this) : null;
            if (mask != ParentMask && ParentMask != null)
                ParentMask.RemoveClippable(this);
            if (mask != null)
                mask.AddClippable(this);
            ParentMask = mask;
        }

        public void Cull(Rect clipRect, bool validRect)
        {
            this.validRect = validRect;
            this.clipRect = clipRect;
        }

        public virtual void SetClipRect(Rect value, bool validRect) {
            this.validRect = validRect;
            clipRect = value;
        }
		
        #region private methods
        public void SetRenderData(CommandBuffer buffer)
        {
            if (material == null || graphic == null || graphic.canvasRenderer.cull) return;
            if (validRect && enableMask)
            {
                var root = graphic.canvas.rootCanvas.transform;
                if (root.hasChanged||transform.hasChanged)
                {
                    var matrix = transform.worldToLocalMatrix * root.localToWorldMatrix;
                    Vector2 clipMin = matrix.MultiplyPoint(clipRect.min);
                    Vector2 clipMax = matrix.MultiplyPoint(clipRect.max);
                    lastClipRect = new Vector4(clipMin.x, clipMin.y, clipMax.x, clipMax.y);
                }
                Properties.SetVector("_ClipRect", lastClipRect);
            }
            else
            {
                Vector4 clipRect = new Vector4(float.MinValue, float.MinValue, float.MaxValue, float.MaxValue);
                Properties.SetVector("_ClipRect", clipRect);
            }
            if (transform.hasChanged)
            {
                transform.hasChanged = false;
                rectTransform.GetWorldCorners(corners);
                worldSize = corners[2] - corners[0];
            }
            if (worldSize.x > 1f && worldSize.y > 1f)
            {
                buffer.DrawMesh(mesh, transform.localToWorldMatrix, material, 0, -1, Properties);
            }
        }

        public void ModifyMesh(VertexHelper verts)
        {
            verts.FillMesh(WorkMesh);
            transform.hasChanged = true;
        }

        public void ModifyMesh(Mesh mesh)
        {

        }

        public Material GetModifiedMaterial(Material baseMaterial)
        {
            material = baseMaterial;
            var text = graphic as Text;
            if (text == null)
            {
                Properties.SetTexture("_MainTex", graphic.mainTexture);
            }
            else
            {
                Properties.SetColor("_TextureSampleAdd", new Color(1, 1, 1, 0));
                if (text.font)
                {
                    Properties.SetTexture("_MainTex", text.font.material.mainTexture);
                }
            }
            RecalculateClipping();
            return baseMaterial;
        }

        protected void OnEnable()
        {
            graphic = GetComponent<MaskableGraphic>();

            BackgroundManager.Instance.AddElement(this);
            RecalculateClipping();
        }

        protected void OnDisable()
        {
            BackgroundManager.Instance.RemoveElement(this);
            graphic.canvasRenderer.cull = false;
            RecalculateClipping();
        }

        protected void OnDestroy()
        {
            if (mesh != null)
            {
                UObjectHelper.Destroy(mesh);
            }
        }
        #endregion
		
		#region IClippable
        GameObject IClippable.gameObject { get { return gameObject; } }
        #endregion
        #region properties
        protected Mesh WorkMesh
        {
            get
            {
                if (mesh == null)
                {
                    mesh = new Mesh();
                }

                return mesh;
            }
        }

        public int Index
        {
            get
            {
                if (graphic)
                {
                    int sortingOrder = graphic.canvas.sortingOrder;
                    var meshIndex = graphic.canvasRenderer.absoluteDepth;
                    if (sortingOrder > 0 && meshIndex > 0)
                    {
                        int i = (short)sortingOrder;
                        return i << 16 | meshIndex;
                    }
                    else
                    {
                        return meshIndex > 0 ? meshIndex : sortingOrder;
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        private MaterialPropertyBlock Properties
        {
            get
            {
                if (properties == null)
                {
                    properties = new MaterialPropertyBlock();
                }
                return properties;
            }
        }
        #endregion
    }
}
