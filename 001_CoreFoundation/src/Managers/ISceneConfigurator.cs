namespace CoreFoundation.Managers
{
    /// <summary>
    /// Scene configurator.
    /// </summary>
    public interface ISceneConfigurator
    {
        /// <summary>
        /// 当正在初始化
        /// </summary>
        void OnInitializing();

        /// <summary>
        /// 在场景已被加载
        /// </summary>
        void OnSceneLoaded();
    }
}
