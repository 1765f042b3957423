// Stand-in for the Unity engine's RectTransform (UnityEngine): a Transform with a rectangle. Its size comes from
// sizeDelta and the anchors' share of the parent's rectangle, its rect from the size and the pivot, and the anchored
// position is the pivot's offset from the anchor point, kept in the Transform's local position.

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        private Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        private Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        private Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        private Vector2 sizeDeltaValue = new Vector2(100f, 100f);

        public Vector2 anchorMin
        {
            get { return anchorMinValue; }
            set { Change(ref anchorMinValue, value); }
        }

        public Vector2 anchorMax
        {
            get { return anchorMaxValue; }
            set { Change(ref anchorMaxValue, value); }
        }

        public Vector2 pivot
        {
            get { return pivotValue; }
            set { Change(ref pivotValue, value); }
        }

        public Vector2 sizeDelta
        {
            get { return sizeDeltaValue; }
            set { Change(ref sizeDeltaValue, value); }
        }

        public Vector2 anchoredPosition
        {
            get { return (Vector2)localPosition - AnchorPoint(); }
            set
            {
                Vector2 point = AnchorPoint() + value;
                localPosition = new Vector3(point.x, point.y, localPosition.z);
            }
        }

        /// <summary>The rectangle in local space: its origin is the pivot.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = sizeDeltaValue + Scale(anchorMaxValue - anchorMinValue, ParentRect().size);
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The corners in world space: bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        private Rect ParentRect()
        {
            RectTransform parentRect = parent as RectTransform;
            return parentRect != null ? parentRect.rect : new Rect();
        }

        /// <summary>Where the anchors put the pivot in the parent's space when the anchored position is zero.</summary>
        private Vector2 AnchorPoint()
        {
            Rect p = ParentRect();
            Vector2 anchor = anchorMinValue + Scale(anchorMaxValue - anchorMinValue, pivotValue);
            return p.position + Scale(p.size, anchor);
        }

        private static Vector2 Scale(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }

        /// <summary>Sets a value of the rectangle, keeps the anchored position and tells the object's scripts.</summary>
        private void Change(ref Vector2 field, Vector2 value)
        {
            Vector2 anchored = anchoredPosition;
            field = value;
            anchoredPosition = anchored;
            if (gameObject != null && gameObject.activeInHierarchy)
            {
                EngineLoop.SendMessage(gameObject, "OnRectTransformDimensionsChange", null);
            }
        }
    }
}
