using System;
using UnityEngine;

namespace CoreFoundation
{
    /// <summary>
    /// Profiler.
    /// </summary>
    public interface IProfiler
    {
        /// <summary>
        /// Begins the sample.
        /// </summary>
        /// <param name="name">Name.</param>
        void BeginSample(string name);

        /// <summary>
        /// Begins the sample.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="targetObject">Target object.</param>
        void BeginSample(string name, UnityEngine.Object targetObject);

        /// <summary>
        /// 结束
        /// </summary>
        void EndSample();
    }
}
