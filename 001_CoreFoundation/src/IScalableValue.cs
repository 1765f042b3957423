namespace CoreFoundation
{
    /// <summary>
    /// 衍生的对象，基于时间以计算指定的值。
    /// </summary>
    public interface IScalableValue<T> : IValue
    {
        /// <summary>
        /// Calculates the value.
        /// </summary>
        T GetValue(float time);
    }
}
