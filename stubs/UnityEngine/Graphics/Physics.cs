// Stand-in for the Unity engine's Physics, Collider, SphereCollider and Rigidbody (UnityEngine): there is no physics
// world, so a ray hits nothing; the components only exist.
namespace UnityEngine
{
    public static partial class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public partial class Collider : Component
    {
    }

    public partial class SphereCollider : Collider
    {
    }

    public partial class Rigidbody : Component
    {
    }
}
