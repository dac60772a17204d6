using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Warning sign shown at a world point for duration seconds before an attack: it fades in
    /// over the first quarter, fades out over the last quarter, then removes itself.
    /// </summary>
    class AimSignComponent : Component
    {
        private MTexture texture;
        private Vector2 center;
        private float duration;
        private float scale;
        private float timer;
        private float angle;
        private bool is_rotating;

        public AimSignComponent(Vector2 center, string texture, float duration, float scale, bool is_rotating) : base(true, true)
        {
            this.texture = GFX.Game[texture];
            this.center = center;
            this.duration = duration;
            this.scale = scale;
            this.is_rotating = is_rotating;
        }

        public override void Update()
        {
            base.Update();
            timer += Engine.DeltaTime;
            if (is_rotating)
                angle += MathHelper.Pi * Engine.DeltaTime;
            if (timer >= duration)
                RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            float quarter = duration / 4f;
            float alpha = quarter <= 0f ? 1f : MathHelper.Clamp(System.Math.Min(timer, duration - timer) / quarter, 0f, 1f);
            texture.DrawCentered(center, Color.White * alpha, scale, angle);
        }
    }
}
