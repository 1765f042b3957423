/*
 * Hands out increasing int IDs starting at 1. During the first pass no IDs are stored, so Collect
 * cannot remove them. Once the counter wraps back to zero, each new ID is checked against the pool
 * and recorded there, and Collect removes it so that number can be handed out again.
 */
using System;
using System.Collections.Generic;


namespace CoreFoundation {
    /// <summary>
    /// 唯一Id生成器
    /// </summary>
    public sealed class UniqueId {
        public const int Invalid = -1;

        private List<int> idPool = new List<int>();
        private int currentId = 0;
        /// <summary>
        /// Counts how many times the counter has passed zero; any nonzero value switches Generate
        /// to pool checking.
        /// </summary>
        private int loopIndex = 0;

        /// <summary>
        /// 生成一个ID
        /// </summary>
        /// <returns>ID</returns>
        public int Generate() {
            // 在第一次循环时，idPool不管注册与否，都会保证ID唯一性
            // 所以只在第一次循环时是同步的，退出第一次循环后需要进行ID池判断是否存在
            if(loopIndex == 0) {
                currentId = GenerateImpl();
            } else {
                // 生成不在ID池中的ID
                while(idPool.Contains(currentId = GenerateImpl())) {
                    continue;
                }
                // 最后将ID注册到池中
                idPool.Add(currentId);
            }

            return currentId;
        }

        /// <summary>
        /// 收集一个ID
        /// </summary>
        /// <param name="id">ID</param>
        /// <returns>是否移除成功</returns>
        public bool Collect(int id) {
            return idPool.Remove(id);
        }

        /// <summary>
        /// Tick count of the current local time, unrelated to the counter and the pool.
        /// </summary>
        public static long TimeId() { return DateTime.Now.Ticks; }
        private int GenerateImpl() {
            // 先生成
            currentId++;

            // 判断是否越界#假如生成的是1，那么溢出时#0为无效ID
            if(currentId == 0) {
                currentId++;
                loopIndex++;
            }

            return currentId;
        }
    }
}
