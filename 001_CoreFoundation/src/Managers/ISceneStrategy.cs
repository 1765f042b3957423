namespace CoreFoundation.Managers
{
    /// <summary>
    /// 场景策略
    /// </summary>
    public interface ISceneStrategy
    {
        /// <summary>
        /// 当已被添加
        /// </summary>
        void OnAdded(SceneObject scenObject);

        /// <summary>
        /// 当已被移除
        /// </summary>
        void OnRemoved(SceneObject scenObject);

        /// <summary>
        /// 当场景更新
        /// </summary>
        void OnUpdating();
    }
}
