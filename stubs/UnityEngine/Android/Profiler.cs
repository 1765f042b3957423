// Stand-in for the Unity engine's Profiler (UnityEngine.Profiling): memory figures read from the .NET runtime's
// collector, the runtime that plays the engine's Mono here.
using System;

namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        /// <summary>The managed heap's size in bytes (as the last collection left it, at least what is in use now).</summary>
        public static uint GetMonoHeapSize()
        {
            return Bytes(Math.Max(GC.GetGCMemoryInfo().HeapSizeBytes, GC.GetTotalMemory(false)));
        }

        /// <summary>The bytes in use now.</summary>
        public static uint GetTotalAllocatedMemory()
        {
            return Bytes(GC.GetTotalMemory(false));
        }

        private static uint Bytes(long size)
        {
            return (uint)Math.Min(size, uint.MaxValue);
        }
    }
}
