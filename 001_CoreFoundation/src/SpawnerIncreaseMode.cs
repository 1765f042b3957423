namespace CoreFoundation
{
    /// <summary>
    /// 生成池自动扩充方式。
    /// </summary>
    public enum SpawnerIncreaseMode
    {
        /// <summary>
        /// 回收
        /// </summary>
        Recovery = -2,
        /// <summary>
        /// 倍多
        /// </summary>
        Multiple = -1,
        /// <summary>
        /// 增加
        /// </summary>
        Add = 0
    }
}
