/*
 * Draws a rising animated shadow band across the room, kills the player whose centre falls below
 * its top edge, and moves that edge toward a target height. HKShadowLineEffect keeps a grid of
 * tile animation frames with per-cell timers, and a set of square particles that rise from the
 * edge, fade and respawn. The edge starts distanceBottom pixels above the room's bottom. It stays
 * still until SetDestination or Move gives it a target and speed, for example when the player
 * enters HKShadowLineMoveTrigger. The particles read their parent's fields directly, so they
 * always respawn at the current edge.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using Celeste.Mod.BelveRel.Portaline;
using Microsoft.Xna.Framework;
using Monocle;
using FMOD.Studio;
using static On.Monocle.EntityList;
using Celeste.Mod.Helpers;
using Celeste.Mod.BelveRel.Aux;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HKShadowLineEffect")]
    internal class HKShadowLineEffect : Entity
    {
        private Level level;
        private Player player;
        /// <summary>
        /// Each cell holds an animation frame from 0 to 5; mass_timers holds the time left before
        /// that cell advances.
        /// </summary>
        private int[,] mass_indexes;
        private float[,] mass_timers;
        private List<HKShadowLineParticles> list_rects;
        private Color color;
        /// <summary>
        /// border_y is the current top edge in world Y, and it eases toward border_dest at
        /// border_speed pixels per second. border_speed starts at 0, so the edge does not move
        /// until a target is given.
        /// </summary>
        private float border_y, border_dest, border_speed, bottom_dist;
        private bool is_kill_player;
        private int size_min, size_max, speed_min, speed_max;
        private float scatter;
        public HKShadowLineEffect(EntityData data, Vector2 offset) : base()
        {
            Depth = -9999999;

            color = Methods.GetColorFromString(data.Attr("particlesColor", "White"));
            int particles_count = data.Int("particlesCount", 10);
            float particles_op = data.Float("particlesOpacity", 0.3f);
            is_kill_player = data.Bool("killPlayer", true);
            size_min = data.Int("minSize", 8);
            size_max = data.Int("maxSize", 64);
            speed_min = data.Int("minSpeed", 3);
            speed_max = data.Int("maxSpeed", 8);
            scatter = data.Float("scatter", 30f);
            // distanceBottom is read as an integer, so fractional map values are truncated.
            bottom_dist = data.Int("distanceBottom");
            list_rects = new List<HKShadowLineParticles>();
            for(int i = 0; i < particles_count; i++)
            {
                // These starting positions are overwritten when Awake calls Restart on every
                // particle.
                list_rects.Add(new HKShadowLineParticles(this, new Vector2(Methods.GetRandomizer().Next(10, 310), Methods.GetRandomizer().Next(10, 230)), color * particles_op));
            }
        }
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
            player = level.Tracker.GetEntity<Player>();
            border_y = level.Bounds.Bottom - bottom_dist;
            border_dest = border_y;
            // The grid covers the room width in 8-pixel tiles plus 20 extra columns, and 40 rows
            // (320 pixels) downward. For example, a 320-pixel-wide room gets 60 columns.
            int w = (level.Bounds.Width / 8) + 20;
            int h = 40;
            mass_indexes = new int[w, h];
            mass_timers = new float[w, h];
            for(int i = 0; i < mass_indexes.GetLength(0); i++)
            {
                for(int j = 0; j < mass_indexes.GetLength(1); j++)
                {
                    // Random starting frames keep neighbouring tiles from animating in step. The
                    // timers start at 0, so every cell advances on the first Update.
                    mass_indexes[i, j] = Calc.Random.Next(0, 6);
                }
            }
            foreach (var item in list_rects)
            {
                item.Restart();
            }
        }
        public override void Update()
        {
            base.Update();
            foreach (var item in list_rects)
            {
                item.Update();
            }
            for (int i = 0; i < mass_indexes.GetLength(0); i++)
            {
                for (int j = 0; j < mass_indexes.GetLength(1); j++)
                {
                    mass_timers[i, j] -= Engine.DeltaTime;
                    if(mass_timers[i, j] <= 0f)
                    {
                        // Each cell waits a new random 0.06 to 0.30 s before its next frame, and
                        // the frame wraps from 5 back to 0.
                        mass_timers[i, j] = 0.06f + Calc.NextFloat(Calc.Random, 0.24f);
                        if (++mass_indexes[i, j] >= 6)
                            mass_indexes[i, j] = 0;
                    }
                }
            }
            // The check runs every frame against the current border_y, so a rising edge can reach
            // a player who is standing still.
            if (is_kill_player && player != null && !player.Dead && player.Center.Y >= border_y)
            {
                Methods.PlayerDieWithChecks(player, new Vector2(0f, -1f));
            }
            // Stops within 0.1 pixel; the last step is cut short so it lands on the target.
            if(Math.Abs(border_dest - border_y) > 0.1f)
            {
                border_y = Calc.Approach(border_y, border_dest, Engine.DeltaTime * border_speed);
            }
        }
        public override void Render()
        {
            for (int i = 0; i < mass_indexes.GetLength(0); i++)
            {
                for (int j = 0; j < mass_indexes.GetLength(1); j++)
                {
                    // Row 0 uses the "top" frames and deeper rows use "idle". The frame is
                    // formatted with two digits, so frame 3 draws "idle03" and each tile sits 8
                    // pixels below and beside the last.
                    GFX.Game["Evidence02/objects_hk/line_shadow/" + (j == 0 ? "top" : "idle") + mass_indexes[i, j].ToString("00")].Draw(new Vector2(level.Bounds.Left + 8 * i, border_y + 8 * j));
                }
            }
            foreach (var item in list_rects)
            {
                item.Render();
            }

        }
        /// <summary>
        /// SetDestination sets an absolute target Y, while Move shifts the current target by dy;
        /// both replace the speed.
        /// </summary>
        public void SetDestination(float y, float speed)
        {
            border_dest = y;
            border_speed = speed;
        }
        public void Move(float dy, float speed)
        {
            border_dest += dy;
            border_speed = speed;
        }
        private class HKShadowLineParticles
        {
            private HKShadowLineEffect parent;
            private Vector2 position, speed;
            private Color color;
            private float size, distance;
            private float alpha;
            public HKShadowLineParticles(HKShadowLineEffect parent, Vector2 position, Color color)
            {
                this.parent = parent; 
                this.position = position;
                this.color = color;
            }
            public void Restart()
            {
                // The angle is 270 degrees plus a random offset within ±scatter, converted to
                // radians; with Y pointing down this aims upward. For example, scatter 30 gives
                // 240 to 300 degrees.
                float angle = 270f * 0.01745329f + 0.01745329f * (-parent.scatter + Calc.NextFloat(Methods.GetRandomizer(), 2 * parent.scatter));
                // Random.Next excludes its upper bound, so the defaults 3 and 8 give speeds from 3
                // to 7.
                float new_speed = Methods.GetRandomizer().Next(parent.speed_min, parent.speed_max);
                // Particles respawn 8 pixels below the current edge at a random X inside the room,
                // at least 10 pixels from each side.
                position = new Vector2(parent.level.Bounds.Left + Methods.GetRandomizer().Next(10, parent.level.Bounds.Width - 10), parent.border_y + 8f);
                speed = Calc.AngleToVector(angle, new_speed);
                size = parent.size_min + Calc.NextFloat(Methods.GetRandomizer(), (parent.size_max - parent.size_min));
                distance = Methods.GetRandomizer().Next(0, 8);
                alpha = 1f;
            }
            public void Update()
            {
                position += speed * Engine.DeltaTime;
                // A particle fades over 0.4 s only after rising more than distance (0 to 7) pixels
                // above the edge, then restarts at full alpha.
                if(position.Y < parent.border_y - distance)
                {
                    alpha -= Engine.DeltaTime / 0.4f;
                    if (alpha < 0f)
                    {
                        Restart();
                    }
                }
            }
            public void Render()
            {
                Draw.Rect(position - new Vector2(size) / 2f, size, size, color * alpha);
            }
        }
    }


    /// <summary>
    /// Moves the shadow edge when the player enters, then removes itself.
    /// </summary>
    [CustomEntity("BelveRel/HKShadowLineMoveTrigger")]
    internal class HKShadowLineMoveTrigger : Trigger
    {
        private float dy, speed;
        public HKShadowLineMoveTrigger(EntityData data, Vector2 offset) : base(data, offset)
        {
            dy = data.Float("dy", 80f);
            speed = data.Float("speed", 40f);
        }
        public override void OnEnter(Player player)
        {
            base.OnEnter(player);
            HKShadowLineEffect entity = player.Scene.Entities.FindFirst<HKShadowLineEffect>();
            if (entity != null)
            {
                // The target is absolute: dy pixels below this trigger's centre. With the default
                // 80, the edge heads to 80 pixels below the trigger centre at 40 pixels per
                // second.
                entity.SetDestination(Center.Y + dy, speed);
            }
            RemoveSelf();
        }
    }
}
