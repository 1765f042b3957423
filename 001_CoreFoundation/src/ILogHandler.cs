using System;

namespace CoreFoundation
{
    /// <summary>
    /// 日志接口
    /// </summary>
    public interface ILogHandler
    {
        /// <summary>
        /// 消息
        /// </summary>
        void Info(Object message, uint logLevel);

        /// <summary>
        /// 警示
        /// </summary>
        void Warning(Object message);

        /// <summary>
        /// 错误
        /// </summary>
        void Error(Object message);

        /// <summary>
        /// 异常
        /// </summary>
        void Exception(Exception exception);
    }
}
