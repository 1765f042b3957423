using UnityEngine;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 性能统计：挂在Launcher上，调试控制台的fps指令开关它
    /// </summary>
    public class PerformanceStatistics : MonoBehaviour
    {
    }
}
