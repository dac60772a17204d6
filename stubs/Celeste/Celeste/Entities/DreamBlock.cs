// Stand-in for the host game's DreamBlock: a solid block of the given size (the dream dash is the
// player's; the stand-in has none).
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class DreamBlock : Solid
    {
        public DreamBlock(Vector2 position, float width, float height, Vector2? node, bool fastMoving, bool oneUse, bool below)
            : base(position, width, height, true)
        {
            Depth = below ? 5000 : -11000;
        }

        public DreamBlock(EntityData data, Vector2 offset)
            : this(data.Position + offset, data.Width, data.Height, data.FirstNodeNullable(offset), data.Bool("fastMoving"), data.Bool("oneUse"), data.Bool("below")) { }
    }
}
