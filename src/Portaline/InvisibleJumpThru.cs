using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// An undrawn jumpthru that an owner entity keeps on top of itself, so the player can stand on
    /// it (a cube uses one 12 px wide). SetCenter moves it and carries whoever rides it; setting
    /// Center teleports it.
    /// </summary>
    class InvisibleJumpThru : JumpThru
    {
        private Entity owner;
        private bool is_follow_owner_collidable;

        /// <summary>
        /// With is_follow_owner_collidable, it stops being solid whenever its owner does (a dead
        /// cube) and leaves the scene with its owner.
        /// </summary>
        public InvisibleJumpThru(Entity owner, Vector2 center, int width = 12, bool safe = true, bool is_follow_owner_collidable = true)
            : base(center, width, safe)
        {
            this.owner = owner;
            this.is_follow_owner_collidable = is_follow_owner_collidable;
            Center = center;
            Visible = false;
        }

        public override void Update()
        {
            base.Update();
            if (!is_follow_owner_collidable) return;
            if (owner.Scene == null)
                RemoveSelf();
            else
                Collidable = owner.Collidable;
        }

        public void SetCenter(Vector2 center)
        {
            MoveH(center.X - CenterX);
            MoveV(center.Y - CenterY);
        }
    }
}
