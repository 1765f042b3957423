using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace CoreFoundation.Helpers
{
    /// <summary>
    /// 常用工具（其中Is系列也可作为扩展方法使用）
    /// </summary>
    public static class CoreUtility
    {
        /// <summary>
        /// Value equality, e.g. iter.Current.Is(CoroutineState.Failed).
        /// </summary>
        public static bool Is(this object obj, object value)
        {
            return object.Equals(obj, value);
        }

        /// <summary>
        /// Type test, e.g. iter.Current.Is&lt;CoroutineState&gt;(); false for null.
        /// </summary>
        public static bool Is<T>(this object obj)
        {
            return obj is T;
        }

        /// <summary>
        /// Pairs keys[i] with values[i] up to the shorter list; a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, string> MakeDictionary(List<string> keys, List<string> values)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            if (keys == null || values == null)
            {
                return dictionary;
            }

            int count = keys.Count < values.Count ? keys.Count : values.Count;
            for (int i = 0; i < count; i++)
            {
                if (keys[i] != null)
                {
                    dictionary[keys[i]] = values[i];
                }
            }

            return dictionary;
        }

        /// <summary>
        /// 退出应用
        /// </summary>
        public static void Quit()
        {
            Application.Quit();
        }

        /// <summary>
        /// Removes the listeners added from code; a null event is ignored.
        /// </summary>
        public static void ClearUnityEvent(UnityEvent unityEvent)
        {
            if (unityEvent != null)
            {
                unityEvent.RemoveAllListeners();
            }
        }

        /// <summary>
        /// Orders a before b (-1), after (1), or 0 when they differ by no more than epsilon.
        /// </summary>
        public static int CompareTo(float a, float b, float epsilon)
        {
            return CompareTo(a, b, epsilon, 0);
        }

        /// <summary>
        /// As CompareTo(a, b, epsilon), but returns whenEqual when the two are within epsilon.
        /// </summary>
        public static int CompareTo(float a, float b, float epsilon, int whenEqual)
        {
            if (System.Math.Abs(a - b) <= epsilon)
            {
                return whenEqual;
            }

            return a < b ? -1 : 1;
        }
    }
}
