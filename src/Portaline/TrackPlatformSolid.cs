/*
 * Supplies a plain 8 px tall Solid that TrackPlatform places along its track when it should not be
 * jumpthru.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    public class TrackPlatformSolid : Solid
    {
        public TrackPlatformSolid(Vector2 position, int width) : base(position, width, 8, true)
        {

        }
    }
}
