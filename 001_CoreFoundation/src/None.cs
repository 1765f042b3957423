namespace CoreFoundation
{
    /// <summary>
    /// 枚举类型的无
    /// </summary>
    public enum None
    {
        /// <summary>
        /// Its only value is 0, which is also the default of the enum.
        /// </summary>
        None
    }
}
