// Stand-in for the host game's BadelineOldsite: the chaser; once the player has been moving for
// followBehindTime it starts following (following = true), retracing the player's path that much
// later, and kills the player on touch.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class BadelineOldsite : Entity
    {
        private readonly int index;
        private float followBehindTime = 1.5f;
        private bool following;
        private float time;
        private readonly Queue<(float time, Vector2 position)> path = new Queue<(float, Vector2)>();

        public BadelineOldsite(Vector2 position, int index) : base(position)
        {
            this.index = index;
            Collider = new Hitbox(6, 6, -3, -7);
            Add(new PlayerCollider(player => player.Die((player.Center - Center).SafeNormalize())));
        }

        public override void Update()
        {
            base.Update();
            Player player = Scene.Tracker.GetEntity<Player>();
            if (player == null || (time == 0 && player.Speed == Vector2.Zero)) return;
            time += Engine.DeltaTime;
            path.Enqueue((time, player.Position));
            float delay = followBehindTime + index * 0.4f;
            while (path.Count > 0 && path.Peek().time <= time - delay)
            {
                following = true;
                Position = path.Dequeue().position;
            }
        }
    }
}
