/*
 * A 32 by 16 solid block that draws one texture chosen by its "color" attribute. Destroy plays a
 * break sound, bursts three sprays of crystal debris in that color across its width and removes
 * the block.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline {
    [CustomEntity("Portal/PelletDestructiveBlock")]
    class PelletDestructiveBlock : Solid {

        MTexture texture;
        Color color;

        /// <summary>
        /// Subtracting (16, 8), half of the 32 by 16 size, makes the placed position the block's
        /// center.
        /// </summary>
        public PelletDestructiveBlock(EntityData data, Vector2 offset, EntityID id) : base(data.Position + offset - new Vector2(16, 8), 32f, 16f, true) {
            string color_name = data.Attr("color", "Red");
            // The tint lookup gets the name with "bluelight" replaced by "blue", while the texture
            // path below uses the raw name lowercased.
            color = Methods.GetColorFromString(color_name.Replace("bluelight", "blue").LikeName());
            texture = GFX.Game["Evidence02/objects_portal/pellet_block/" + color_name.ToLower()];
        }

        public void Destroy() {
            Audio.Play("event:/game/general/wall_break_dirt");
            CrystalDebris.Burst(Center, color, false);
            // The other two bursts sit 8 px left and right of center, spreading the debris along
            // the block's width.
            CrystalDebris.Burst(Center + new Vector2(-8, 0), color, false);
            CrystalDebris.Burst(Center + new Vector2(+8, 0), color, false);
            RemoveSelf();
        }

        public override void Render() {
            texture.Draw(Position);
        }
    }
}
