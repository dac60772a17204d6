/*
 * A solid block that shows and edits one turn amount of the level's first Langton ant, chosen by
 * its color index. Awake copies that slot's turn, enabled state and color from the ant; each dash
 * while enabled advances the turn and sends it to the ant, which passes it back to every block
 * with the same index.
 */
using System;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste.Mod.BelveRel {
    [CustomEntity("BelveRel/LangtonDirectionBlock")]
    class LangtonDirectionBlock : Solid {
        private LangtonAnt lang;
        private MTexture texture, texture_background;
        private Color color;
        private int index, direction;
        private bool is_enabled;
        private static string[] MASS_DIRS = { "F", "RF", "R", "RB", "B", "LB", "L", "LF" };

        public LangtonDirectionBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) {
            index = data.Int("colorIndex", 0);
            color = Color.White;
            texture_background = GFX.Game["Evidence02/objects_mitaro/langton_back"];
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            lang = (scene as Level).Entities.FindFirst<LangtonAnt>();
            if (lang != null) {
                direction = lang.GetDirection(index);
                is_enabled = lang.isEnabled(index);
                texture = GFX.Game["Evidence02/objects_mitaro/langton_arrow"];
                color = lang.GetColor(index);
                if (color == Color.Black) color = Color.White;
                // Without an ant the handler is not assigned and the block stays disabled, so
                // Render uses only the background texture.
                this.OnDashCollide = new DashCollision(this.onDashCollide);
            }
        }

        protected virtual DashCollisionResults onDashCollide(Player player, Vector2 dir) {
            if (lang != null && is_enabled) {
                Audio.Play("event:/portal/Button Arm");
                // Cycles 0 through 7, so a dash at 7 wraps to 0, no turn.
                direction = (direction + 1 >= 8 ? 0 : direction + 1);
                lang.SetDirection(index, direction);
                return DashCollisionResults.Rebound;
            } else return DashCollisionResults.NormalCollision;
        }

        public override void Render() {
            base.Render();
            if (is_enabled) {
                texture_background.DrawCentered(Center, color);
                // Rotation is an eighth of a full turn per step: direction 2 gives pi/2, a quarter
                // turn.
                texture.DrawCentered(Center, Color.White, 1.0f, (float) (2f * Math.PI * direction) / 8f);
                Methods.DrawText(Center + new Vector2(-3, 10), direction.ToString(), color);
            } else {
                texture_background.DrawCentered(Center, Color.Gainsboro);
                Methods.DrawText(Center + new Vector2(-3, 10), "X", Color.Gainsboro);
            }
        }

        public void Enable(bool value) {
            is_enabled = value;
        }

        public void SetDirection(int value) {
            direction = value;
        }

        public int GetIndex => index;
    }
}
