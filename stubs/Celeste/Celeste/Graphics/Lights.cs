// Stand-in for the game's light and bloom components: they hold their values and draw nothing.
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class VertexLight : Component
    {
        public Vector2 Position;
        public Color Color;
        public float Alpha;
        public float StartRadius;
        public float EndRadius;

        public VertexLight(Color color, float alpha, int startFade, int endFade) : this(Vector2.Zero, color, alpha, startFade, endFade) { }

        public VertexLight(Vector2 position, Color color, float alpha, int startFade, int endFade) : base(true, false)
        {
            Position = position;
            Color = color;
            Alpha = alpha;
            StartRadius = startFade;
            EndRadius = endFade;
        }
    }

    public class BloomPoint : Component
    {
        public Vector2 Position;
        public float Alpha;
        public float Radius;

        public BloomPoint(float alpha, float radius) : base(false, true)
        {
            Alpha = alpha;
            Radius = radius;
        }
    }
}
