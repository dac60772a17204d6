/*
 * A non-collidable barrier that pellet shots test by rectangle and bounce off. Each bounce can
 * flash it orange-red, and the flash fades over time when the barrier is marked visible. [Tracked]
 * lets PelletShot find all barriers through the level's Tracker.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    [Tracked(false), CustomEntity("Portal/PelletShotBarrier")]
    class PelletShotBarrier : Solid
    {
        private Rectangle rect;
        bool is_vertical, is_visible;

        float alpha;
        public PelletShotBarrier(EntityData data, Vector2 offset)
            : base(data.Position + offset, data.Width, data.Height, false)
        {
            // The rectangle is taken once from the integer position, so it does not follow later
            // changes to Position.
            rect = new Rectangle((int)Position.X, (int)Position.Y, data.Width, data.Height);
            is_vertical = data.Bool("vertical");
            is_visible = data.Bool("visible");
            alpha = 0.0f;
            this.Collidable = false;
        }

        public override void Update()
        {
            base.Update();
            if (is_visible && alpha > 0.0f)
            {
                // The flash fades at 0.4 per second, so one 0.3 flash lasts 0.75 s.
                alpha -= 0.4f * Engine.DeltaTime;
            }
        }

        public override void Render()
        {
            base.Render();
            if (is_visible)
            {
                Draw.Rect(rect, Color.OrangeRed * alpha);
            }
        }

        public void AddAlpha(float add = 0.3f)
        { 
            alpha += add;
            // Capped at full opacity, so rapid hits cannot push alpha above 1.
            if (alpha > 1.0f) alpha = 1.0f;
        }

        public bool isVertical { get { return is_vertical; } }
        public Rectangle GetRectangle { get { return rect; } }
    }
}
