/*
 * An invisible, non-collidable solid that stores its placed rectangle and a "shotSetTTL" time
 * (default 0.5) and exposes both through read-only properties.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline {
    [Tracked(false)]
    [CustomEntity("Portal/PelletDisappearBarrier")]
    class PelletDisappearBarrier : Solid {
        Rectangle rect;
        float ttl;

        public PelletDisappearBarrier(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) {
            rect = new Rectangle((int)Position.X, (int)Position.Y, data.Width, data.Height);
            ttl = data.Float("shotSetTTL", 0.5f);
            // With Collidable off, the solid does not block movement and serves only as stored
            // data.
            Collidable = false;
        }

        public Rectangle GetRectangle => rect;
        public float GetTTL => ttl;
    }
}
