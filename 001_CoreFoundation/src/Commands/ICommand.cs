using System;

namespace CoreFoundation.Commands
{
    /// <summary>
    /// 命令接口
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// 事件：执行完成
        /// </summary>
        event Action<object[]> ExecuteCompleted;

        /// <summary>
        /// 可以执行
        /// </summary>
        bool CanExecute(object[] parameters);

        /// <summary>
        /// 执行
        /// </summary>
        void Execute(object[] parameters);
    }
}
