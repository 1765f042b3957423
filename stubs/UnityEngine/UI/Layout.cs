// Stand-in for the Unity engine's GraphicRaycaster and GridLayoutGroup (UnityEngine.UI): plain components that hold
// their settings; nothing is raycast or laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class GraphicRaycaster : UIBehaviour
    {
        public enum BlockingObjects
        {
            TwoD = 1
        }

        public BlockingObjects blockingObjects { get; set; }
    }

    public partial class GridLayoutGroup : UIBehaviour
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }
    }
}
