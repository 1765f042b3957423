using UnityEngine;

namespace CoreFoundation.Managers
{
    // 场景物体
    public abstract class SceneObject
    {
        // 获取图形
        public abstract Transform Graph { get; }
    }

    // 活动场景物体
    public abstract class LiveObject : SceneObject
    {
        // 是否有效
        public abstract bool IsAlive { get; }

        // 更新
        public abstract void OnUpdating();
    }
}
