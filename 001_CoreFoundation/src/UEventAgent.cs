/*
 * Dispatches a serialized event to a handler object. The first call resolves the stored type name
 * through ReflectHelper and creates an instance when that type is an IUEventAgentHandler. The
 * instance is then cached and passed the serialized parameter values.
 */
using System;

using UnityEngine;
using CoreFoundation.Variables;
using CoreFoundation.Helpers;

namespace CoreFoundation
{
    /// <summary>
    /// 事件代理：按序列化的类型全名创建IUEventAgentHandler，派发时把参数交给它执行
    /// </summary>
    [Serializable]
    public class UEventAgent
    {
        [SerializeField, HideInInspector]
        private string handlerName = string.Empty;
        [SerializeField]
        private NValue[] parameters = new NValue[0];

        /// <summary>
        /// This field is not serialized, so after loading it starts empty. Once set it is reused,
        /// so a later change to handlerName is not picked up by this instance.
        /// </summary>
        private IUEventAgentHandler handlerCache = null;

        /// <summary>
        /// Does nothing when no handler is named or the name is not an IUEventAgentHandler type.
        /// </summary>
        public void Dispatch()
        {
            var handler = this.GetHandler();
            if (handler != null)
            {
                handler.Execute(this.parameters);
            }
        }

        private IUEventAgentHandler GetHandler()
        {
            // A failed lookup leaves the cache null, so resolution is tried again on every
            // Dispatch.
            if (this.handlerCache == null && !string.IsNullOrEmpty(this.handlerName))
            {
                Type handlerType = ReflectHelper.GetType(this.handlerName);
                if (ReflectHelper.IsAssignableTo(handlerType, typeof(IUEventAgentHandler)))
                {
                    this.handlerCache = ReflectHelper.Create(handlerType) as IUEventAgentHandler;
                }
            }

            return this.handlerCache;
        }
    }
}
