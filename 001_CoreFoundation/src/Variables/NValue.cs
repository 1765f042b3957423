using System;

namespace CoreFoundation.Variables
{
    /// <summary>
    /// 可序列化的参数值（代理查找器、事件处理器和设置器的参数）
    /// </summary>
    [Serializable]
    public class NValue : MutableValue
    {
    }
}
