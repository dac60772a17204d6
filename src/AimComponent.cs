using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Aim marker drawn at a fixed world point: it shrinks from twice its size and fades in over
    /// time_appear seconds, then stays until removed. It can also turn slowly.
    /// </summary>
    class AimComponent : Component
    {
        private static MTexture texture = GFX.Game["Evidence02/objects_mitaro/seeker_aim"];
        private Vector2 target;
        private Color color;
        private float time_appear;
        private float timer;
        private float angle;
        private bool is_rotating;

        public AimComponent(Vector2 target, Color color, float time_appear, bool is_rotating) : base(true, true)
        {
            this.target = target;
            this.color = color;
            this.time_appear = time_appear;
            this.is_rotating = is_rotating;
        }

        public override void Update()
        {
            base.Update();
            timer += Engine.DeltaTime;
            // Half a turn per second.
            if (is_rotating)
                angle += MathHelper.Pi * Engine.DeltaTime;
        }

        public override void Render()
        {
            base.Render();
            float k = time_appear > 0f ? MathHelper.Clamp(timer / time_appear, 0f, 1f) : 1f;
            // Scale goes from 1.6 down to 0.8 while the alpha rises to full.
            texture.DrawCentered(target, color * k, 0.8f * (2f - k), angle);
        }
    }
}
