using System;

using CoreFoundation.Variables;

namespace CoreFoundation
{
    /// <summary>
    /// 系统对象代理对象的发现
    /// </summary>
    public interface IUObjectAgentFinder
    {
        /// <summary>
        /// 刷新
        /// </summary>
        void Refresh();

        /// <summary>
        /// 查找
        /// </summary>
        /// <param name="parameters">参数</param>
        /// <returns>系统对象</returns>
        UnityEngine.Object Find(NValue[] parameters);
    }
}
