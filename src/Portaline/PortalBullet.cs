using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// The portal gun's shot. It moves like the aim ray, X and then Y each frame, so it meets the
    /// wall where the preview showed. Where it enters a solid it opens its colour's portal (the old
    /// one closes) or, on a refused spot, splats; it is gone either way, and also outside the room.
    /// </summary>
    class PortalBullet : Entity
    {
        private Level level;
        private Vector2 speed;
        private bool is_blue;

        public PortalBullet(Vector2 position, Vector2 speed, bool is_blue) : base(position)
        {
            this.speed = speed;
            this.is_blue = is_blue;
            Collider = new Hitbox(4f, 4f, -2f, -2f);
            Depth = -9999998;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);
            level = scene as Level;
        }

        public override void Update()
        {
            base.Update();
            Vector2 step = speed * Engine.DeltaTime;
            X += step.X;
            if (CheckHit(true, step)) return;
            Y += step.Y;
            if (CheckHit(false, step)) return;
            if (!level.IsInBounds(Position))
                RemoveSelf();
        }

        private bool CheckHit(bool is_horizontal, Vector2 step)
        {
            Solid solid = level.CollideFirst<Solid>(Position);
            if (solid == null)
                return false;
            BulletCollideResult result = PortalController.GetBulletCollisionResult(level, solid, is_horizontal, Position, step, true, is_blue,
                out _, out Vector2 portal_center, out _);
            if (result == BulletCollideResult.Nothing)
                return false;
            if (result == BulletCollideResult.Destroy)
            {
                SoundController.PlaySound(new[] { SoundController.BULLET_COLLIDE_SPLAT1, SoundController.BULLET_COLLIDE_SPLAT2, SoundController.BULLET_COLLIDE_SPLAT3 });
                for (int i = 0; i < 2; i++)
                    level.ParticlesFG.Emit(ParticleTypes.Dust, Position, is_blue ? Color.RoyalBlue : Color.OrangeRed);
                CustomLogger.Log("PortalBullet", $"{(is_blue ? "blue" : "red")} portal refused at {(int)portal_center.X},{(int)portal_center.Y}");
            }
            RemoveSelf();
            return true;
        }

        /// <summary>
        /// A removed shot (a clear trigger, a grill) stays in the level until the frame ends; it
        /// stops at once, so it opens nothing.
        /// </summary>
        public new void RemoveSelf()
        {
            Active = false;
            base.RemoveSelf();
        }

        public override void Render()
        {
            Draw.Rect(X - 2f, Y - 2f, 4f, 4f, is_blue ? Color.RoyalBlue : Color.OrangeRed);
        }

        public bool isBluePortal => is_blue;
    }
}
