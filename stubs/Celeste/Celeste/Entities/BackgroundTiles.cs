// Stand-in for the host game's BackgroundTiles: the room's background tile layer; it draws nothing
// here, and the mod only hides and shows it.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class BackgroundTiles : Entity
    {
        public BackgroundTiles(Vector2 position) : base(position)
        {
            Depth = 10000;
        }
    }
}
