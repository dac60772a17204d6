/*
 * Draws streaming, flickering particles for a field strip. FieldParticleComponent creates the
 * requested number of particles at random positions across the strip: even indices start at the
 * far end and move back, odd ones start at the near end and move forward. Each particle travels
 * the strip's length and then jumps back to its start. Its alpha repeatedly rises to 1, drops by
 * 0.5 to 0.8, and holds for 0.1 to 0.4 s between changes.
 */
using Monocle;
using System;
using FMOD.Studio;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline
{
    class FieldParticle
    {
        /// <summary>
        /// Alpha moves 0.96 per second, so a full rise from 0 to 1 takes about 1.04 s.
        /// </summary>
        private const float ALPHA_DEL_DEL = 0.96f;

        private Color color;

        private Vector2 loc, loc_start;
        private Vector2 speed;

        private float width;
        private float height;

        /// <summary>
        /// Remaining travel distance; once it goes below zero the particle returns to loc_start
        /// with a full path.
        /// </summary>
        private float path;
        private float path_max;

        private float alpha;
        private float alpha_del;
        private float alpha_delay;

        public FieldParticle(Vector2 loc, Vector2 speed, Color color, float width, float height, float path)
        {
            this.loc = loc;
            loc_start = loc;
            this.speed = speed;
            this.path = path;
            path_max = path;

            Respawn();

            this.color = color;
            this.width = width;
            this.height = height;
        }

        public void Update()
        {
            loc += speed * Engine.DeltaTime;

            // Path drains by actual distance moved, e.g. speed 40 px/s over an 80 px strip gives a
            // 2 s pass.
            path -= speed.Length() * Engine.DeltaTime;

            if(path < 0)
                Respawn();

            if(alpha_del != 0)
            {
                alpha += Math.Sign(alpha_del) * ALPHA_DEL_DEL * Engine.DeltaTime;
                alpha_del -= Math.Sign(alpha_del) * ALPHA_DEL_DEL * Engine.DeltaTime;

                // Snaps when the remaining change is under one frame's step, so alpha never
                // overshoots; it then lands on its target and is held for 0.1 to 0.4 s.
                if (Math.Abs(alpha_del) < ALPHA_DEL_DEL * Engine.DeltaTime)
                {
                    alpha_delay = 0.1f + Calc.NextFloat(Calc.Random, 0.3f);
                    alpha += alpha_del;
                    alpha_del = 0;
                }
            }
            else
            {
                if (alpha_delay > 0)
                {
                    alpha_delay -= Engine.DeltaTime;

                    return;
                }

                // Starting from alpha 0, the first update takes this branch and sets a rise to
                // exactly 1.
                if (alpha < 1)
                {
                    alpha_del = 1 - alpha;

                    return;
                }

                // At full alpha the next target is a drop of 0.5 to 0.8, leaving alpha between 0.2
                // and 0.5 before it rises again.
                alpha_del = -0.8f + Calc.NextFloat(Calc.Random, 0.3f);
            }
        }

        private void Respawn()
        {
            loc = loc_start;
            path = path_max;
        }

        public void Render()
        {
            // Particles are drawn at half of their current alpha.
            Draw.Rect(loc, width, height, color * alpha * 0.5f);
        }
    }

    class FieldParticleComponent : Component
    {
        private FieldParticle[] list_particles;
        private Color color;

        public FieldParticleComponent(Vector2 loc, Color color, int count_particles, int width, int height, bool is_vertical) : base(true, true)
        {
            this.color = color;

            list_particles = new FieldParticle[count_particles];

            Vector2 vec_to_moving = is_vertical ? new Vector2(0, 1) : new Vector2(1, 0);
            Vector2 vec_fix_moving_loc = is_vertical ? new Vector2(1, 0) : new Vector2(0, 1);


            for(int i = 0; i < count_particles; i++)
            {
                bool is_fix = i % 2 == 0;

                // Next(3, 6) returns 3, 4 or 5, the particle's length along the direction of
                // motion.
                int pc_size = Calc.Random.Next(3, 6);

                int path = is_vertical ? height : width;

                // The cross-axis position is a random whole pixel from 0 up to one less than the
                // strip's thickness.
                Vector2 l = loc + vec_fix_moving_loc * Calc.Random.Next(0, is_vertical ? width : height);

                // Reverse-moving particles start with their far edge flush with the strip end,
                // e.g. path 80 and size 4 give an offset of 76.
                if(is_fix)
                    l += vec_to_moving * (path - pc_size);

                // Speed is 30 to 79 px/s, reversed for even indices; the particle is 1 px thick
                // across the axis and pc_size long along it.
                list_particles[i] = new FieldParticle(l,
                    vec_to_moving * Calc.Random.Next(30, 80) * (is_fix ? -1 : 1),
                    color, is_vertical ? 1 : pc_size, is_vertical ? pc_size : 1,
                    path);
            }
        }

        public override void Update()
        {
            base.Update();

            foreach (FieldParticle p in list_particles)
                p.Update();
        }

        public override void Render()
        {
            base.Render();

            foreach (FieldParticle p in list_particles)
                p.Render();
        }
    }
}
