// Stand-in for the Unity engine's GeometryUtility (UnityEngine): bounds of points, computed for real.
namespace UnityEngine
{
    public static partial class GeometryUtility
    {
        // The box around the points after the matrix moves them; no points give an empty box at the origin.
        public static Bounds CalculateBounds(Vector3[] positions, Matrix4x4 transform)
        {
            if (positions.Length == 0)
            {
                return new Bounds();
            }
            Bounds bounds = new Bounds(transform.MultiplyPoint3x4(positions[0]), Vector3.zero);
            for (int i = 1; i < positions.Length; i++)
            {
                bounds.Encapsulate(transform.MultiplyPoint3x4(positions[i]));
            }
            return bounds;
        }
    }
}
