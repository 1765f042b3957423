namespace CoreFoundation
{
    /// <summary>
    /// 缓存对象
    /// </summary>
    public interface ICacheObject
    {
        /// <summary>
        /// 是否已缓存
        /// </summary>
        bool IsCache();
    }
}
