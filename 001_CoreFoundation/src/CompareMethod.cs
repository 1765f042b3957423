namespace CoreFoundation
{
    /// <summary>
    /// 比较方式
    /// </summary>
    public enum CompareMethod
    {
        /// <summary>
        /// Declaration order fixes the implicit values 0 to 5, so stored values depend on this
        /// order.
        /// </summary>
        Equal, //等于
        NotEqual, //不等于
        Less,  //小于
        LessEqual, //小于等于
        Greater, //大于
        GreaterEqual, //大于等于
    }
}
