// Stand-in for the Unity engine's Profiler (UnityEngine.Profiling): memory figures from the .NET runtime.
namespace UnityEngine.Profiling
{
    public static partial class Profiler
    {
        public static uint GetTotalAllocatedMemory()
        {
            return (uint)System.Math.Min(System.GC.GetTotalMemory(false), uint.MaxValue);
        }
    }
}
