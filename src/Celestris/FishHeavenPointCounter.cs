/*
 * Shows a "-N" point label floating above the player for 0.6 seconds after SetPoints, then hands
 * the same text to Methods.DrawTextOnPlayer and clears the count. Render draws while count_points
 * is positive, using the centering offset that SetPoints computes. A zero or negative count draws
 * nothing and never expires.
 */
using Monocle;
using Celeste.Mod.BelveRel.Backdrops;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Utils;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Celestris {
    class FishHeavenPointCounter : Entity {

        private Player player;
        private Color color;
        private float dx, dy;
        private float timer_release = 0f;
        private int count_points = 0;

        public FishHeavenPointCounter(Player player, Color color, float dy = 26) {
            this.player = player;
            this.color = color;
            this.dy = dy;
        }

        public void SetPoints(int value) {
            count_points = value;
            // Negative half the text width centers the label; for 25 it measures "-25", the same
            // string Render draws.
            dx = -Methods.GetTextLength("-" + count_points.ToString()) / 2;
            timer_release = .6f;
        }

        public override void Update() {
            base.Update();

            if (count_points > 0) {
                timer_release -= Engine.DeltaTime;
                if (timer_release <= 0) {
                    Methods.DrawTextOnPlayer(player, "-" + count_points.ToString(), color, 16);
                    count_points = 0;
                }
            }
        }

        public override void Render() {
            
            if (count_points > 0 && player != null) {
                Methods.DrawText(player.Center + new Vector2(dx, -dy), "-" + count_points.ToString(), color);
            }

        }

    }
}
