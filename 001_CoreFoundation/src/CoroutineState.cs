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
        Skipped,

        /// <summary>
        /// 中断当前步骤（与跳过相同）
        /// </summary>
        Break = Skipped,

        /// <summary>
        /// 当前步骤完成（与跳过相同）
        /// </summary>
        Finish = Skipped
    }
}
