namespace CoreFoundation.Json
{
    /// <summary>
    /// JSON序列化接口
    /// </summary>
    public interface IJsonSerialization
    {
        /// <summary>
        /// 在序列化前
        /// </summary>
        void OnBeforeSerialize();

        /// <summary>
        /// 在反序列化后
        /// </summary>
        void OnAfterDeserialize();
    }
}
