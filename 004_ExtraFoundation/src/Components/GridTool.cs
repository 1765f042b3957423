/*
 * Lays out a grid of child transforms across an orthographic camera's view and, on request, hangs
 * a sphere under each one. The camera is set up first, then cell centres and origins are computed
 * in viewport space, turned into world points, and used to place, reuse, create or destroy
 * children. Order matters: positions depend on the camera settings, and the children depend on the
 * computed positions. Update repeats the layout while editing, while the context menu action also
 * rebuilds the spheres.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ExtraFoundation.Components
{
    [ExecuteInEditMode]
    [RequireComponent (typeof (Camera))]
    [AddComponentMenu ("MelvaLio/Extra/Grid Tool")]
    public class GridTool : MonoBehaviour
    {
        /// <summary>
        /// Only the ratio of its two parts is used, as the camera's aspect.
        /// </summary>
        [SerializeField]
        Vector2 childSize = Vector2.one;

        [SerializeField]
        int widthNum = 3;

        [SerializeField]
        int hightNum = 3;

        [SerializeField]
        List<Vector3> localPosition = new List<Vector3> ();

        [SerializeField]
        List<Vector2> uvs = new List<Vector2> ();

        [SerializeField]
        GameObject obj;

        List<Vector3> pos = new List<Vector3> ();
        List<Vector2> viewPos = new List<Vector2> ();
        Camera attachCamera = null;
        Queue<Transform> children = new Queue<Transform> ();

        [ContextMenu ("Produce")]
        void OnProduce ()
        {
            SetCamera ();
            ComputeUvsPositiion ();
            ComputePositiion ();
            SetChildPosition ();
            CreateAttachObject ();
        }

        void SetCamera ()
        {
            attachCamera = GetComponent<Camera> ();
            attachCamera.orthographic = true;
            // For example, a childSize of (2, 1) gives an aspect of 2, so each cell is twice as
            // wide as it is tall.
            attachCamera.aspect = childSize.x / childSize.y;
            attachCamera.nearClipPlane = 0;
            attachCamera.farClipPlane = 20;
        }

        /// <summary>
        /// Example with widthNum 3 and hightNum 2: cells are 1/3 by 1/2 and the offset is (1/6,
        /// 1/4). For i=1, j=2 the uv is (2/3, 1/2) and the view position is (5/6, 3/4). Rows fill
        /// from bottom to top, so the index is i*widthNum + j.
        /// </summary>
        void ComputeUvsPositiion ()
        {
            viewPos.Clear ();
            uvs.Clear ();
            float uvsWidth = 1f / widthNum;
            float uvsHeight = 1f / hightNum;
            Vector2 offset = new Vector2 (uvsWidth * 0.5f, uvsHeight * 0.5f);
            for (int i = 0; i < hightNum; i++)
            {
                for (int j = 0; j < widthNum; j++)
                {
                    Vector2 v2 = new Vector2 (uvsWidth * j, i * uvsHeight);
                    viewPos.Add (v2 + offset);
                    uvs.Add (v2);
                }
            }
        }

        void ComputePositiion ()
        {
            pos.Clear ();
            localPosition.Clear ();
            for (int i = 0, n = viewPos.Count; i < n; i++)
            {
                // The Vector2 converts with z = 0, so each point lies at zero distance from the
                // camera, in its own plane.
                Vector3 v3 = attachCamera.ViewportToWorldPoint (viewPos[i]);
                pos.Add (v3);
                // Stores the same points relative to this transform.
                localPosition.Add (transform.InverseTransformPoint (v3));
            }
        }

        void SetChildPosition ()
        {
            children.Clear ();
            // Existing children are queued before any reparenting, so children created below are
            // not queued and reused.
            for (int i = 0, n = transform.childCount; i < n; i++)
            {
                children.Enqueue (transform.GetChild (i));
            }
            for (int i = 0, n = pos.Count; i < n; i++)
            {
                Transform child = null;
                if (children.Count > 0)
                {
                    child = children.Dequeue ();
                } else
                {
                    GameObject o = new GameObject (i.ToString ());
                    child = o.transform;
                }
                child.gameObject.name = i.ToString ();
                // The position is set before parenting, and parenting keeps the world position.
                child.position = pos[i];
                child.parent = transform;
            }
            while (children.Count > 0)
            {
                Transform child = children.Dequeue ();
                // DestroyImmediate is used outside play mode, because Destroy cannot run in edit
                // mode.
                if (Application.isPlaying)
                {
                    Destroy (child.gameObject);
                } else
                {
                    DestroyImmediate (child.gameObject);
                }
            }
        }

        void CreateAttachObject ()
        {
            List<Transform> trans = new List<Transform> ();
            // Each child is looked up by its index name, which SetChildPosition gave it.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.FindChild (i.ToString ());
                // The results include the child itself, which is skipped so that only what lies
                // beneath it is destroyed.
                child.GetComponentsInChildren<Transform> (true, trans);
                for (int j = 0; j < trans.Count; j++)
                {
                    if (trans[j] == child) continue;
                    if (Application.isPlaying)
                    {
                        Destroy (trans[j].gameObject);
                    } else
                    {
                        DestroyImmediate (trans[j].gameObject);
                    }
                }
                GameObject obj = CreateObject ();
                obj.transform.parent = child;
                Vector3 center = obj.GetComponentInChildren<Renderer> ().bounds.center;
                // The sphere's local offset is the negated world-space centre of its renderer
                // bounds.
                obj.transform.localPosition = -center;
            }
        }

        GameObject CreateObject ()
        {
            // Makes a sphere with no collider and a fresh unlit texture material.
            GameObject o = GameObject.CreatePrimitive (PrimitiveType.Sphere);
            var component = o.GetComponent<SphereCollider> ();
            if (Application.isPlaying)
            {
                Destroy (component);
            } else
            {
                DestroyImmediate (component);
            }
            // A material of its own: the primitive's shared one is the engine's default material.
            o.GetComponent<Renderer> ().sharedMaterial = new Material (Shader.Find ("Unlit/Texture"));
            return o;
        }

        void Update ()
        {
            // Only runs outside play mode. It keeps the layout up to date as fields change, but it
            // does not rebuild the spheres.
            if (Application.isPlaying)
            {
                return;
            }
            SetCamera ();
            ComputeUvsPositiion ();
            ComputePositiion ();
            SetChildPosition ();
        }
    }
}
