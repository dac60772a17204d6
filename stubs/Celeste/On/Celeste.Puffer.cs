// Stand-in for the loader's generated hooks of the game's Puffer: Explode runs through this chain.
using Celeste.Mod.Host;

namespace On.Celeste
{
    public static class Puffer
    {
        public delegate void orig_Explode(global::Celeste.Puffer self);
        public delegate void hook_Explode(orig_Explode orig, global::Celeste.Puffer self);
        private static readonly HookList<hook_Explode> explode = new HookList<hook_Explode>();
        public static event hook_Explode Explode { add => explode.Add(value); remove => explode.Remove(value); }
        internal static void Explode_Invoke(global::Celeste.Puffer self) =>
            explode.Fold<orig_Explode>(s => s.orig_Explode(), (h, o) => s => h(o, s))(self);
    }
}
