// Stand-in for the host game's Lightning: a rectangle that kills the player on touch, moving back and
// forth to its node when it has one.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    [Tracked]
    public class Lightning : Entity
    {
        private readonly Vector2 start;
        private readonly Vector2? node;
        private readonly float moveTime;
        private float time;

        public Lightning(Vector2 position, int width, int height, Vector2? node = null, float moveTime = 0f) : base(position)
        {
            start = position;
            this.node = node;
            this.moveTime = moveTime;
            Collider = new Hitbox(width - 2, height - 2, 1, 1);
            Add(new PlayerCollider(player => player.Die((player.Center - Center).SafeNormalize())));
        }

        public Lightning(EntityData data, Vector2 offset)
            : this(data.Position + offset, data.Width, data.Height, data.FirstNodeNullable(offset), data.Float("moveTime")) { }

        public override void Update()
        {
            base.Update();
            if (node == null || moveTime <= 0) return;
            time += Engine.DeltaTime;
            float t = time / moveTime % 2f;
            Position = Vector2.Lerp(start, node.Value, t <= 1f ? t : 2f - t);
        }
    }
}
