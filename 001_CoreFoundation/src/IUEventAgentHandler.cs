using CoreFoundation.Variables;

namespace CoreFoundation
{
    /// <summary>
    /// 输入系统事件函数控制器
    /// </summary>
    public interface IUEventAgentHandler
    {
        /// <summary>
        /// 执行指令
        /// </summary>
        void Execute(NValue[] parameters);
    }
}
