/*
 * Hooks strawberry collection so that, after the game's own handling, every TeleportTalker in the
 * level is passed the berry's ID. Load and Unload must be called in pairs so the hook is added
 * once and removed once.
 */
using Celeste;
using Celeste.Mod.BelveRel.Celestris;
using Monocle;
using Celeste.Mod.Helpers;
using Microsoft.Xna.Framework;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;

namespace Celeste.Mod.BelveRel {
    class MitaroController {
        public static void Load() {
            On.Celeste.Strawberry.OnCollect += onStrawberryCollect;
        }

        public static void Unload() {
            On.Celeste.Strawberry.OnCollect -= onStrawberryCollect;
        }

        private static void onStrawberryCollect(On.Celeste.Strawberry.orig_OnCollect orig, Strawberry self) {
            // orig runs first, so the berry is already collected before any talker reacts.
            orig(self);
            foreach (TeleportTalker talker in self.SceneAs<Level>().Entities.FindAll<TeleportTalker>()) {
                talker.OnBerryCollect(self.ID);
            }
        }
    }
}
