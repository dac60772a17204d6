// Stand-in for the host game's NPC: a character standing in the room with its sprite.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class NPC : Entity
    {
        public Sprite Sprite;

        public NPC(Vector2 position) : base(position)
        {
            Depth = 1000;
        }
    }
}
