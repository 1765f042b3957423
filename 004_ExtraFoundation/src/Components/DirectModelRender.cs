/*
 * Places and scales a 3D object so it appears to fill this UI rect. Execute acts when the object,
 * this transform or the isChange flag has changed. It measures the object's mesh bounds in world
 * space, grows them by edge, and projects six of their corner points into root canvas space. From
 * that it takes a scale that fits the larger of the width and height ratios, then scales the
 * object, turns it and pushes it back along this rect's forward. Execute runs from LateUpdate and
 * from the Bounds getter; originalSacle and scale, kept between runs, let a later measurement undo
 * the last applied scale.
 */
using CoreFoundation;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

#region Using Statement

#endregion

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    [AddComponentMenu("MelvaLio/Extra/UI Direct ModelRender")]
    public class DirectModelRender : UIBehaviour
    {
        /// <summary>
        /// Leaves a margin: 0.1 grows the extents by 10%, so the fitted scale is divided by 1.1.
        /// </summary>
        [SerializeField] private float edge = 0f;

        /// <summary>
        /// Extra distance behind the rect; the push-back is the bounds' extent length times (1 + 2
        /// * depthOffset).
        /// </summary>
        [SerializeField] private float depthOffset = 0f;

        [SerializeField] private GameObject obj;
        /// <summary>
        /// When set, its MeshFilter decides the size and its transform the center, in place of
        /// obj's children.
        /// </summary>
        [SerializeField] private GameObject root;

        /// <summary>
        /// Direction, in this rect's local space, that the object's forward is turned toward.
        /// </summary>
        [SerializeField] Vector3 forward = Vector3.forward;

        private bool isChange;

        private Bounds bounds = new Bounds();

        private RectTransform rectTransform;

        /// <summary>
        /// obj's local scale before SetObj multiplied it by scale.
        /// </summary>
        private Vector3 originalSacle;

        private float scale = 1;

        /// <summary>
        /// Static, so the root canvas found by the first instance that looks is used by every
        /// instance.
        /// </summary>
        private static Canvas rootCanvas;

        /// <summary>
        /// Shared buffers filled by GetComponentsInChildren, so no new list is made on each
        /// measurement.
        /// </summary>
        private static List<Renderer> childRenderers = new List<Renderer>();

        private static List<MeshFilter> childFilters = new List<MeshFilter>();

        public Bounds Bounds
        {
            get
            {
                // Reading Bounds can move and scale obj first if a change is pending.
                Execute();
                return bounds;
            }
        }

        public float DepthOffset
        {
            get { return depthOffset; }
            set { depthOffset = value; }
        }

        #region Get Set

        public GameObject Obj
        {
            get { return obj; }
        }

        #endregion

        #region public

        public void SetObject(GameObject obj, Vector3 forward)
        {
            // A null object is ignored and the current one stays.
            if (obj == null)
                return;
            this.obj = obj;
            this.forward = forward;
            isChange = true;
        }

        public void ShutDown()
        {
            // Disabling stops LateUpdate; obj itself is left where it is.
            enabled = false;
            obj = null;
        }

        #endregion

        #region inherit_virutal

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            isChange = true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            isChange = true;
        }

        #endregion

        #region private

        private void UpdateProperty()
        {
            if (rectTransform == null)
            {
                rectTransform = GetComponent<RectTransform>();
            }

            if (rootCanvas == null)
            {
                Canvas canvas = rectTransform.GetComponentInParent<Canvas>();
                if (canvas != null)
                {
                    rootCanvas = canvas.rootCanvas;
                }
            }

            // Until a canvas is found there is nothing to measure against.
            if (rectTransform == null || rootCanvas == null)
            {
                return;
            }

            if (!CalculateBounds2())
                return;

            // Edge is applied to the half-size, before the scale is derived from it.
            bounds.extents *= 1 + edge;
            BoundsConvert();
            SetObj();
        }

        private bool CalculateBounds()
        {
            bounds = new Bounds();
            if (root != null)
            {
                Renderer renderer = root.GetComponent<Renderer>();
                if (renderer == null)
                    return false;
                else
                {
                    bounds = renderer.bounds;
                    return true;
                }
            }

            obj.GetComponentsInChildren(childRenderers);
            for (int i = 0; i < childRenderers.Count; i++)
            {
                if (childRenderers[i].CompareTag("Important"))
                {
                    bounds = childRenderers[i].bounds;
                    return true;
                }
            }

            for (int i = 0; i < childRenderers.Count; i++)
            {
                if (i == 0)
                {
                    bounds = childRenderers[0].bounds;
                }
                else
                {
                    bounds.Encapsulate(childRenderers[i].bounds);
                }
            }

            return true;
        }

        //使用meshfilter来计算大小，这样DirectModelRender对模型大小的变化效果会更灵敏
        private bool CalculateBounds2()
        {
            // Picks the size source in order: root's mesh; else the first active child filter of
            // obj tagged "Important"; else the union of all active child meshes. The size is
            // multiplied by the source transform's lossy scale and the center is set to its
            // position. Returns false when root has no mesh, or when obj has no filter with a
            // mesh.
            bounds = new Bounds();
            bool found = false;
            GameObject flagObj = obj;
            if (root != null)
            {
                MeshFilter filter = root.GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    return false;
                }

                bounds = filter.sharedMesh.bounds;
                flagObj = root;
                found = true;
            }

            // Passing false leaves inactive children out.
            obj.GetComponentsInChildren(false, childFilters);
            // A filter whose mesh is not assigned yet has no size to add.
            childFilters.RemoveAll(filter => filter.sharedMesh == null);

            if (!found)
            {
                for (int i = 0; i < childFilters.Count; i++)
                {
                    if (childFilters[i].CompareTag("Important"))
                    {
                        bounds = childFilters[i].sharedMesh.bounds;
                        flagObj = childFilters[i].gameObject;
                        found = true;
                        break;
                    }
                }
            }

            if (!found)
            {
                for (int i = 0; i < childFilters.Count; i++)
                {
                    if (i == 0)
                    {
                        bounds = childFilters[0].sharedMesh.bounds;
                        found = true;
                    }
                    else
                    {
                        bounds.Encapsulate(childFilters[i].sharedMesh.bounds);
                    }
                }
            }

            if (found)
            {
                //这里用了特殊方法去判断scale是否发生变化，如果是脚本赋值发生的变化要允许修改scale，否则滚回去
                if (originalSacle * scale == obj.transform.localScale)
                {
                    // If obj's scale is still exactly what SetObj left, it is restored first so
                    // the new scale does not build on the old one. A scale that another script has
                    // set differs, and is kept as the new base.
                    obj.transform.localScale = originalSacle;
                }

                Vector3 bs = bounds.size;
                Vector3 bss = flagObj.transform.lossyScale;
                bounds.center = flagObj.transform.position;
                bounds.size = new Vector3(bs.x * bss.x, bs.y * bss.y, bs.z * bss.z);
            }

            return found;
        }

        private static Vector3[] tempPoint = new Vector3[6];

        //坐标转换到屏幕空间
        private void BoundsConvert()
        {
            // Uses six corners of the box: the two opposite ones plus four more, not all eight.
            Vector3 c = bounds.center;
            Vector3 e = bounds.extents;

            tempPoint[0] = c + e;
            tempPoint[1] = c - e;
            tempPoint[2] = c + Vector3.Scale(e, new Vector3(-1, 1, 1));
            tempPoint[3] = c + Vector3.Scale(e, new Vector3(1, -1, 1));
            tempPoint[4] = c + Vector3.Scale(e, new Vector3(-1, -1, 1));
            tempPoint[5] = c + Vector3.Scale(e, new Vector3(1, -1, -1));

            Bounds newBounds = GeometryUtility.CalculateBounds(tempPoint, rootCanvas.transform.worldToLocalMatrix);

            // The panel's real size, taken into root canvas space as well.
            Vector3 size = rectTransform.rect.size;
            // Fit ratio per axis: bounds 200 wide in canvas space against a rect 100 wide, with
            // equal lossy scales, gives 2. With a height ratio of 1, the larger, 2, wins and scale
            // becomes 0.5.
            Vector3 scale = transform.lossyScale;
            Vector3 rootScale = rootCanvas.transform.lossyScale;
            float mx = (newBounds.size.x / (size.x * scale.x / rootScale.x));
            float my = (newBounds.size.y / (size.y * scale.y / rootScale.y));
            float m = Mathf.Max(mx, my);
            this.scale = 1 / m;
        }

        private void SetObj()
        {
            // Stored before scaling, so the next CalculateBounds2 can recognise and undo this
            // change.
            originalSacle = obj.transform.localScale;
            obj.transform.localScale *= scale;

            obj.transform.forward = transform.TransformVector(forward);

            // Example: an extent length of 2 and depthOffset 0.5 put the object 4 units behind the
            // rect, opposite its forward.
            Vector3 offeset = transform.forward * bounds.extents.magnitude * (1 + 2 * depthOffset);

            obj.transform.position = transform.position - offeset;
        }

        private void Execute()
        {
            // An inactive object is neither measured nor moved.
            if (obj != null && obj.activeSelf &&
                (obj.transform.hasChanged || transform.hasChanged || isChange))
            {
                UpdateProperty();
                // SetObj itself changes obj's transform; clearing the flags afterwards keeps that
                // from triggering another run next frame.
                obj.transform.hasChanged = false;
                transform.hasChanged = false;
                isChange = false;
            }
        }

        #endregion

        #region Msg

        private void LateUpdate()
        {
            Execute();
        }

        #endregion
    }
}
