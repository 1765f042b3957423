using System.Collections;

namespace CoreFoundation
{
    /// <summary>
    /// 基础消息，携带数据
    /// </summary>
    public interface IMessage
    {
        /// <summary>
        /// 消息的附加参数或数据
        /// </summary>
        IDictionary Properties { get; }
    }
}
