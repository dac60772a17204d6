// Stand-in for the host game's DashBlock: a solid that breaks when dashed into (if it may be) or when
// Break is called; a permanent one stays broken for the session.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class DashBlock : Solid
    {
        private readonly EntityID id;
        private readonly bool permanent;
        private readonly bool canDash;

        public DashBlock(Vector2 position, char tiletype, float width, float height, bool blendIn, bool permanent, bool canDash, EntityID id)
            : base(position, width, height, true)
        {
            this.id = id;
            this.permanent = permanent;
            this.canDash = canDash;
            OnDashCollide = OnDashed;
        }

        public DashBlock(EntityData data, Vector2 offset, EntityID id)
            : this(data.Position + offset, data.Char("tiletype", '3'), data.Width, data.Height, data.Bool("blendin"), data.Bool("permanent", true), data.Bool("canDash", true), id) { }

        private DashCollisionResults OnDashed(Player player, Vector2 direction)
        {
            if (!canDash) return DashCollisionResults.NormalCollision;
            Break(player.Center, direction);
            return DashCollisionResults.Rebound;
        }

        public void Break(Vector2 from, Vector2 direction, bool playSound = true, bool playDebrisSound = true)
        {
            if (!Collidable) return;
            Collidable = false;
            if (playSound) Audio.Play("event:/game/general/wall_break_stone", Position);
            if (permanent) SceneAs<Level>()?.Session.DoNotLoad.Add(id);
            RemoveSelf();
        }
    }
}
