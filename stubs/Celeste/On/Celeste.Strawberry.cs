// Stand-in for the loader's generated hooks of the game's Strawberry: OnCollect runs through this chain.
using Celeste.Mod.Host;

namespace On.Celeste
{
    public static class Strawberry
    {
        public delegate void orig_OnCollect(global::Celeste.Strawberry self);
        public delegate void hook_OnCollect(orig_OnCollect orig, global::Celeste.Strawberry self);
        private static readonly HookList<hook_OnCollect> onCollect = new HookList<hook_OnCollect>();
        public static event hook_OnCollect OnCollect { add => onCollect.Add(value); remove => onCollect.Remove(value); }
        internal static void OnCollect_Invoke(global::Celeste.Strawberry self) =>
            onCollect.Fold<orig_OnCollect>(s => s.orig_OnCollect(), (h, o) => s => h(o, s))(self);
    }
}
