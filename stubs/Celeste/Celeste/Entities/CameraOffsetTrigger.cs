// Stand-in for the host game's CameraOffsetTrigger: a map trigger the mod turns on and off; the
// stand-in camera has no offset, so it does nothing more.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class CameraOffsetTrigger : Trigger
    {
        public CameraOffsetTrigger(EntityData data, Vector2 offset) : base(data, offset) { }
    }
}
