// Stand-in for the host game's SlashFx: a slash effect; it only draws, and the stand-in draws nothing,
// so a burst leaves nothing behind.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class SlashFx : Entity
    {
        private SlashFx() { }

        public static void Burst(Vector2 position, float direction) { }
    }
}
