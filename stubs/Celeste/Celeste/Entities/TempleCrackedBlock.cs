// Stand-in for the host game's TempleCrackedBlock: a solid that goes away when Break is called; a
// persistent one stays broken for the session.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class TempleCrackedBlock : Solid
    {
        private readonly EntityID eid;
        private readonly bool persistent;

        public TempleCrackedBlock(EntityID eid, Vector2 position, float width, float height, bool persistent) : base(position, width, height, true)
        {
            this.eid = eid;
            this.persistent = persistent;
        }

        public TempleCrackedBlock(EntityID eid, EntityData data, Vector2 offset)
            : this(eid, data.Position + offset, data.Width, data.Height, data.Bool("persistent")) { }

        public void Break(Vector2 from)
        {
            if (!Collidable) return;
            Collidable = false;
            Audio.Play("event:/game/05_mirror_temple/crackedwall_vanish", Center);
            if (persistent) SceneAs<Level>()?.Session.DoNotLoad.Add(eid);
            RemoveSelf();
        }
    }
}
