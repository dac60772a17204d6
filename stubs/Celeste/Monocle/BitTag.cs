// Stand-in for the engine's entity tags: each BitTag is one bit of Entity.Tag.
using System;
using System.Collections.Generic;

namespace Monocle
{
    public class BitTag
    {
        private static int totalTags;
        internal static readonly Dictionary<string, BitTag> byName = new Dictionary<string, BitTag>();
        public int ID;
        public int Value;
        public string Name;

        public BitTag(string name)
        {
            ID = totalTags++;
            Value = 1 << ID;
            Name = name;
            byName[name] = this;
        }

        public static BitTag Get(string name) => byName[name];
        public static implicit operator int(BitTag tag) => tag.Value;
    }
}
