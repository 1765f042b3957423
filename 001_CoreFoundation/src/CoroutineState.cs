namespace CoreFoundation
{
    /// <summary>
    /// 协程状态
    /// </summary>
    public enum CoroutineState
    {
        /// <summary>
        /// 失败
        /// </summary>
        Failed,

        /// <summary>
        /// 跳过
        /// </summary>
        Skipped
    }
}
