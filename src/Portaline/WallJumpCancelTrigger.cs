/*
 * Disables wall jumps while the player is inside by hooking Player.WallJumpCheck with a handler
 * that returns false without calling the original. Entering adds the hook and leaving takes it
 * off. Removal or scene end also takes it off if it is still on, and is_active records whether
 * this trigger currently holds the hook.
 */
using Celeste.Mod.Entities;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("BelveRel/WallJumpCancelTrigger")]
    internal class WallJumpCancelTrigger : Trigger
    {
        private bool is_active;

        public WallJumpCancelTrigger(EntityData data, Microsoft.Xna.Framework.Vector2 offset) : base(data, offset)
        {
        }

        public override void OnEnter(Player player)
        {
            is_active = true;
            // The hook is global to all players until it is taken off, so OnLeave, Removed or
            // SceneEnd must pair with this.
            On.Celeste.Player.WallJumpCheck += onPlayerWallJumpCheck;
        }

        public override void OnLeave(Player player)
        {
            On.Celeste.Player.WallJumpCheck -= onPlayerWallJumpCheck;
            is_active = false;
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            ReleaseHook();
        }

        public override void SceneEnd(Scene scene)
        {
            base.SceneEnd(scene);
            ReleaseHook();
        }

        private void ReleaseHook()
        {
            // The is_active guard avoids a second removal after OnLeave has already taken the hook
            // off.
            if (is_active)
            {
                On.Celeste.Player.WallJumpCheck -= onPlayerWallJumpCheck;
                is_active = false;
            }
        }

        /// <summary>
        /// Because the handler is static, adding and removing it refer to equal delegates.
        /// Returning false makes every wall-jump check fail for any player while the hook is on.
        /// </summary>
        private static bool onPlayerWallJumpCheck(On.Celeste.Player.orig_WallJumpCheck orig, Player self, int dir)
        {
            return false;
        }
    }
}
