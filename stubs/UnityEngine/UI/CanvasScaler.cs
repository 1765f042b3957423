// Stand-in for the Unity engine's CanvasScaler (UnityEngine.UI): a plain component.
namespace UnityEngine.UI
{
    public partial class CanvasScaler : MonoBehaviour
    {
    }
}
