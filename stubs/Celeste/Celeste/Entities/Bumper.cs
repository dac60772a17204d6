// Stand-in for the host game's Bumper: throws the player touching it away from its centre, then rests
// a moment.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Bumper : Entity
    {
        private float respawnTimer;

        public Bumper(Vector2 position, Vector2? node) : base(position)
        {
            Collider = new Circle(12);
            Add(new PlayerCollider(OnPlayer));
        }

        public Bumper(EntityData data, Vector2 offset) : this(data.Position + offset, data.FirstNodeNullable(offset)) { }

        private void OnPlayer(Player player)
        {
            if (respawnTimer > 0) return;
            Audio.Play("event:/game/06_reflection/pinballbumper_hit", Position);
            player.Speed = (player.Center - Center).SafeNormalize() * 280f;
            respawnTimer = 0.6f;
        }

        public override void Update()
        {
            base.Update();
            if (respawnTimer > 0) respawnTimer -= Engine.DeltaTime;
        }
    }
}
