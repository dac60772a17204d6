/*
 * A solid block that, on a dash, replaces the ant's rule with a random one and restarts the ant
 * from a blank grid.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel {
    [CustomEntity("BelveRel/LangtonRandomizeBlock")]
    class LangtonRandomizeBlock : Solid {
        private LangtonAnt lang;
        private Color color;
        private string text;
        private int length_min, length_max;

        public LangtonRandomizeBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) {
            color = Methods.GetColorFromString(data.Attr("color", "White"));
            text = data.Attr("text", "RANDOMIZE");
            length_min = data.Int("minLength", 2);
            length_max = data.Int("maxLength", 3);
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            lang = (scene as Level).Entities.FindFirst<LangtonAnt>();
            if (lang != null) {
                this.OnDashCollide = new DashCollision(this.onDashCollide);
            }
        }

        protected virtual DashCollisionResults onDashCollide(Player player, Vector2 dir) {
            if (lang != null) {
                Audio.Play("event:/portal/Button Arm");
                // Next's upper bound is exclusive, so the +1 makes maxLength reachable: the
                // defaults 2 and 3 pick a length of 2 or 3.
                int cur_length = Methods.GetRandomizer().Next(length_min, length_max + 1);
                lang.SetCountColors(cur_length);
                for (int i = 0; i < cur_length; i++) {
                    // Each new color gets a turn from 0 to 7, and each matching direction block is
                    // updated through the ant.
                    lang.SetDirection(i, Methods.GetRandomizer().Next(0, 8));
                }
                // Clearing last makes the new rule start from an empty grid with the ant at the
                // center; whether the ant is stopped is left as it was.
                lang.Clear();
                return DashCollisionResults.Rebound;
            } else return DashCollisionResults.NormalCollision;
        }

        public override void Render() {
            base.Render();
            Draw.Rect(Left, Top, Width, Height, Color.Black);
            Draw.HollowRect(Left + 1, Top + 1, Width - 2, Height - 2, color);
            Methods.DrawText(Center + new Vector2(-Methods.GetTextLength(text) / 2 - 1, -9), text, color);
        }
    }
}
