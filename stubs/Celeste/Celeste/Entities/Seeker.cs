// Stand-in for the host game's Seeker: patrols its points; the player bouncing on it from above stuns
// it (GotBouncedOn), any other touch kills the player.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// This Seeker only walks between its nodes at a fixed speed, whereas the game's Seeker also
    /// spots the player and chases them.
    /// </summary>
    public class Seeker : Actor
    {
        private readonly Vector2[] patrolPoints;
        private int patrolIndex;
        private float stunTimer;

        public Seeker(Vector2 position, Vector2[] patrolPoints) : base(position)
        {
            this.patrolPoints = patrolPoints ?? new Vector2[0];
            Collider = new Hitbox(12, 12, -6, -6);
            Add(new PlayerCollider(OnPlayer));
        }

        public Seeker(EntityData data, Vector2 offset) : this(data.Position + offset, data.NodesOffset(offset)) { }

        private void OnPlayer(Player player)
        {
            if (stunTimer > 0) return;
            if (player.Bottom <= CenterY && player.Speed.Y >= 0)
            {
                player.Speed.Y = -180f;
                GotBouncedOn(player);
            }
            else player.Die((player.Center - Center).SafeNormalize());
        }

        private void GotBouncedOn(Entity entity)
        {
            Audio.Play("event:/game/05_mirror_temple/seeker_booped", Position);
            stunTimer = 1f;
        }

        public override void Update()
        {
            base.Update();
            if (stunTimer > 0) { stunTimer -= Engine.DeltaTime; return; }
            if (patrolPoints.Length == 0) return;
            Vector2 target = patrolPoints[patrolIndex];
            Vector2 to = target - Position;
            float step = 40f * Engine.DeltaTime;
            NaiveMove(to.Length() <= step ? to : Vector2.Normalize(to) * step);
            if (Vector2.Distance(Position, target) < 1f) patrolIndex = (patrolIndex + 1) % patrolPoints.Length;
        }
    }
}
