using CoreFoundation;
using UnityEngine;

namespace ExtraFoundation.Components {
    /// <summary>
    /// 滚动快照状态
    /// </summary>
    public enum SnapStatus {
        /// <summary>
        /// 滚动快照控件没有设置滚动的目标
        /// </summary>
        NoTargetSet,
        /// <summary>
        /// 滚动快照控件已经设置滚动目标
        /// </summary>
        TargetHasSet,
        /// <summary>
        /// 快照正在滚动
        /// </summary>
        SnapMoving,
        /// <summary>
        /// 快照滚动以及结束，并返回滚动目标元素
        /// </summary>
        SnapMoveFinish
    }
}
