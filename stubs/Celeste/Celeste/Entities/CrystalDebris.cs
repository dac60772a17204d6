// Stand-in for the host game's CrystalDebris: the shards of a broken crystal; they only draw, and the
// stand-in draws nothing, so a burst leaves nothing behind.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class CrystalDebris : Actor
    {
        private CrystalDebris() : base(Vector2.Zero) { }

        public static void Burst(Vector2 position, Color color, bool boss, int count = 1) { }
    }
}
