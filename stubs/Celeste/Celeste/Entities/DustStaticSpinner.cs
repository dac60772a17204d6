// Stand-in for the host game's DustStaticSpinner: a dust bunny that kills the player on touch.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class DustStaticSpinner : Entity
    {
        public DustStaticSpinner(Vector2 position, bool attachToSolid) : base(position)
        {
            Collider = new Circle(6);
            Add(new PlayerCollider(player => player.Die((player.Center - Center).SafeNormalize())));
        }

        public DustStaticSpinner(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("attachToSolid")) { }
    }
}
