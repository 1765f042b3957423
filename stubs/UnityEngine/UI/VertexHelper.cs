// Stand-in for the Unity engine's UIVertex (UnityEngine) and VertexHelper (UnityEngine.UI): a real list of UI vertices
// and triangle indices that a Graphic fills, mesh effects read back and change, and FillMesh copies into a Mesh.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }
}

namespace UnityEngine.UI
{
    public partial class VertexHelper
    {
        private readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        private List<int> m_Indices = new List<int>();

        public int currentVertCount
        {
            get { return m_Vertices.Count; }
        }

        public void Clear()
        {
            m_Vertices.Clear();
            m_Indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
        {
            m_Vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            m_Indices.Add(idx0);
            m_Indices.Add(idx1);
            m_Indices.Add(idx2);
        }

        /// <summary>Adds the vertices, with the indices counted from the first of them.</summary>
        public void AddUIVertexStream(List<UIVertex> verts, List<int> indices)
        {
            int start = m_Vertices.Count;
            m_Vertices.AddRange(verts);
            if (indices != null)
            {
                foreach (int index in indices)
                {
                    m_Indices.Add(start + index);
                }
            }
        }

        /// <summary>One vertex per index: each triangle's three corners in turn.</summary>
        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            foreach (int index in m_Indices)
            {
                stream.Add(m_Vertices[index]);
            }
        }

        public void PopulateUIVertex(ref UIVertex vertex, int i)
        {
            vertex = m_Vertices[i];
        }

        public void SetUIVertex(UIVertex vertex, int i)
        {
            m_Vertices[i] = vertex;
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.Clear();
            Vector3[] positions = new Vector3[m_Vertices.Count];
            Color[] colors = new Color[m_Vertices.Count];
            Vector2[] uvs = new Vector2[m_Vertices.Count];
            for (int i = 0; i < m_Vertices.Count; i++)
            {
                positions[i] = m_Vertices[i].position;
                colors[i] = m_Vertices[i].color;
                uvs[i] = m_Vertices[i].uv0;
            }

            mesh.vertices = positions;
            mesh.colors = colors;
            mesh.uv = uvs;
            mesh.triangles = m_Indices.ToArray();
        }
    }
}
