/*
 * Checks two debug overlays added to a started app. MemonyProfiler samples Lua, Mono and engine
 * memory and draws four labels with the pool counts and the launcher's debug state. LoggerMono
 * keeps logged errors and draws them only once it is enabled. Both tests advance EngineLoop
 * frames, press buttons through GUI.Press by label and read what GUI.Drawn collected.
 */
using System.Collections.Generic;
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
            // A live Lua state gives curLuaSize a value above zero. The finally block disposes it
            // and clears the static, so later tests start without one.
            Lua.lua = new LuaState();
            try
            {
                MemonyProfiler profiler = new GameObject("Profiler").AddComponent<MemonyProfiler>();
                // Forty frames give the profiler time to sample before the sizes and labels are
                // checked.
                EngineLoop.Frames(40);
                Assert.Empty(EngineLoop.Exceptions);
                Assert.True(Get<float>(profiler, "curLuaSize") > 0);
                Assert.True(Get<float>(profiler, "curMonoSize") > 0);
                Assert.Equal(4, GUI.Drawn.Count);
                // Each pool count reads -1 in this setup, and the last line repeats debugState.
                Assert.Equal("CSObject: -1\nTemplateAssets: -1\nPooledAssets: -1\nEffect Cache: -1\nUI Cache: -1\nDLLDebugState: dll ok\n", GUI.Drawn[0]);
                Assert.StartsWith("Lua :", GUI.Drawn[1]);
                Assert.StartsWith("Mono :", GUI.Drawn[2]);
                Assert.EndsWith("\nLua Node : 0", GUI.Drawn[3]);

                // The record button records; then the collect button runs the Lua GC, here on garbage that only a
                // collection frees, since the collector is stopped while Lua makes it.
                GUI.Press("记录");
                EngineLoop.Frame();
                Assert.Single(Get<List<float>>(profiler, "luaRecord"));
                KeraLua.Lua state = Get<KeraLua.Lua>(Lua.lua, "lua");
                state.GarbageCollector(KeraLua.LuaGC.Stop, 0);
                state.DoString("for i = 1, 10000 do local t = {} end");
                // Taken while the collector is stopped, so the count still includes the ten
                // thousand discarded tables.
                int before = Lua.lua.LuaGC(LuaGCOptions.LUA_GCCOUNT);
                GUI.Press("GC");
                EngineLoop.Frame();
                // The count has to fall below half of the earlier value, a drop that only a
                // collection of that garbage explains.
                Assert.True(Lua.lua.LuaGC(LuaGCOptions.LUA_GCCOUNT) < before / 2);
            }
            finally
            {
                Lua.lua.Dispose();
                Lua.lua = null;
                // Restores the statics that other tests share.
                Launcher.debugState = string.Empty;
            }
        }

        [Fact]
        public void LoggerOverlayTurnsOffTheDebugTraceAndShowsALoggedErrorOnceEnabled()
        {
            StartApp();
            ELVANORDebug.LYBDEBUG = true;
            LoggerMono logger = new GameObject("Overlays").AddComponent<LoggerMono>();
            // Adding the component clears the LYBDEBUG flag and leaves the component disabled.
            Assert.False(ELVANORDebug.LYBDEBUG);
            Assert.False(logger.enabled);

            // The error is logged while the overlay is disabled. Nothing is drawn until it is
            // enabled, yet the message then appears, so the logger kept it in the meantime.
            Log.Error("the door is stuck");
            EngineLoop.Frame();
            Assert.DoesNotContain(GUI.Drawn, t => t.Contains("the door is stuck"));
            logger.enabled = true;
            EngineLoop.Frame();
            Assert.Contains(GUI.Drawn, t => t.Contains("Error：the door is stuck"));

            // "debug" hides the text and shows it again; "skip" clears it.
            GUI.Press("debug");
            EngineLoop.Frame();
            Assert.Empty(GUI.Drawn);
            GUI.Press("debug");
            EngineLoop.Frame();
            Assert.Contains(GUI.Drawn, t => t.Contains("the door is stuck"));
            GUI.Press("skip");
            // The text is gone only after two frames have passed since skip.
            EngineLoop.Frames(2);
            Assert.Empty(GUI.Drawn);
        }
    }
}
