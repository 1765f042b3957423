/*
 * Lets ordinary 3D renderers under a UI object be clipped by an enclosing RectMask2D. The
 * component registers itself as an IClippable with the nearest mask whenever it is enabled,
 * disabled, reparented or its canvas hierarchy changes, and it refreshes its list of child
 * renderers each time. When the mask sends its clip rect, the rect's corners are turned from root
 * canvas space into world space. They are written to each renderer's shared material as _ClipRect,
 * with the ENABLE_CLIP_RECT keyword switched on or off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// Runs in edit mode so the mask registration and material settings also apply in the editor.
    /// </summary>
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("MelvaLio/Extra/UIClipable3DObject")]
    public class UIClipable3DObject : UIBehaviour, IClippable
    {
        GameObject IClippable.gameObject { get { return gameObject; } }
        private RectMask2D parentMask = null;

        /// <summary>
        /// Reused as the output buffer of GetComponentsInParent in the canvas lookup.
        /// </summary>
        private List<Canvas> list = new List<Canvas>();
        /// <summary>
        /// Child renderers found by the last refresh; SetClipRect reaches only these, so renderers
        /// added later are missed until the next enable, reparent, hierarchy change or
        /// RecalculateClipping.
        /// </summary>
        private List<Renderer> renders = new List<Renderer>();
        private Canvas cacheCanvas = null;
        private RectTransform rectTrans;
        /// <summary>
        /// rect trans的获取接口
        /// </summary>
        public RectTransform rectTransform
        {
            get
            {
                if (rectTrans == null)
                {
                    rectTrans = GetComponent<RectTransform>();
                }
                return rectTrans;
            }
        }
        /// <summary>
        /// 根据rect queue处理剔除
        /// </summary>
        /// <param name="clipRect"></param>
        /// <param name="validRect"></param>
        public virtual void Cull(Rect clipRect, bool validRect)
        {
        
        }
        /// <summary>
        /// 重新计算剔除
        /// </summary>
        public virtual void RecalculateClipping()
        {
            UpdateChildrenRender();
            UpdateClipParent();
        }
        /// <summary>
        /// set max avability rect block
        /// </summary>
        /// <param name="value"></param>
        /// <param name="validRect"></param>
        public virtual void SetClipRect(Rect value, bool validRect)
        {
            // When validRect is false only the keyword is turned off; the last _ClipRect value
            // stays on the material.
            for(int i = 0; i< renders.Count; ++i)
            {
                // sharedMaterial is edited, so every renderer using the same material asset
                // receives this rect and keyword.
                var mat = renders[i].sharedMaterial;
                if (mat == null) continue;

                if (validRect)
                {
                    // The rect arrives in root canvas space; TransformPoint maps its min and max
                    // to world space, packed as (minX, minY, maxX, maxY).
                    var min = canvas.rootCanvas.transform.TransformPoint(value.min);
                    var max = canvas.rootCanvas.transform.TransformPoint(value.max);
                    var v = new Vector4(min.x, min.y, max.x, max.y);
                    mat.SetVector("_ClipRect", v);
                    mat.EnableKeyword("ENABLE_CLIP_RECT");
                
                }
                else
                {
                    mat.DisableKeyword("ENABLE_CLIP_RECT");
                }
            
            }
        }
        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateChildrenRender();
            UpdateClipParent();
        }
        protected override void OnDisable()
        {
            base.OnDisable();
            UpdateChildrenRender();
            UpdateClipParent();
        }
        protected override void OnTransformParentChanged()
        {
            base.OnTransformParentChanged();
            // A new parent may lie under another canvas, so the cached one is found again.
            cacheCanvas = null;
            UpdateChildrenRender();
            UpdateClipParent();
        }
        protected override void OnCanvasHierarchyChanged()
        {
            base.OnCanvasHierarchyChanged();
            UpdateChildrenRender();
            UpdateClipParent();
        }
        private void UpdateClipParent()
        {
            // While inactive no mask is looked up, so on disable newParent is null and the
            // registration is dropped below.
            var newParent = (IsActive()) ? MaskUtilities.GetRectMaskForClippable(this) : null;
            // The old mask is told to forget this object only when the mask has changed.
            if (newParent != parentMask && parentMask != null)
                parentMask.RemoveClippable(this);
            if (newParent != null)
                newParent.AddClippable(this);
            parentMask = newParent;
        }
        private void UpdateChildrenRender()
        {
            GetComponentsInChildren<Renderer>(renders);
        }
        private Canvas canvas
        {
            get
            {
                // The first Canvas found upward is cached and reused until it becomes null or the
                // parent changes.
                if (cacheCanvas == null)
                {
                    gameObject.GetComponentsInParent<Canvas>(false, list);
                    if (list.Count > 0)
                    {
                        cacheCanvas = list[0];
                    }
                }
                return cacheCanvas;
            }
        }
    }
}
