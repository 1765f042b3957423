/*
 * Draws a full-size overlay with a rectangular hole and lets pointer events through the hole only.
 * The hole is a rect in this object's local space whose position is its centre. It can be set
 * directly, from world corners, or from a RectTransform that Update keeps following each frame.
 * OnPopulateMesh builds a ring of eight triangles between the outer rect and the hole, and
 * IsRaycastLocationValid rejects hits inside the hole so the UI underneath receives them.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine;
using UnityEngine.UI;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 挖洞方式实现焦点指引
    /// </summary>
    [AddComponentMenu("MelvaLio/Extra/Hollowed Mask")]
    public class UIHollowedMask : MaskableGraphic, ICanvasRaycastFilter
    {
        /// <summary>
        /// When true the mesh is cleared so nothing is drawn; raycast filtering still uses the
        /// hole.
        /// </summary>
        public bool disableGraphic = true;

        /// <summary>
        /// Local-space rect whose position is the centre of the hole, not its corner; the setters
        /// mark the graphic dirty so the mesh is rebuilt.
        /// </summary>
        private Rect hollowedRect = new Rect();

        RectTransform hollowedRectTrans = null;
        Vector3[] lastWorldCorners = null;

        private Vector2 sizeOffset = Vector2.zero;
        private Vector2 positionOffset = Vector2.zero;

        /// <summary>
        /// Set once a RectTransform is followed; Update then calls RefreshData each frame, which
        /// returns at once while no target is held.
        /// </summary>
        bool needUpdate = false;

        public Rect HollowedRect
        {
            get { return hollowedRect; }
            set
            {
                hollowedRect = value;
                SetAllDirty();
            }
        }

        public Vector2 Position
        {
            get { return hollowedRect.position; }
            set
            {
                hollowedRect.position = value;
                SetAllDirty();
            }
        }

        public Vector2 Size
        {
            get { return hollowedRect.size; }
            set
            {
                hollowedRect.size = value;
                SetAllDirty();
            }
        }

        /// <summary>
        /// 使用本地空间指定挖洞位置及大小，默认位置为UIHollowedMask对象的位置
        /// </summary>
        public void FillHollowedByLocalData(Vector2 position, Vector2 size)
        {
            sizeOffset = Vector2.zero;
            positionOffset = Vector2.zero;
            hollowedRectTrans = null;
            HollowedRect = new Rect(position, size);
        }

        /// <summary>
        /// 使用世界空间指定挖洞位置及大小，默认位置为UIHollowedMask对象的位置
        /// </summary>
        public void FillHollowedByWorldCorners(Vector3[] worldCorners, Vector2 sizeOffset, Vector2 positionOffset)
        {
            DoFillHollowedByWorldCorners(worldCorners, sizeOffset, positionOffset, true);
        }

        /// <summary>
        /// 使用指定UI的位置及大小进行挖洞，挖洞位置将会始终与指定的rectTransform保持相同
        /// </summary>
        public void FillHollowedByRectTransform(RectTransform rectTrans, Vector2 sizeOffset, Vector2 positionOffset)
        {
            hollowedRectTrans = rectTrans;
            needUpdate = true;

            Vector3[] worldCorners = new Vector3[4];
            rectTrans.GetWorldCorners(worldCorners);
            DoFillHollowedByWorldCorners(worldCorners, sizeOffset, positionOffset, false);
        }

        public void ClearTarget()
        {
            hollowedRectTrans = null;
            lastWorldCorners = null;
            hollowedRect = new Rect(Vector2.zero, Vector2.zero);
            sizeOffset = Vector2.zero;
            positionOffset = Vector2.zero;
            SetAllDirty();
        }

        public void RefreshData()
        {
            if (hollowedRectTrans == null)
                return;

            Vector3[] worldCorners = new Vector3[4];
            hollowedRectTrans.GetWorldCorners(worldCorners);

            // A new array is built above, so it never equals the stored reference, and the hole is
            // recomputed on every call using the offsets given when the target was set.
            if (worldCorners != lastWorldCorners)
            {
                DoFillHollowedByWorldCorners(worldCorners, sizeOffset, positionOffset, false);
            }
        }

        public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // With no hole, every point counts as a hit on the mask, so events stop here.
            if (hollowedRect.size == Vector2.zero)
            {
                return true;
            }

            // A screen space overlay canvas passes no camera; its world space is the screen's.
            var worldPosition = eventCamera != null ? eventCamera.ScreenToWorldPoint(screenPoint) : (Vector3)screenPoint;
            Vector2 position = transform.InverseTransformPoint(worldPosition);

            // Shifting by half the size turns the centre-based hole into the corner-based test of
            // Rect.Contains: with the hole at (0,0) and size (100,50), local point (30,10) becomes
            // (80,35), which is inside, so false is returned and the event passes through.
            Vector2 min = new Vector2(position.x + hollowedRect.size.x / 2, position.y + hollowedRect.size.y / 2);

            var inside = hollowedRect.Contains(min);

            return !inside;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            if (disableGraphic)
            {
                vh.Clear();
                return;
            }

            // Outer corners of this rect in local space, taken from the pivot; with pivot
            // (0.5,0.5) and size 200×100 they run from (-100,-50) to (100,50).
            var outer = new Vector4(-rectTransform.pivot.x * rectTransform.rect.width, -rectTransform.pivot.y * rectTransform.rect.height,
            (1 - rectTransform.pivot.x) * rectTransform.rect.width, (1 - rectTransform.pivot.y) * rectTransform.rect.height);
            var inner = new Vector4(hollowedRect.position.x - hollowedRect.size.x / 2, hollowedRect.position.y - hollowedRect.size.y / 2,
                hollowedRect.position.x + hollowedRect.size.x * 0.5f, hollowedRect.position.y + hollowedRect.size.y * 0.5f);

            vh.Clear();
            // Vertices 0 to 3 and 4 to 7 are the outer and inner corners in the same order:
            // top-left, bottom-left, bottom-right, top-right.
            vh.AddVert(new Vector2(outer.x, outer.w), color, Vector2.zero);
            vh.AddVert(new Vector2(outer.x, outer.y), color, Vector2.zero);
            vh.AddVert(new Vector2(outer.z, outer.y), color, Vector2.zero);
            vh.AddVert(new Vector2(outer.z, outer.w), color, Vector2.zero);

            vh.AddVert(new Vector2(inner.x, inner.w), color, Vector2.zero);
            vh.AddVert(new Vector2(inner.x, inner.y), color, Vector2.zero);
            vh.AddVert(new Vector2(inner.z, inner.y), color, Vector2.zero);
            vh.AddVert(new Vector2(inner.z, inner.w), color, Vector2.zero);

            // Eight triangles join the outer and inner corners into a ring, leaving the hole
            // itself without geometry.
            vh.AddTriangle(0, 7, 4);
            vh.AddTriangle(0, 4, 5);
            vh.AddTriangle(1, 0, 5);
            vh.AddTriangle(1, 5, 6);
            vh.AddTriangle(2, 1, 6);
            vh.AddTriangle(2, 6, 7);
            vh.AddTriangle(3, 2, 7);
            vh.AddTriangle(3, 7, 0);
        }

        void GetBoundsVertex(Vector3[] worldCorners, out Vector2 topLeft, out Vector2 bottomRight)
        {
            // Axis-aligned bounds of all corners, so a rotated target yields the box around it.
            Vector2 min = worldCorners[0];
            Vector2 max = worldCorners[2];

            for (int i = 0; i < worldCorners.Length; ++i)
            {
                Vector3 cornerInWorld = worldCorners[i];

                min.x = Mathf.Min(min.x, cornerInWorld.x);
                min.y = Mathf.Min(min.y, cornerInWorld.y);
                max.x = Mathf.Max(max.x, cornerInWorld.x);
                max.y = Mathf.Max(max.y, cornerInWorld.y);
            }

            topLeft = new Vector3(min.x, max.y);
            bottomRight = new Vector2(max.x, min.y);
        }

        public void DoFillHollowedByWorldCorners(Vector3[] worldCorners, Vector2 sizeOffset, Vector2 positionOffset, bool clearTarget)
        {
            // The world-corner path passes true, so a followed RectTransform no longer overrides
            // the new hole.
            if (clearTarget)
            {
                hollowedRectTrans = null;
            }

            lastWorldCorners = worldCorners;

            this.sizeOffset = sizeOffset;
            this.positionOffset = positionOffset;

            Vector2 boundsTopLeft = Vector2.zero, boundsBottomRight = Vector2.zero;
            GetBoundsVertex(worldCorners, out boundsTopLeft, out boundsBottomRight);

            boundsTopLeft = transform.InverseTransformPoint(boundsTopLeft);
            boundsBottomRight = transform.InverseTransformPoint(boundsBottomRight);

            // The centre gets positionOffset and the size gets sizeOffset: local corners (-40,20)
            // and (60,-30) with sizeOffset (20,20) give centre (10,-5) and size (120,70).
            var pos = (boundsTopLeft + boundsBottomRight) * 0.5f + positionOffset;
            var size = new Vector2(boundsBottomRight.x - boundsTopLeft.x, boundsTopLeft.y - boundsBottomRight.y) + sizeOffset;

            HollowedRect = new Rect(pos, size);
        }

        protected virtual void Update()
        {
            if (!needUpdate)
                return;

            RefreshData();
        }
    }
}
