// Stand-in for the Unity engine's RaycastHit (UnityEngine): what a ray cast found, filled in by the physics stand-in.
namespace UnityEngine
{
    public partial struct RaycastHit
    {
        public float distance { get; set; }
    }
}
