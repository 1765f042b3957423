namespace CoreFoundation
{
    /// <summary>
    /// 循环模式
    /// </summary>
    public enum LoopMode
    {
        /// <summary>
        /// 无（播放一次后停止）
        /// </summary>
        None = -1,

        /// <summary>
        /// 一次
        /// </summary>
        Once,

        /// <summary>
        /// 循环
        /// </summary>
        Loop,

        /// <summary>
        /// 二向循环
        /// </summary>
        PingPong,

        /// <summary>
        /// 限制
        /// </summary>
        Clamp
    }
}
