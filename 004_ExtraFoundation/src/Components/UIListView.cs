using UnityEngine;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 列表视图（此处只有按钮动画所用的缓动类型）
    /// </summary>
    public class UIListView : MonoBehaviour
    {
        /// <summary>
        /// Easing curves; the value is handed to a button's animation plugin as an int.
        /// </summary>
        public enum TweenType
        {
            easeInOutBack
        }
    }
}
