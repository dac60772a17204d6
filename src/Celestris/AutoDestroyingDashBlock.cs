/*
 * Builds an invisible breakable block that counts down a delay and then shatters itself through
 * DashBlock's Break. It takes its bounds either from explicit values or from an existing Solid's
 * position and size. Both constructors set the same three fields and hide the block, so the
 * countdown starts with the first Update either way.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
    class AutoDestroyingDashBlock : DashBlock
    {
        private Vector2 from;
        private float time;
        private bool is_play_sound;

        /// <summary>
        /// Every instance gets the ID 0 in the current room.
        /// </summary>
        public AutoDestroyingDashBlock(Level level, Vector2 position, char tiletype, float width, float height, bool is_play_sound, Vector2 from, float time = 0f) : base(position, tiletype, width, height, true, true, true, new EntityID(level.Session.Level, 0)) 
        {
            this.from = from;
            this.time = time;
            this.is_play_sound = is_play_sound;
            this.Visible = false;
        }

        public AutoDestroyingDashBlock(Level level, Solid solid, char tiletype, bool is_play_sound, Vector2 from, float time = 0f) : base(solid.Position, tiletype, solid.Width, solid.Height, true, true, true, new EntityID(level.Session.Level, 0))
        {
            this.from = from;
            this.time = time;
            this.is_play_sound = is_play_sound;
            this.Visible = false;
        }

        public override void Update()
        {
            base.Update();

            // The delay is in seconds. A delay of 0.5 reaches Break after roughly 30 frames at 60
            // fps, and the default of 0 reaches it on the first Update.
            this.time -= Engine.DeltaTime;
            if (this.time <= 0f) {
                // Debris is sent from `from` in the fixed rightward direction (1, 0).
                base.Break(this.from, new Vector2(1f, 0f), this.is_play_sound, true);
            }
        }
    }
}
