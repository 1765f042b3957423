/*
 * Small per-type helpers for plain arrays: a shared empty array, a linear membership test and an
 * in-place fill.
 */
using System;
using System.Collections.Generic;

namespace CoreFoundation
{
    /// <summary>
    /// 数组工具
    /// </summary>
    public static class TArray<T>
    {
        /// <summary>
        /// One zero-length array per element type, shared by every caller instead of allocating a
        /// new empty array.
        /// </summary>
        public static readonly T[] Empty = new T[0];

        /// <summary>
        /// 检测数组中时候存在给定值
        /// </summary>
        /// <param name="array"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Contains(T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                // Uses the type's default equality, so value types are compared by value and null
                // entries can match a null value.
                if (EqualityComparer<T>.Default.Equals(array[i], value))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 清理数组
        /// </summary>
        /// <param name="array"></param>
        public static void Reset(T[] array)
        {
            TArray<T>.Reset(array, default(T));
        }

        /// <summary>
        /// 使用值覆盖数组
        /// </summary>
        /// <param name="array"></param>
        /// <param name="defaultValue"></param>
        public static void Reset(T[] array, T defaultValue)
        {
            // A null array is ignored silently; an empty one is left unchanged because the loop
            // never runs.
            if (array == null)
            {
                return;
            }
            
            for (int i = 0; i < array.Length; i++)
            {
                array.SetValue(defaultValue, i);
            }
        }
    }
}
