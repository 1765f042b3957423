/*
 * Dispatches protocol events to subscribers. A static table maps each ProtocolEnum to one
 * multicast Callback<object>. AddListener and RemoveListener update that table under a lock.
 * Invoke reads the table without locking, calls every handler for the event, and logs any
 * exception instead of passing it to the caller. UnInit drops all subscriptions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace YunvaIM
{
    /// <summary>
    /// 事件系统主要用于解耦模块之间的关联
    /// 所有调用到该系统的都应该在加载(Start)时挂载监听器(Listener)  在卸载(OnDestroy)时删除监听器
    /// </summary>
    public static class EventListenerManager
    {
        /// <summary>
        /// 存储所有事件,事件以类型来进行区分
        /// </summary>
        private static Dictionary<ProtocolEnum, Delegate> mProtocolEventTable = new Dictionary<ProtocolEnum, Delegate>();

        /// <summary>
        /// 添加事件监听器(禁止传入匿名函数)
        /// </summary>
        /// <param name="protocolEnum">事件类型</param>
        /// <param name="kHandler">事件处理程序</param>
        public static void AddListener(ProtocolEnum protocolEnum, Callback<object> kHandler)
        {
            lock (mProtocolEventTable)
            {
                if (!mProtocolEventTable.ContainsKey(protocolEnum))
                {
                    // The null entry lets the indexer below read the key. Combining null with a
                    // handler yields just that handler.
                    mProtocolEventTable.Add(protocolEnum, null);
                }
                // Adding the same handler twice puts it in the chain twice, so Invoke calls it
                // twice.
                mProtocolEventTable[protocolEnum] = (Callback<object>)mProtocolEventTable[protocolEnum] + kHandler;
            }
        }

        /// <summary>
        /// 删除事件监听器(禁止传入匿名函数)
        /// </summary>
        /// <param name="protocolEnum">事件类型</param>
        /// <param name="kHandler">事件处理程序</param>
        public static void RemoveListener(ProtocolEnum protocolEnum, Callback<object> kHandler)
        {
            lock (mProtocolEventTable)
            {
                if (mProtocolEventTable.ContainsKey(protocolEnum))
                {
                    // Subtracting removes the last matching occurrence. A handler that is not in
                    // the chain leaves it unchanged.
                    mProtocolEventTable[protocolEnum] = (Callback<object>)mProtocolEventTable[protocolEnum] - kHandler;
                    if (mProtocolEventTable[protocolEnum] == null)//如果该事件类型的委托列表是空的 删除之
                    {
                        mProtocolEventTable.Remove(protocolEnum);
                    }
                }
            }
        }

        /// <summary>
        /// 事件处理程序委托
        /// </summary>
        /// <param name="protocolEnum">事件类型</param>
        /// <param name="arg1">参数1</param>
        public static void Invoke(ProtocolEnum protocolEnum, object arg1 = null)
        {
            try
            {
                Delegate d;
                if (mProtocolEventTable.TryGetValue(protocolEnum, out d))
                {
                    // If the stored delegate is of another type, the `as` cast gives null and the
                    // event is silently ignored.
                    Callback<object> callBack = d as Callback<object>;
                    if (callBack != null)
                    {
                        // If one handler throws, the handlers after it in the chain are not
                        // called.
                        callBack(arg1);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// 反初始化
        /// </summary>
        public static void UnInit()
        {
            // This clears the table without taking the lock that the add and remove methods use.
            EventListenerManager.mProtocolEventTable.Clear();
        }
    }
}
