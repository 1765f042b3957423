// Stand-in for the Unity engine's LayerMask (UnityEngine): a bit per layer, the same as an int.
namespace UnityEngine
{
    public partial struct LayerMask
    {
        private int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask mask = new LayerMask();
            mask.m_Mask = intVal;
            return mask;
        }
    }
}
