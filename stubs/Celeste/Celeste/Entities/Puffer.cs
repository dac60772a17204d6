// Stand-in for the host game's Puffer: floats at its anchor; touched, it explodes through the Explode
// hook chain, pushing the player away, and comes back to its start after a while.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// The faceRight argument is ignored and nothing is drawn, whereas the game's Puffer uses
    /// faceRight to choose which way it faces and shows a sprite.
    /// </summary>
    public class Puffer : Actor
    {
        private Vector2 anchorPosition;
        private Vector2 startPosition;
        private float respawnTimer;

        public Puffer(Vector2 position, bool faceRight) : base(position)
        {
            anchorPosition = startPosition = position;
            Collider = new Hitbox(12, 10, -6, -5);
            Add(new PlayerCollider(OnPlayer, new Hitbox(14, 12, -7, -7)));
        }

        public Puffer(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("right")) { }

        private void OnPlayer(Player player)
        {
            if (respawnTimer <= 0) Explode();
        }

        private void Explode() => On.Celeste.Puffer.Explode_Invoke(this);

        internal void orig_Explode()
        {
            Audio.Play("event:/game/10_farewell/puffer_splode", Position);
            Player player = Scene?.Tracker.GetEntity<Player>();
            if (player != null && Vector2.Distance(player.Center, Center) < 32f)
            {
                Vector2 away = player.Center - Center;
                player.Speed = (away == Vector2.Zero ? -Vector2.UnitY : Vector2.Normalize(away)) * 280f;
            }
            respawnTimer = 2.5f;
            Collidable = Visible = false;
        }

        public override void Update()
        {
            base.Update();
            if (respawnTimer > 0 && (respawnTimer -= Engine.DeltaTime) <= 0)
            {
                Position = anchorPosition = startPosition;
                Collidable = Visible = true;
            }
        }
    }
}
