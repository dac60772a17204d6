// Stand-in for the loader's generated hooks of the game's LightningBreakerBox: Dashed and Break run
// through these chains.
using Microsoft.Xna.Framework;
using Celeste.Mod.Host;

namespace On.Celeste
{
    public static class LightningBreakerBox
    {
        public delegate global::Celeste.DashCollisionResults orig_Dashed(global::Celeste.LightningBreakerBox self, global::Celeste.Player player, Vector2 direction);
        public delegate global::Celeste.DashCollisionResults hook_Dashed(orig_Dashed orig, global::Celeste.LightningBreakerBox self, global::Celeste.Player player, Vector2 direction);
        private static readonly HookList<hook_Dashed> dashed = new HookList<hook_Dashed>();
        /// <summary>
        /// Unlike the loader's hook events, adding a hook here detours nothing; these hooks run
        /// only through Dashed_Invoke and Break_Invoke.
        /// </summary>
        public static event hook_Dashed Dashed { add => dashed.Add(value); remove => dashed.Remove(value); }
        internal static global::Celeste.DashCollisionResults Dashed_Invoke(global::Celeste.LightningBreakerBox self, global::Celeste.Player player, Vector2 direction) =>
            dashed.Fold<orig_Dashed>((s, p, d) => s.orig_Dashed(p, d), (h, o) => (s, p, d) => h(o, s, p, d))(self, player, direction);

        public delegate void orig_Break(global::Celeste.LightningBreakerBox self);
        public delegate void hook_Break(orig_Break orig, global::Celeste.LightningBreakerBox self);
        private static readonly HookList<hook_Break> @break = new HookList<hook_Break>();
        public static event hook_Break Break { add => @break.Add(value); remove => @break.Remove(value); }
        internal static void Break_Invoke(global::Celeste.LightningBreakerBox self) =>
            @break.Fold<orig_Break>(s => s.orig_Break(), (h, o) => s => h(o, s))(self);
    }
}
