using LitJson;

namespace CoreFoundation.Json
{
    /// <summary>
    /// 包装工厂
    /// </summary>
    public delegate IJsonWrapper WrapperFactory();

    /// <summary>
    /// 内部状态
    /// </summary>
    internal enum Condition
    {
        /// <summary>
        /// 在数组中
        /// </summary>
        InArray,

        /// <summary>
        /// 在对象中
        /// </summary>
        InObject,

        /// <summary>
        /// 不是属性
        /// </summary>
        NotAProperty,

        /// <summary>
        /// 属性
        /// </summary>
        Property,

        /// <summary>
        /// 值
        /// </summary>
        Value
    }
}
