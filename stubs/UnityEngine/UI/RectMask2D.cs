// Stand-in for the Unity engine's RectMask2D and MaskUtilities (UnityEngine.UI). A mask keeps the clippables under it
// and, once a frame in the canvas update, gives each its rectangle (in the root canvas's space) to clip and cull by.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class RectMask2D : UIBehaviour
    {
        private readonly HashSet<IClippable> m_ClipTargets = new HashSet<IClippable>();

        public void AddClippable(IClippable clippable)
        {
            if (clippable != null)
            {
                m_ClipTargets.Add(clippable);
            }
        }

        /// <summary>The clippable is told it is no longer clipped.</summary>
        public void RemoveClippable(IClippable clippable)
        {
            if (clippable != null && m_ClipTargets.Remove(clippable))
            {
                clippable.SetClipRect(new Rect(), false);
            }
        }

        public virtual void PerformClipping()
        {
            Rect clip = MaskUtilities.CanvasRect(transform as RectTransform);
            foreach (IClippable target in new List<IClippable>(m_ClipTargets))
            {
                target.SetClipRect(clip, true);
                target.Cull(clip, true);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            CanvasUpdateRegistry.clippers.Add(this);
            Notify();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            CanvasUpdateRegistry.clippers.Remove(this);
            Notify();
        }

        /// <summary>The clippables below look for their mask again.</summary>
        private void Notify()
        {
            foreach (IClippable clippable in GetComponentsInChildren<IClippable>())
            {
                clippable.RecalculateClipping();
            }
        }
    }

    public static partial class MaskUtilities
    {
        /// <summary>The nearest active RectMask2D on the clippable's object or its parents.</summary>
        public static RectMask2D GetRectMaskForClippable(IClippable clippable)
        {
            for (Transform t = clippable.gameObject.transform; t != null; t = t.parent)
            {
                RectMask2D mask = t.GetComponent<RectMask2D>();
                if (mask != null && mask.IsActive())
                {
                    return mask;
                }
            }

            return null;
        }

        /// <summary>Stand-in only: a rectangle's bounds in the root canvas's space (world space without a canvas).</summary>
        internal static Rect CanvasRect(RectTransform rectTransform)
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
            Bounds bounds = GeometryUtility.CalculateBounds(corners, canvas != null ? canvas.rootCanvas.transform.worldToLocalMatrix : Matrix4x4.identity);
            return new Rect(bounds.min, bounds.size);
        }
    }
}
