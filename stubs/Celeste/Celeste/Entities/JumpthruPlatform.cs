// Stand-in for the host game's JumpthruPlatform: a one-way platform of the given width.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class JumpthruPlatform : JumpThru
    {
        public JumpthruPlatform(Vector2 position, int width, string overrideTexture, int overrideSoundIndex = -1) : base(position, width, true)
        {
            if (overrideSoundIndex > 0) SurfaceSoundIndex = overrideSoundIndex;
        }

        public JumpthruPlatform(EntityData data, Vector2 offset)
            : this(data.Position + offset, data.Width, data.Attr("texture", "default"), data.Int("surfaceIndex", -1)) { }
    }
}
