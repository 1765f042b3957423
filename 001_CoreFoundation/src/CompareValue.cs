namespace CoreFoundation
{
    /// <summary>
    /// CompareValue
    /// </summary>
    public enum CompareValue
    {
        /// <summary>
        /// 错误
        /// </summary>
        Invalid = int.MinValue,

        /// <summary>
        /// 等于
        /// </summary>
        Equal = 0,

        /// <summary>
        /// 不等于
        /// </summary>
        NotEqual = int.MaxValue,

        /// <summary>
        /// 小于
        /// </summary>
        Less = -1,

        /// <summary>
        /// 大于
        /// </summary>
        Greater = 1
    }
}
