/*
 * A solid block that shows the ant's color count and toggles it on a dash, relabelling itself and
 * asking the ant to update every block.
 */
using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel {
    [CustomEntity("BelveRel/LangtonLengthBlock")]
    class LangtonLengthBlock : Solid {
        private LangtonAnt lang;
        private Color color;
        private string text;
        private int count_colors;

        public LangtonLengthBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, true) {
            color = Methods.GetColorFromString(data.Attr("color", "White"));
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            lang = (scene as Level).Entities.FindFirst<LangtonAnt>();
            if (lang != null) {
                count_colors = lang.GetCountColors();
                text = "cell types " + count_colors;
                this.OnDashCollide = new DashCollision(this.onDashCollide);
            }
        }

        protected virtual DashCollisionResults onDashCollide(Player player, Vector2 dir) {
            if (lang != null) {
                Audio.Play("event:/portal/Button Arm");
                // Swaps between two counts that sum to 5, so 2 becomes 3 and 3 becomes 2.
                count_colors = 5 - count_colors;
                text = "cell types " + count_colors;
                lang.SetCountColors(count_colors);
                return DashCollisionResults.Rebound;
            } else return DashCollisionResults.NormalCollision;
        }

        public override void Render() {
            base.Render();
            Draw.Rect(Left, Top, Width, Height, Color.Black);
            Draw.HollowRect(Left + 1, Top + 1, Width - 2, Height - 2, color);
            // The text is centered horizontally on the block and drawn 9 pixels above its center.
            Methods.DrawText(Center + new Vector2(-Methods.GetTextLength(text) / 2 - 1, -9), text, color);
        }

        /// <summary>
        /// Called by the ant on every length block after any count change, so all labels show the
        /// clamped count.
        /// </summary>
        public void SetLength(int value) {
            count_colors = value;
            text = "cell types " + count_colors;
        }
    }
}
