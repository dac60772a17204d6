// Stand-in for the host game's CrystalStaticSpinner: a crystal spinner that kills the player on touch
// and shatters when destroyed.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    [Tracked]
    public class CrystalStaticSpinner : Entity
    {
        public CrystalStaticSpinner(Vector2 position, bool attachToSolid) : base(position)
        {
            Collider = new Circle(6);
            Add(new PlayerCollider(player => player.Die((player.Center - Center).SafeNormalize())));
        }

        public CrystalStaticSpinner(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("attachToSolid")) { }

        public void Destroy(bool boss = false)
        {
            Audio.Play("event:/game/06_reflection/fall_spike_smash", Position);
            RemoveSelf();
        }
    }
}
