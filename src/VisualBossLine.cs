using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// Guide line drawn from a point along an angle before a shot takes that path: it fades in
    /// over time_in, holds for time_hold, fades out over time_out, then removes itself.
    /// </summary>
    class VisualBossLine : Entity
    {
        // Long enough to cross the whole 320x180 screen from any point on it.
        private const float length = 400f;
        private Color color;
        private Vector2 from;
        private Vector2 to;
        private float thickness;
        private float time_in, time_hold, time_out;
        private float timer;

        public VisualBossLine(Color color, Vector2 from, float angle, int depth, float thickness, float time_in, float time_hold, float time_out) : base(from)
        {
            this.color = color;
            this.from = from;
            this.to = from + Calc.AngleToVector(angle, length);
            this.thickness = thickness;
            this.time_in = time_in;
            this.time_hold = time_hold;
            this.time_out = time_out;
            Depth = depth;
        }

        public override void Update()
        {
            base.Update();
            timer += Engine.DeltaTime;
            if (timer >= time_in + time_hold + time_out)
                RemoveSelf();
        }

        public override void Render()
        {
            base.Render();
            float alpha;
            if (timer < time_in)
                alpha = timer / time_in;
            else if (timer < time_in + time_hold)
                alpha = 1f;
            else
                alpha = 1f - (timer - time_in - time_hold) / time_out;
            Draw.Line(from, to, color * (0.6f * alpha), thickness);
        }
    }
}
