using UnityEngine;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 性能统计：挂在Launcher上，调试控制台的fps指令开关它。开启时按真实时间统计帧数，在左上角显示帧率
    /// </summary>
    public class PerformanceStatistics : MonoBehaviour
    {
        /// <summary>
        /// Real seconds that each shown frame rate is counted over.
        /// </summary>
        [SerializeField]
        private float interval = 0.5f;

        private int frameCount = 0;
        private float lastTime = 0;
        private string frameRate = string.Empty;

        /// <summary>
        /// Counting starts over, so nothing is shown until one interval has passed.
        /// </summary>
        private void OnEnable()
        {
            frameCount = 0;
            lastTime = Time.realtimeSinceStartup;
            frameRate = string.Empty;
        }

        private void Update()
        {
            frameCount++;
            float now = Time.realtimeSinceStartup;
            float elapsed = now - lastTime;
            if (elapsed >= interval)
            {
                frameRate = string.Format("FPS: {0:F1}", frameCount / elapsed);
                frameCount = 0;
                lastTime = now;
            }
        }

        private void OnGUI()
        {
            this.useGUILayout = false;
            GUI.Label(new Rect(10, 10, 120, 20), frameRate);
        }
    }
}
