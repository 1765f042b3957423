using System;
using UnityEngine;

namespace ExtraFoundation.Components
{
    /// <summary>
    /// 列表视图的条目
    /// </summary>
    public class UIListViewItem : MonoBehaviour
    {
        /// <summary>
        /// Raised when the item is clicked.
        /// </summary>
        public event Action<UIListViewItem> ItemClickEvent;

        public void OnItemClickEventHandler()
        {
            if (ItemClickEvent != null)
            {
                ItemClickEvent(this);
            }
        }
    }
}
