// Stand-in for the loader's generated hooks of the game's Level: LoadLevel and End run through these chains.
using Celeste.Mod.Host;

namespace On.Celeste
{
    public static class Level
    {
        public delegate void orig_LoadLevel(global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
        public delegate void hook_LoadLevel(orig_LoadLevel orig, global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader);
        private static readonly HookList<hook_LoadLevel> loadLevel = new HookList<hook_LoadLevel>();
        /// <summary>
        /// Adding a hook applies no detour, unlike the loader's events; hooks run only when
        /// LoadLevel_Invoke or End_Invoke is called.
        /// </summary>
        public static event hook_LoadLevel LoadLevel { add => loadLevel.Add(value); remove => loadLevel.Remove(value); }
        internal static void LoadLevel_Invoke(global::Celeste.Level self, global::Celeste.Player.IntroTypes playerIntro, bool isFromLoader) =>
            loadLevel.Fold<orig_LoadLevel>((s, i, l) => s.orig_LoadLevel(i, l), (h, o) => (s, i, l) => h(o, s, i, l))(self, playerIntro, isFromLoader);

        public delegate void orig_End(global::Celeste.Level self);
        public delegate void hook_End(orig_End orig, global::Celeste.Level self);
        private static readonly HookList<hook_End> end = new HookList<hook_End>();
        public static event hook_End End { add => end.Add(value); remove => end.Remove(value); }
        internal static void End_Invoke(global::Celeste.Level self) =>
            end.Fold<orig_End>(s => s.orig_End(), (h, o) => s => h(o, s))(self);
    }
}
