using System;
using CoreFoundation;
using UnityEngine;

namespace ExtraFoundation.Components {
    /// <summary>
    /// ItemList控件中Item的状态值
    /// </summary>
    [CoreFoundation.Flag("Lua")]
    [Serializable]
    public enum UITableItemStatus {
        /// <summary>
        /// 正常可点击状态
        /// </summary>
        Normal,

        /// <summary>
        /// 选中状态
        /// </summary>
        Selected,

        /// <summary>
        /// 禁用状态
        /// </summary>
        Diabeld,

        /// <summary>
        /// 隐藏状态
        /// </summary>
        Hided
    }
}
