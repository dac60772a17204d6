// Stand-in for the game's particles: a particle system keeps each emitted particle (place, colour) for
// its life time, drawing nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    /// <summary>
    /// Emitted particles only age here and are never moved or drawn, whereas the game's particles
    /// travel by their type's speed and are drawn.
    /// </summary>
    public class ParticleType
    {
        public Color Color = Color.White;
        public float Life = 1f;
    }

    public static class ParticleTypes
    {
        public static ParticleType Dust = new ParticleType(), Steam = new ParticleType(), VentDust = new ParticleType(),
            SparkyDust = new ParticleType(), Chimney = new ParticleType();
    }

    public class ParticleSystem : Entity
    {
        private class Particle { public Vector2 Position; public Color Color; public float Life; }
        private readonly List<Particle> particles = new List<Particle>();
        private readonly int max;

        public ParticleSystem(int depth, int maxParticles)
        {
            Depth = depth;
            max = maxParticles;
        }

        public void Emit(ParticleType type, Vector2 position) => Emit(type, position, type.Color);

        public void Emit(ParticleType type, Vector2 position, Color color)
        {
            if (particles.Count >= max) particles.RemoveAt(0);
            particles.Add(new Particle { Position = position, Color = color, Life = type.Life });
        }

        public override void Update()
        {
            foreach (Particle p in particles) p.Life -= Engine.DeltaTime;
            particles.RemoveAll(p => p.Life <= 0);
        }
    }
}
