// Stand-in for the host game's Lookout (the telescope): stands where placed; the mod checks the
// player's distance to it.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Lookout : Entity
    {
        public Lookout(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Depth = -8500;
        }
    }
}
