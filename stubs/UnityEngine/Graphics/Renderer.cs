// Stand-in for the Unity engine's Renderer, MeshRenderer and LineRenderer (UnityEngine): hold their materials,
// property block, sorting and lighting settings; bounds come from the MeshFilter's mesh. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        private Material[] materialArray = new Material[0];
        private MaterialPropertyBlock block = new MaterialPropertyBlock();
        private readonly HashSet<Material> instances = new HashSet<Material>();

        public bool enabled { get; set; } = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])materialArray.Clone(); }
            set { materialArray = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return materialArray.Length > 0 ? materialArray[0] : null; }
            set
            {
                Material[] copy = materialArray.Length == 0 ? new Material[1] : (Material[])materialArray.Clone();
                copy[0] = value;
                materialArray = copy;
            }
        }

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

        public Material[] materials
        {
            get
            {
                materialArray = System.Array.ConvertAll(materialArray, Instance);
                return sharedMaterials;
            }
            set
            {
                sharedMaterials = value;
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
                Bounds b = new Bounds();
                b.center = transform.position;
                if (filter == null || filter.sharedMesh == null)
                {
                    return b;
                }

                Bounds local = filter.sharedMesh.bounds;
                Matrix4x4 m = transform.localToWorldMatrix;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 p = m.MultiplyPoint(corner);
                    min = new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
                    max = new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
                }

                b.center = (min + max) * 0.5f;
                b.size = max - min;
                return b;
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
