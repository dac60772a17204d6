/*
 * Draws a final bird sign that cross-fades from its idle texture to its found texture after
 * Activate is called. Update advances a shared alpha and Render blends the two textures with it.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/BirdSignFinal")]
    class BirdSignFinal : Entity
    {
        private MTexture texture_based;
        private MTexture texture_activate;
        private int bird_index;

        private float alpha;

        private bool is_activated;

        public BirdSignFinal(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            bird_index = data.Int("birdIndex");

            texture_based = GFX.Game[$"Evidence02/objects_portal/bird_sign_final/idle00"];
            texture_activate = GFX.Game[$"Evidence02/objects_portal/bird_sign_final/found00"];

            Depth = -9999999;
        }

        public override void Update()
        {
            base.Update();

            if(is_activated && alpha < 1f)
            {
                // Alpha rises from 0 to 1 in about 0.4 s. The last step can go slightly past 1,
                // and Render then draws only the found texture.
                alpha += Engine.DeltaTime / 0.4f;
            }
        }

        public override void Render()
        {
            // While the fade runs, both textures are drawn with alphas that add up to 1. At alpha
            // 0.25, for example, the idle texture is drawn at 0.75 and the found texture at 0.25.
            if(alpha < 1f)
            {
                texture_based.DrawCentered(Position, Color.White * (1 - alpha));
            }

            if(alpha > 0f)
            {
                texture_activate.DrawCentered(Position, Color.White * alpha);
            }
        }

        public void Activate()
        {
            is_activated = true;
        }

        public int GetBirdIndex => bird_index;
    }
}
