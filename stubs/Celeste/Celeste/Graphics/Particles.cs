// Stand-in for the game's particles: particle types hold their settings; a particle system keeps the
// emitted particles for their life time and moves them, drawing nothing.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste
{
    public class ParticleType
    {
        public Color Color = Color.White;
        public float LifeMin = 0.5f, LifeMax = 1f;
        public float SpeedMin = 0, SpeedMax = 20;
        public float Direction, DirectionRange = 6.2831855f;
        public Vector2 Acceleration;
    }

    public static class ParticleTypes
    {
        public static ParticleType Dust = new ParticleType(), Steam = new ParticleType(), VentDust = new ParticleType(),
            SparkyDust = new ParticleType(), Chimney = new ParticleType();
    }

    public class ParticleSystem : Entity
    {
        private class Particle { public Vector2 Position, Speed, Acceleration; public Color Color; public float Life; }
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
            float speed = type.SpeedMin + Calc.NextFloat(Calc.Random, type.SpeedMax - type.SpeedMin);
            float angle = type.Direction - type.DirectionRange / 2 + Calc.NextFloat(Calc.Random, type.DirectionRange);
            particles.Add(new Particle
            {
                Position = position, Color = color, Acceleration = type.Acceleration, Speed = Calc.AngleToVector(angle, speed),
                Life = type.LifeMin + Calc.NextFloat(Calc.Random, type.LifeMax - type.LifeMin)
            });
        }

        public override void Update()
        {
            foreach (Particle p in particles)
            {
                p.Life -= Engine.DeltaTime;
                p.Speed += p.Acceleration * Engine.DeltaTime;
                p.Position += p.Speed * Engine.DeltaTime;
            }
            particles.RemoveAll(p => p.Life <= 0);
        }

    }
}
