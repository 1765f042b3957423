/*
 * Abstract base for camera controllers: an enabled flag, an owning manager set only inside the
 * assembly, and overridable update hooks.
 */
using UnityEngine;

namespace CoreFoundation.Managers
{
    public abstract class CameraController
    {
        public bool IsEnabled { get; set; }         // 控制器是否启用
        public CameraManager Manager { get; internal set; }   // 所属管理器

        public virtual void OnUpdating()
        {
        }

        public virtual void OnLateUpdating()
        {
        }
    }
}
