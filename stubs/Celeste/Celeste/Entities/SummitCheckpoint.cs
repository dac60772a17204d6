// Stand-in for the host game's SummitCheckpoint: only its confetti burst is used, which lasts a moment
// and removes itself.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class SummitCheckpoint : Entity
    {
        public class ConfettiRenderer : Entity
        {
            private float life = 2f;

            public ConfettiRenderer(Vector2 position) : base(position)
            {
                Depth = -10010;
            }

            public override void Update()
            {
                base.Update();
                if ((life -= Engine.DeltaTime) <= 0) RemoveSelf();
            }
        }
    }
}
