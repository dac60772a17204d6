// Stand-in for the host game's BadelineBoost: the orb that, touched, refills the player's dash and
// throws the player upwards, then rests a moment.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class BadelineBoost : Entity
    {
        private float respawnTimer;

        public BadelineBoost(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            Collider = new Circle(16);
            Add(new PlayerCollider(OnPlayer));
        }

        private void OnPlayer(Player player)
        {
            if (respawnTimer > 0) return;
            Audio.Play("event:/char/badeline/booster_begin", Position);
            player.RefillDash();
            player.Speed = new Vector2(0, -300f);
            respawnTimer = 1f;
        }

        public override void Update()
        {
            base.Update();
            if (respawnTimer > 0) respawnTimer -= Engine.DeltaTime;
        }
    }
}
