// Stand-in for the Unity engine's Renderer, MeshRenderer and LineRenderer (UnityEngine): hold their materials,
// property block, sorting and lighting settings; bounds come from the MeshFilter's mesh. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private MaterialPropertyBlock block = new MaterialPropertyBlock();
        private readonly HashSet<Material> instances = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        /// <summary>The renderer's own copy of its first material, made on first read.</summary>
        public Material material
        {
            get
            {
                if (sharedMaterial != null) sharedMaterial = Instance(sharedMaterial);
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
            }
        }

        private Material Instance(Material shared)
        {
            if (shared == null || instances.Contains(shared))
            {
                return shared;
            }

            Material copy = new Material(shared) { name = shared.name + " (Instance)" };
            instances.Add(copy);
            return copy;
        }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public int lightmapIndex { get; set; } = -1;

        public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1f, 1f, 0f, 0f);

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        /// <summary>World bounds of the MeshFilter's mesh; a point at the position without one.</summary>
        public Bounds bounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter == null || filter.sharedMesh == null)
                {
                    return new Bounds(transform.position, Vector3.zero);
                }

                Bounds local = filter.sharedMesh.bounds;
                Vector3[] corners = new Vector3[8];
                for (int i = 0; i < 8; i++)
                {
                    corners[i] = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                }

                return GeometryUtility.CalculateBounds(corners, transform.localToWorldMatrix);
            }
        }

        /// <summary>Copies the renderer's block into the given one.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(block);
        }

        /// <summary>Keeps a copy of the given block; null clears it.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];

        public int numPositions
        {
            get { return positions.Length; }
            set { System.Array.Resize(ref positions, value); }
        }

        public void SetPosition(int index, Vector3 position)
        {
            positions = (Vector3[])positions.Clone();
            positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return positions[index];
        }
    }
}
