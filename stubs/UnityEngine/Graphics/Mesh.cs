// Stand-in for the Unity engine's Mesh and MeshFilter (UnityEngine): a mesh holds its vertex arrays and indices
// (copied in and out, as the engine does) and its bounds from the vertices; nothing is uploaded or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum MeshTopology
    {
        Triangles = 0,
        Quads = 2,
        Lines = 3,
        LineStrip = 4,
        Points = 5
    }

    public partial class Mesh : Object
    {
        private Vector3[] vertexArray = new Vector3[0];
        private Color[] colorArray = new Color[0];
        private Dictionary<int, Vector3[]> uvChannels = new Dictionary<int, Vector3[]>();
        private int[] indices = new int[0];
        private MeshTopology topology;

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

        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            this.indices = (int[])indices.Clone();
            this.topology = topology;
        }

        public int[] GetIndices(int submesh)
        {
            return (int[])indices.Clone();
        }

        public MeshTopology GetTopology(int submesh)
        {
            return topology;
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
            if (vertexArray.Length == 0)
            {
                bounds = new Bounds();
                return;
            }

            Vector3 min = vertexArray[0];
            Vector3 max = vertexArray[0];
            foreach (Vector3 v in vertexArray)
            {
                min = new Vector3(System.Math.Min(min.x, v.x), System.Math.Min(min.y, v.y), System.Math.Min(min.z, v.z));
                max = new Vector3(System.Math.Max(max.x, v.x), System.Math.Max(max.y, v.y), System.Math.Max(max.z, v.z));
            }

            Bounds b = new Bounds();
            b.center = (min + max) * 0.5f;
            b.size = max - min;
            bounds = b;
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
