// Stand-in for the Lua binding's C# side (tolua's LuaInterface: LuaState, LuaGCOptions, ObjectTranslator) and the
// game's holder of its main state (Lua.lua). A LuaState is a real Lua 5.4 state from KeraLua; its garbage
// collector answers LuaGC. Each state has a translator whose objectsBackMap holds the C# objects pushed to Lua.
using System;
using System.Collections.Generic;

namespace LuaInterface
{
    /// <summary>The Lua garbage collector's options, with Lua's own values.</summary>
    public enum LuaGCOptions
    {
        LUA_GCCOLLECT = 2,
        LUA_GCCOUNT = 3
    }

    public class LuaState : IDisposable
    {
        private readonly KeraLua.Lua lua = new KeraLua.Lua();
        private readonly ObjectTranslator translator = new ObjectTranslator();

        public LuaState()
        {
            ObjectTranslator.translators[this.lua.Handle] = this.translator;
            ObjectTranslator.translators[IntPtr.Zero] = this.translator;
        }

        /// <summary>Runs the collector: LUA_GCCOUNT gives the memory in use in KB.</summary>
        public int LuaGC(LuaGCOptions what, int data = 0)
        {
            return this.lua.GarbageCollector((KeraLua.LuaGC)what, data);
        }

        public void Dispose()
        {
            ObjectTranslator.translators.Remove(this.lua.Handle);
            if (ObjectTranslator.translators.TryGetValue(IntPtr.Zero, out ObjectTranslator main) && main == this.translator)
            {
                ObjectTranslator.translators.Remove(IntPtr.Zero);
            }

            this.lua.Dispose();
        }
    }

    public class ObjectTranslator
    {
        internal static readonly Dictionary<IntPtr, ObjectTranslator> translators = new Dictionary<IntPtr, ObjectTranslator>();

        /// <summary>The C# objects pushed to Lua, each with its index there.</summary>
        public readonly Dictionary<object, int> objectsBackMap = new Dictionary<object, int>();

        /// <summary>The translator of a state's handle; IntPtr.Zero gives the last state made; null when none.</summary>
        public static ObjectTranslator Get(IntPtr state)
        {
            ObjectTranslator translator;
            translators.TryGetValue(state, out translator);
            return translator;
        }
    }

    /// <summary>The game's holder of its main Lua state: the game sets it when it starts Lua.</summary>
    public static class Lua
    {
        public static LuaState lua;
    }
}
