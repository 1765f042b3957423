// Stand-in for the Unity engine's Profiler (UnityEngine.Profiling), the scripting heap's size: read from the .NET
// runtime's collector, the runtime that plays the engine's Mono here.
namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        /// <summary>The managed heap's size in bytes (as the last collection left it, at least what is in use now).</summary>
        public static uint GetMonoHeapSize()
        {
            long size = System.Math.Max(System.GC.GetGCMemoryInfo().HeapSizeBytes, System.GC.GetTotalMemory(false));
            return (uint)System.Math.Min(size, uint.MaxValue);
        }
    }
}
