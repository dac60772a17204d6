// Stand-in for the host game's CrushBlock: a solid block; the mod uses its crushing particles.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class CrushBlock : Solid
    {
        public static ParticleType P_Crushing = new ParticleType();

        public CrushBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false) { }
    }
}
