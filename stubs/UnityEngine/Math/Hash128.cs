// Stand-in for the Unity engine's Hash128 (UnityEngine): 128 bits read from 32 hex digits.
using System;

namespace UnityEngine
{
    public partial struct Hash128 : IEquatable<Hash128>
    {
        private ulong m_High;
        private ulong m_Low;

        // Reads up to 32 hex digits; missing or non-hex digits count as 0.
        public static Hash128 Parse(string hashString)
        {
            Hash128 hash = new Hash128();
            for (int i = 0; i < 32; i++)
            {
                ulong digit = 0;
                if (hashString != null && i < hashString.Length && Uri.IsHexDigit(hashString[i]))
                {
                    digit = (ulong)Uri.FromHex(hashString[i]);
                }
                if (i < 16)
                {
                    hash.m_High = (hash.m_High << 4) | digit;
                }
                else
                {
                    hash.m_Low = (hash.m_Low << 4) | digit;
                }
            }
            return hash;
        }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.m_High == b.m_High && a.m_Low == b.m_Low; }
        public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }

        public bool Equals(Hash128 other) { return this == other; }
        public override bool Equals(object other) { return other is Hash128 && Equals((Hash128)other); }
        public override int GetHashCode() { return m_High.GetHashCode() ^ m_Low.GetHashCode(); }
    }
}
