// Stand-in for the host game's FlyFeather: touched, it refills the player's dash and goes, coming back
// after a while unless single-use.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class FlyFeather : Entity
    {
        private readonly bool singleUse;
        private float respawnTimer;

        public FlyFeather(Vector2 position, bool shielded, bool singleUse) : base(position)
        {
            this.singleUse = singleUse;
            Collider = new Hitbox(20, 20, -10, -10);
            Add(new PlayerCollider(OnPlayer));
        }

        public FlyFeather(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("shielded"), data.Bool("singleUse")) { }

        /// <summary>
        /// Only the dash is refilled and shielded is ignored; the game's feather starts feather
        /// flight, a shielded one only after losing its shield.
        /// </summary>
        private void OnPlayer(Player player)
        {
            Audio.Play("event:/game/06_reflection/feather_get", Position);
            player.RefillDash();
            if (singleUse) { RemoveSelf(); return; }
            Collidable = Visible = false;
            respawnTimer = 3f;
        }

        public override void Update()
        {
            base.Update();
            if (respawnTimer > 0 && (respawnTimer -= Engine.DeltaTime) <= 0) Collidable = Visible = true;
        }
    }
}
