/*
 * A rectangular barrier that shots bounce off. It is not collidable, so BasedShot.Update finds it
 * instead: it tests each shot against GetRectangle and IsApproached, flips one speed component
 * according to isVertical, and calls AddAlpha to flash the barrier. Update then fades the flash
 * back toward the 0.1 resting alpha.
 */
using Celeste.Mod.BelveRel.Celestris;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel {
    [CustomEntity("BelveRel/BadelineShotBarrier")]
    class BadelineShotBarrier : Solid {
        private Rectangle rect;
        private bool is_vertical;
        private float alpha;

        public BadelineShotBarrier(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
        {
            rect = new Rectangle((int)base.Position.X, (int)base.Position.Y, data.Width, data.Height);
            is_vertical = data.Bool("vertical", false);
            alpha = 0.1f;
            // Turned off so no actor's movement stops against it; shots detect it by its rectangle
            // instead.
            this.Collidable = false;
        }

        public override void Update()
        {
            base.Update();
            // Fades at 0.4 per second, so going from the 1.0 cap down to 0.1 takes about 2.25
            // seconds.
            if (alpha > 0.1f) alpha -= 0.4f * Engine.DeltaTime;
        }

        public override void Render()
        {
            base.Render();
            Draw.Rect(rect, Color.DarkViolet * alpha);
            // The outline alpha is 2a−0.2, which is zero at the resting 0.1. It shows only during
            // a flash and is stronger than the fill: at a=0.5 the outline is 0.8 against a fill of
            // 0.5.
            if (alpha > 0.1f) Draw.HollowRect(rect, Color.DarkViolet * (2 * alpha - 0.2f));
        }

        public void AddAlpha(float add)
        {
            alpha += add;
            if (alpha > 1) alpha = 1f;
        }
        public bool isVertical {
            get { return is_vertical; }
        }
        public Rectangle GetRectangle
        {
            get { return rect; }
        }
        /// <summary>
        /// A body stays inside the barrier for several frames. Only a frame in which it still moves
        /// toward the barrier's middle bounces it.
        /// </summary>
        public bool IsApproached(Vector2 point, Vector2 speed)
        {
            // Example: a vertical barrier is centered at x=100, and a point at x=90 has
            // speed.X=+60. The product is 10·60>0, so it bounces. After the flip to −60 the
            // product is negative, so later frames inside the barrier do not flip it back.
            return is_vertical ? (rect.Center.X - point.X) * speed.X > 0 : (rect.Center.Y - point.Y) * speed.Y > 0;
        }
    }
}
