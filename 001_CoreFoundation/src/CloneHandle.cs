/*
 * A progress handle that also carries the cloned Unity object instances, which can be set only
 * inside this assembly.
 */
using System;
using UnityEngine;

namespace CoreFoundation {
    /// <summary>
    /// 克隆实例句柄
    /// </summary>
    public class CloneHandle : ProgressHandle {
        public UnityEngine.Object[] Instances { get; internal set; }
    }
}
