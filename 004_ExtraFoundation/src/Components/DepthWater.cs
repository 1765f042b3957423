/*
 * Bakes, for each vertex of a water mesh, how far below it the physics geometry lies, and stores
 * that in the third component of UV channel 0 for the water shader. CreateMeshAndReplcae copies
 * the remembered original mesh, raycasts down from above each vertex and swaps the result into the
 * MeshFilter. It runs on enable, after inspector edits, and in the editor whenever the transform
 * has moved.
 */
using System.Collections.Generic;
using CoreFoundation;
using CoreFoundation.Helpers;
using UnityEngine;

namespace ExtraFoundation.Components {
    [ExecuteInEditMode]
    [DisallowMultipleComponent]
    [AddComponentMenu("MelvaLio/Depth Water")]
    public class DepthWater : MonoBehaviour {

        [SerializeField]
        private float depthOffset = 0;

        [SerializeField]
        private float bakeOffset = 20;

        /// <summary>
        /// The source mesh, captured the first time the bake runs; each bake starts from it, so
        /// earlier bakes are not baked again.
        /// </summary>
        [SerializeField]
        private Mesh originalMesh;

        private void CreateMeshAndReplcae() {

            MeshFilter mf = GetComponent<MeshFilter>();
            if (mf == null || mf.sharedMesh == null) return;

            if (originalMesh == null) {
                originalMesh = mf.sharedMesh;
            }

            Mesh mesh = originalMesh;
            if (!mesh.isReadable) {
                Log.Error(gameObject.name + " Mesh nonsupport read!");
                return;
            }

            Vector2[] uvs = mesh.uv;
            Vector3[] vertices = mesh.vertices;
            Mesh m = Instantiate(mesh);

            //convert local space to world space
            for (int i = 0; i < vertices.Length; i++) {
                vertices[i] = transform.TransformPoint(vertices[i]);
            }

            //ray cast from top to botom and save length at uv.z
            // Sized by UV count but filled by vertex count, so the mesh needs one UV per vertex.
            Vector3[] uvs_Array = new Vector3[uvs.Length];

            Vector3 offset = Vector3.up * bakeOffset;
            for (int i = 0; i < vertices.Length; i++) {

                RaycastHit rhit;
                float length = 100;
                // The ray starts bakeOffset above the vertex and covers 100 units, so depth is
                // measured up to 100 - bakeOffset. For example, bakeOffset 20 and a hit 23.5 away
                // store 3.5, and a miss stores 100.
                if (Physics.Raycast(vertices[i] + offset, Vector3.down, out rhit, 100)) {
                    length = rhit.distance - bakeOffset;
                }

                uvs_Array[i].x = uvs[i].x;
                uvs_Array[i].y = uvs[i].y;
                uvs_Array[i].z = length;
            }
            
            List<Vector3> uvList = new List<Vector3>();
            uvList.AddRange(uvs_Array);
            m.SetUVs(0, uvList);
            m.vertices = vertices;

            //destroy old mesh
            if (mf.sharedMesh != originalMesh) {
                UObjectHelper.Destroy(mf.sharedMesh);
            }

            mf.sharedMesh = m;
        }

        private void OnValidate() {

            Renderer r = GetComponent<Renderer>();
            if (r == null || r.sharedMaterial == null) return;

            Material m = r.sharedMaterial;

            // The depth offset and rebake only apply when the material uses this exact shader
            // name.
            if (m.shader.name != "MelvaLio/Effect/Water") {
                Log.Info("Please use shader of material : MelvaLio/Effect/Water");
                return;
            }

            m.SetFloat("_DepthOffset", depthOffset);
            CreateMeshAndReplcae();
        }

        private void OnEnable() {
            CreateMeshAndReplcae();
        }
        
        private void Update() {
            if (transform.hasChanged && Application.isEditor) {
                transform.hasChanged = false;
                CreateMeshAndReplcae();
            }
        }


    }
}
