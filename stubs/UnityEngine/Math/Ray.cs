// Stand-in for the Unity engine's Ray (UnityEngine): a ray's unit direction, the part that the project reads.
namespace UnityEngine
{
    public partial struct Ray
    {
        private Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Direction = direction.normalized;
        }

        public Vector3 direction { get { return m_Direction; } }
    }
}
