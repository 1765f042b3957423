// Stand-in for the Unity engine's Mesh and MeshFilter (UnityEngine): a mesh holds its vertex arrays and indices
// (copied in and out, as the engine does) and its bounds from the vertices; nothing is uploaded or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2
    }

    public partial class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Color[] colorArray = new Color[0];
        private Dictionary<int, Vector3[]> uvChannels = new Dictionary<int, Vector3[]>();
        private int[] indices = new int[0];
        private MeshTopology topology;

        /// <summary>
        /// Settable in this stub, unlike Unity, where isReadable is read-only.
        /// </summary>
        public bool isReadable { get; set; } = true;

        public Bounds bounds { get; set; }

        public Vector3[] vertices
        {
            get { return (Vector3[])vertexArray.Clone(); }
            set { vertexArray = (Vector3[])value.Clone(); RecalculateBounds(); }
        }

        public Color[] colors
        {
            get { return (Color[])colorArray.Clone(); }
            set { colorArray = (Color[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get
            {
                List<Vector3> channel = new List<Vector3>();
                GetUVs(0, channel);
                return channel.ConvertAll(v => new Vector2(v.x, v.y)).ToArray();
            }
            set
            {
                SetUVs(0, new List<Vector3>(System.Array.ConvertAll(value, v => new Vector3(v.x, v.y, 0f))));
            }
        }

        public int[] triangles
        {
            get { return topology == MeshTopology.Triangles ? (int[])indices.Clone() : new int[0]; }
            set { SetIndices(value, MeshTopology.Triangles, 0); }
        }

        public void SetUVs(int channel, List<Vector3> uvs)
        {
            uvChannels = new Dictionary<int, Vector3[]>(uvChannels);
            uvChannels[channel] = uvs.ToArray();
        }

        public void GetUVs(int channel, List<Vector3> uvs)
        {
            uvs.Clear();
            Vector3[] found;
            if (uvChannels.TryGetValue(channel, out found))
            {
                uvs.AddRange(found);
            }
        }

        /// <summary>
        /// The submesh argument is ignored, so this one index list and topology stand for the whole
        /// mesh, unlike Unity, which keeps indices per submesh and checks the index against
        /// subMeshCount.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            this.indices = (int[])indices.Clone();
            this.topology = topology;
        }

        public void Clear()
        {
            vertexArray = new Vector3[0];
            colorArray = new Color[0];
            uvChannels = new Dictionary<int, Vector3[]>();
            indices = new int[0];
            topology = MeshTopology.Triangles;
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            bounds = GeometryUtility.CalculateBounds(vertexArray, Matrix4x4.identity);
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
