// Stand-in for the host game's Booster (the bubble): touched, it refills the player's dash, then rests
// a moment.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class Booster : Entity
    {
        private readonly bool red;
        private float respawnTimer;

        public Booster(Vector2 position, bool red) : base(position)
        {
            this.red = red;
            Collider = new Circle(10, 0, 2);
            Add(new PlayerCollider(OnPlayer));
        }

        public Booster(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("red")) { }

        private void OnPlayer(Player player)
        {
            if (respawnTimer > 0) return;
            // Unlike the game's bubble, which holds the player and launches them, this stub only
            // refills dash and stamina.
            Audio.Play(red ? "event:/game/05_mirror_temple/redbooster_enter" : "event:/game/04_cliffside/greenbooster_enter", Position);
            player.RefillDash();
            player.RefillStamina();
            respawnTimer = 1f;
        }

        public override void Update()
        {
            base.Update();
            if (respawnTimer > 0) respawnTimer -= Engine.DeltaTime;
        }
    }
}
