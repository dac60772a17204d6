/*
 * Draws a recolored copy of the player's sprite on top of the player, blinking it on and off at a
 * fixed period while activated. Update flips the blink state on each interval of the scene clock.
 * Render draws only during the "on" half, temporarily swapping the sprite's color and facing and
 * restoring both afterwards.
 */
using Monocle;
using Celeste.Mod.BelveRel.Backdrops;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Utils;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Celestris {
    class FishHeavenPlayerFlash : Entity {

        private Player player;
        private Color color;
        private float period;

        private bool is_active;
        private bool is_flash;

        public FishHeavenPlayerFlash(Player player, Color color, float period) {
            this.player = player;
            this.color = color;
            this.period = period;
            // Keeps depth at least one less than the player's, so Monocle draws this copy after
            // the player, on top of it.
            if (this.Depth > player.Depth - 1) this.Depth = player.Depth - 1;
            is_active = false;
        }

        public void Activate(bool value) {
            is_active = value;
            // Deactivating also clears the blink, so nothing stays drawn.
            if (!is_active) is_flash = false;
        }

        public override void Update() {
            base.Update();

            if (is_active)
                if (Scene.OnInterval(period))
                    is_flash = !is_flash;

        }

        public override void Render() {

            if (is_flash && player != null) {
                var origin_color = player.Sprite.Color;
                player.Sprite.Color = color;
                // Mirrors the sprite for this one draw so the copy faces left; it is undone right
                // after the draw.
                if (player.Facing == Facings.Left) player.Sprite.Scale.X *= -1;

                player.Sprite.Render();

                player.Sprite.Color = origin_color;
                if (player.Facing == Facings.Left) player.Sprite.Scale.X *= -1;
            }
        }

    }
}
