/*
 * Per-type list helpers that reuse storage instead of allocating: a shared empty list, a shared
 * scratch list and arrays cached by length. The shared instances are handed to every caller, so
 * their contents only stay valid until the next call that reuses them.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CoreFoundation
{
    /// <summary>
    /// 构建列表
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public static class TList<T>
    {
        /// <summary>
        /// 一个空容器
        /// </summary>
        public static readonly List<T> Empty = new List<T>();

        /// <summary>
        /// 临时容器, 手动Clear()
        /// </summary>
        public static readonly List<T> Temp = new List<T>();

        /// <summary>
        /// Holds one cached array per length; ToArray reuses and overwrites it.
        /// </summary>
        private static Dictionary<int, T[]> arrayMap = new Dictionary<int, T[]>();

        public static List<T> TempRange(IEnumerable<T> temp)
        {
            // Temp is shared, so this discards whatever an earlier caller left in it, and every
            // call returns the same list instance.
            TList<T>.Temp.Clear();
            TList<T>.Temp.AddRange(temp);

            return TList<T>.Temp;
        }

        public static T[] ToArray(List<T> list)
        {
            T[] r = null;
            // Example: two lists of three items each get the same three-slot array back, so the
            // second call overwrites the first result; a list with no items gets a cached
            // zero-length array.
            if (!TList<T>.arrayMap.TryGetValue(list.Count, out r))
            {
                r = new T[list.Count];
                TList<T>.arrayMap.Add(list.Count, r);
            }

            for (int i = 0; i < r.Length; i++)
            {
                r[i] = list[i];
            }

            return r;
        }
    }
}
