namespace CoreFoundation
{
    /// <summary>
    /// 值
    /// </summary>
    public interface IValue
    {
        /// <summary>
        /// 值
        /// </summary>
        object Value { get; set; }
    }
    
    /// <summary>
    /// 泛型值
    /// </summary>
    public interface IValue<T>
    {
        /// <summary>
        /// 获取或设置值。
        /// </summary>
        T Value { get; set; }
    }
}
