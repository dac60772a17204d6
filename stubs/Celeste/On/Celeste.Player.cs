// Stand-in for the loader's generated hooks of the game's Player: Update, Die, DashBegin, DashEnd,
// DashCoroutine and WallJumpCheck run through these chains.
using System.Collections;
using Microsoft.Xna.Framework;
using Celeste.Mod.Host;

namespace On.Celeste
{
    public static class Player
    {
        public delegate void orig_Update(global::Celeste.Player self);
        public delegate void hook_Update(orig_Update orig, global::Celeste.Player self);
        private static readonly HookList<hook_Update> update = new HookList<hook_Update>();
        /// <summary>
        /// The loader's hook events detour the game method itself, but adding a hook here only
        /// stores it. Each method's hooks run only when that method's _Invoke is called, for
        /// example Update_Invoke.
        /// </summary>
        public static event hook_Update Update { add => update.Add(value); remove => update.Remove(value); }
        internal static void Update_Invoke(global::Celeste.Player self) =>
            update.Fold<orig_Update>(s => s.orig_Update(), (h, o) => s => h(o, s))(self);

        public delegate global::Celeste.PlayerDeadBody orig_Die(global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
        public delegate global::Celeste.PlayerDeadBody hook_Die(orig_Die orig, global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats);
        private static readonly HookList<hook_Die> die = new HookList<hook_Die>();
        public static event hook_Die Die { add => die.Add(value); remove => die.Remove(value); }
        internal static global::Celeste.PlayerDeadBody Die_Invoke(global::Celeste.Player self, Vector2 direction, bool evenIfInvincible, bool registerDeathInStats) =>
            die.Fold<orig_Die>((s, d, e, r) => s.orig_Die(d, e, r), (h, o) => (s, d, e, r) => h(o, s, d, e, r))(self, direction, evenIfInvincible, registerDeathInStats);

        public delegate void orig_DashBegin(global::Celeste.Player self);
        public delegate void hook_DashBegin(orig_DashBegin orig, global::Celeste.Player self);
        private static readonly HookList<hook_DashBegin> dashBegin = new HookList<hook_DashBegin>();
        public static event hook_DashBegin DashBegin { add => dashBegin.Add(value); remove => dashBegin.Remove(value); }
        internal static void DashBegin_Invoke(global::Celeste.Player self) =>
            dashBegin.Fold<orig_DashBegin>(s => s.orig_DashBegin(), (h, o) => s => h(o, s))(self);

        public delegate void orig_DashEnd(global::Celeste.Player self);
        public delegate void hook_DashEnd(orig_DashEnd orig, global::Celeste.Player self);
        private static readonly HookList<hook_DashEnd> dashEnd = new HookList<hook_DashEnd>();
        public static event hook_DashEnd DashEnd { add => dashEnd.Add(value); remove => dashEnd.Remove(value); }
        internal static void DashEnd_Invoke(global::Celeste.Player self) =>
            dashEnd.Fold<orig_DashEnd>(s => s.orig_DashEnd(), (h, o) => s => h(o, s))(self);

        public delegate IEnumerator orig_DashCoroutine(global::Celeste.Player self);
        public delegate IEnumerator hook_DashCoroutine(orig_DashCoroutine orig, global::Celeste.Player self);
        private static readonly HookList<hook_DashCoroutine> dashCoroutine = new HookList<hook_DashCoroutine>();
        public static event hook_DashCoroutine DashCoroutine { add => dashCoroutine.Add(value); remove => dashCoroutine.Remove(value); }
        internal static IEnumerator DashCoroutine_Invoke(global::Celeste.Player self) =>
            dashCoroutine.Fold<orig_DashCoroutine>(s => s.orig_DashCoroutine(), (h, o) => s => h(o, s))(self);

        public delegate bool orig_WallJumpCheck(global::Celeste.Player self, int dir);
        public delegate bool hook_WallJumpCheck(orig_WallJumpCheck orig, global::Celeste.Player self, int dir);
        private static readonly HookList<hook_WallJumpCheck> wallJumpCheck = new HookList<hook_WallJumpCheck>();
        public static event hook_WallJumpCheck WallJumpCheck { add => wallJumpCheck.Add(value); remove => wallJumpCheck.Remove(value); }
        internal static bool WallJumpCheck_Invoke(global::Celeste.Player self, int dir) =>
            wallJumpCheck.Fold<orig_WallJumpCheck>((s, d) => s.orig_WallJumpCheck(d), (h, o) => (s, d) => h(o, s, d))(self, dir);
    }
}
