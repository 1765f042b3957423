namespace CoreFoundation.Variables
{
    /// <summary>
    /// 逻辑运算表达式的模式
    /// </summary>
    public enum NConditionMode
    {
        /// <summary>
        /// 逻辑真（正面）
        /// </summary>
        Always,

        /// <summary>
        /// 逻辑假（反面）
        /// </summary>
        Never,

        /// <summary>
        /// 与
        /// </summary>
        And,

        /// <summary>
        /// 或
        /// </summary>
        Or,

        /// <summary>
        /// 异或
        /// </summary>
        Xor,

        /// <summary>
        /// 非
        /// </summary>
        Not
    }
}
