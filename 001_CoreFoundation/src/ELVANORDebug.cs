/*
 * A single static switch, off by default, tagged for Lua by Pair.
 */
using UnityEngine;
using CoreFoundation;

namespace CoreFoundation
{
    [Pair("Lua", "ELVANORDebug")]
    public static class ELVANORDebug
    {
        public static bool LYBDEBUG {
            get;
            set;
        } = false;
    }
}
