using CoreFoundation;
using LuaInterface;
using UnityEngine;
using Xunit;

namespace Tests.SDKs
{
    /// <summary>The debug overlays a game places in a scene.</summary>
    public class OverlayTests : SdkTest
    {
        [Fact]
        public void MemoryProfilerSamplesLuaMonoAndEngineMemoryAndPoolCounts()
        {
            StartApp();
            Launcher.debugState = "dll ok";
            Lua.lua = new LuaState();
            try
            {
                MemonyProfiler profiler = new GameObject("Profiler").AddComponent<MemonyProfiler>();
                EngineLoop.Frames(40);

                Assert.Empty(EngineLoop.Exceptions);
                Assert.Equal("CSObject: -1\nTemplateAssets: -1\nPooledAssets: -1\nEffect Cache: -1\nUI Cache: -1\nDLLDebugState: dll ok\n",
                    Get<string>(profiler, "cacheInfo"));
                Assert.True(Get<float>(profiler, "curLuaSize") > 0);
                Assert.True(Get<float>(profiler, "curMonoSize") > 0);
                Assert.StartsWith("Lua :", Get<string>(profiler, "luaSize"));
                Assert.StartsWith("Mono :", Get<string>(profiler, "monoSize"));
                Assert.EndsWith("\nLua Node : 0", Get<string>(profiler, "unitySize"));
            }
            finally
            {
                Lua.lua.Dispose();
                Lua.lua = null;
                Launcher.debugState = string.Empty;
            }
        }

        [Fact]
        public void LoggerOverlayTurnsOffTheDebugTraceAndWaitsToBeEnabled()
        {
            ELVANORDebug.LYBDEBUG = true;
            LoggerMono logger = new GameObject("Overlays").AddComponent<LoggerMono>();

            Assert.False(ELVANORDebug.LYBDEBUG);
            Assert.False(logger.enabled);
        }
    }
}
