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
            ObjectTranslator.main = this.translator;
        }

        /// <summary>Runs the collector: LUA_GCCOUNT gives the memory in use in KB.</summary>
        public int LuaGC(LuaGCOptions what, int data = 0)
        {
            return this.lua.GarbageCollector((KeraLua.LuaGC)what, data);
        }

        public void Dispose()
        {
            if (ObjectTranslator.main == this.translator)
            {
                ObjectTranslator.main = null;
            }

            this.lua.Dispose();
        }
    }

    public class ObjectTranslator
    {
        internal static ObjectTranslator main;

        /// <summary>The C# objects pushed to Lua, each with its index there.</summary>
        public readonly Dictionary<object, int> objectsBackMap = new Dictionary<object, int>();

        /// <summary>The translator of the state made last (the game's one state; the project asks with IntPtr.Zero);
        /// null when none.</summary>
        public static ObjectTranslator Get(IntPtr state)
        {
            return main;
        }
    }

    /// <summary>The game's holder of its main Lua state: the game sets it when it starts Lua.</summary>
    public static class Lua
    {
        public static LuaState lua;
    }
}
