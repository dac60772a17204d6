// Stand-in for the loader's generated hooks of the game's Key: OnPlayer runs through this chain.
using Celeste.Mod.Host;

namespace On.Celeste
{
    public static class Key
    {
        public delegate void orig_OnPlayer(global::Celeste.Key self, global::Celeste.Player player);
        public delegate void hook_OnPlayer(orig_OnPlayer orig, global::Celeste.Key self, global::Celeste.Player player);
        private static readonly HookList<hook_OnPlayer> onPlayer = new HookList<hook_OnPlayer>();
        /// <summary>
        /// Unlike the loader's hook events, adding one here applies no detour; it runs only through
        /// OnPlayer_Invoke.
        /// </summary>
        public static event hook_OnPlayer OnPlayer { add => onPlayer.Add(value); remove => onPlayer.Remove(value); }
        internal static void OnPlayer_Invoke(global::Celeste.Key self, global::Celeste.Player player) =>
            onPlayer.Fold<orig_OnPlayer>((s, p) => s.orig_OnPlayer(p), (h, o) => (s, p) => h(o, s, p))(self, player);
    }
}
