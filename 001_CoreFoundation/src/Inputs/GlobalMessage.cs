/*
 * Keeps a static map from message name to a combined callback delegate; Register adds to it, and
 * Send invokes every callback under a name with the given parameters.
 */
using System.Collections;
using System.Collections.Generic;

namespace CoreFoundation.Inputs
{
    /// <summary>
    /// 全局消息：按名字注册回调，发送时调用该名字下的所有回调
    /// </summary>
    public static class GlobalMessage
    {
        private static Dictionary<string, GlobalMessageCallback> callbackMap = new Dictionary<string, GlobalMessageCallback>();

        public static void Register(string name, GlobalMessageCallback callback)
        {
            if (string.IsNullOrEmpty(name) || callback == null)
            {
                return;
            }

            GlobalMessageCallback callbacks = null;
            callbackMap.TryGetValue(name, out callbacks);
            // With no entry yet, null plus callback is just the callback; registering the same
            // callback twice makes Send call it twice.
            callbackMap[name] = callbacks + callback;
        }

        /// <summary>
        /// Calls the callbacks registered under name, in order; nothing when there are none.
        /// </summary>
        public static void Send(string name, IDictionary parameters)
        {
            GlobalMessageCallback callbacks = null;
            if (name != null && callbackMap.TryGetValue(name, out callbacks))
            {
                // A callback that throws stops the ones after it from running.
                callbacks(parameters);
            }
        }
    }
}
