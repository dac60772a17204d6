/*
 * Draws a sign that shows one of two textures, found or idle, for the bird number set in the map
 * data. It checks the save data once, when it is added to the scene. A later call to Activate
 * switches it to the found texture straight away.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/BirdSign")]
    class BirdSign : Entity
    {
        private MTexture texture;
        private int bird_index;
        private bool is_bird_catched;

        public BirdSign(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            bird_index = data.Int("birdIndex");

            // A very low depth draws the sign in front of almost every other entity.
            Depth = -9999999;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            // The index is read in the constructor, so it is already set when the save data is
            // checked here.
            is_bird_catched = BelveRelModule.Instance.SaveData.PortalCollectedBirdIndexes.Contains(bird_index);
            texture = GFX.Game[$"Evidence02/objects_portal/bird_sign/{(is_bird_catched ? "found00" : "idle00")}"];
        }

        public override void Render()
        {
            texture.DrawCentered(Position);
        }

        /// <summary>
        /// This updates only the shown texture. It never writes the index into the save data.
        /// </summary>
        public void Activate()
        {
            is_bird_catched = true;
            texture = GFX.Game[$"Evidence02/objects_portal/bird_sign/found00"];
        }

        public int GetBirdIndex => bird_index;
    }
}
