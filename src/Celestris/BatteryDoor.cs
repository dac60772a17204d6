/*
 * Shows a solid battery door whose meter fills as the game goal advances, then shakes and bursts
 * apart. Each Update compares GameController's current goal against its finish value and lights at
 * most one new meter level per 0.2 seconds, flashing that level white. When all 18 levels are lit,
 * the door stops counting and starts CoroutineOpen. The coroutine shakes the door for a second,
 * spawns a burst of BatteryDoorParticles and removes the door. Open starts the same coroutine at
 * once, whatever the meter shows.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    [CustomEntity("BelveRel/BatteryDoor")]
    class BatteryDoor : Solid
    {
        /// <summary>
        /// Loaded once and shared by every door; Render tints it with color_texture.
        /// </summary>
        static MTexture texture = GFX.Game["Evidence02/objects_mitaro/battery_door/idle"];
        /// <summary>
        /// Shake offset set by CoroutineOpen; zero until then, so the door draws still.
        /// </summary>
        Vector2 del;
        Color color_texture;
        Color color_border;
        Color color_battery_level;
        /// <summary>
        /// One flash alpha per meter level; its length, 18, sets both the level count and the meter
        /// height, since each level is one pixel row.
        /// </summary>
        float[] mass_levels_alpha;
        int count_reached_levels;
        /// <summary>
        /// Wait before another level may light, so a jump in the goal fills the meter one step at a
        /// time.
        /// </summary>
        float delay;
        bool is_finished;
        public BatteryDoor(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
        {
            color_texture = Methods.GetColorFromString(data.Attr("colorBattery", "0FAB00"));
            color_border = Methods.GetColorFromString(data.Attr("colorBorder", "0B7200"));
            color_battery_level = Methods.GetColorFromString(data.Attr("colorBatteryLevel", "0A7B00"));
            mass_levels_alpha = new float[18];
        }
        public override void Update()
        {
            base.Update();
            for (int a = 0; a < count_reached_levels; a++)
            {
                // A flash starts at 1 and loses half a unit per second, so it fades over two
                // seconds.
                if (mass_levels_alpha[a] > 0) mass_levels_alpha[a] -= Engine.DeltaTime / 2;
            }
            // Once full, only the flash fade above keeps running.
            if (is_finished) return;
            if (delay > 0f)
            {
                delay -= Engine.DeltaTime;
                return;
            }
            // Target level count is the goal fraction times 18: with the goal at 5 of 10 this is
            // 9, so levels 1 to 9 light one by one, 0.2 s apart.
            if ((int)(GameController.GetGoalCurrent() / GameController.GetGoalFinish() * mass_levels_alpha.Length) > count_reached_levels)
            {
                mass_levels_alpha[count_reached_levels] = 1f;
                delay = 0.2f;
                count_reached_levels++;
                // Plays on even counts only, 9 times over a full meter.
                if (count_reached_levels % 2 == 0) Audio.Play("event:/mitaro/battery_sound");
                if (count_reached_levels >= mass_levels_alpha.Length)
                {
                    is_finished = true;
                    Add(new Coroutine(CoroutineOpen()));
                }
            }
        }
        public override void Render()
        {
            base.Render();
            // Black fill under everything, not shifted by the shake; the border moves against del
            // while the meter and texture move with it.
            Draw.Rect(Left + 0, Top + 0, Width - 0, Height - 0, Color.Black);
            Draw.HollowRect(Left + 1 - del.X, Top + 1 - del.Y, Width - 2, Height - 2, color_border);
            // The bar's bottom edge stays at Center.Y + 9 and it grows upward one pixel per level,
            // reaching Center.Y - 9 when full.
            Draw.Rect((int)Center.X - 5 + del.X, (int)Center.Y + 9 - count_reached_levels + del.Y, 10, count_reached_levels, color_battery_level);
            for (int a = 0; a < count_reached_levels; a++)
            {
                // Row a of the bar gets a white overlay while its flash alpha is above zero.
                if (mass_levels_alpha[a] > 0) Draw.Rect((int)Center.X - 5 + del.X, (int)Center.Y + 9 - a + del.Y, 10, 1, Color.White * mass_levels_alpha[a]);
            }
            texture.DrawCentered(Center + del, color_texture);
        }
        public void Open()
        {
            Add(new Coroutine(CoroutineOpen()));
        }
        public IEnumerator CoroutineOpen()
        {
            Audio.Play("event:/game/05_mirror_temple/crystaltheo_break_free");
            Level level = SceneAs<Level>();
            float delay = 1f;
            while (delay > 0f)
            {
                // Next(-2, 3) excludes its upper bound, so each axis jitters between -2 and 2
                // pixels each frame.
                del = new Vector2(Calc.Random.Next(-2, 3),
                                      Calc.Random.Next(-2, 3));
                // Every 0.1 s, two steam puffs at random points inside the door.
                if (Scene.OnInterval(0.1f))
                {
                    for (int a = 0; a < 2; a++)
                    {
                        level.ParticlesFG.Emit(ParticleTypes.Steam, Position + new Vector2(Calc.Random.Next(0, (int)Width),
                                                                                            Calc.Random.Next(0, (int)Height)),
                                                                                            color_texture);
                    }
                }
                delay -= Engine.DeltaTime;
                yield return null;
            }
            Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
            // One fragment per 8-pixel cell, placed at the cell centre (offset 4).
            for (int a = 4; a < Width; a += 8)
            {
                for (int b = 4; b < Height; b += 8)
                {
                    // Used as the speed (120 to 359 px/s) along an angle of 240 to 299 degrees,
                    // which with Y pointing down sends fragments upward, fanned either side of
                    // straight up.
                    float dir = Calc.Random.Next(120, 360);
                    float ang = Calc.Random.Next(240, 300) * Calc.DegToRad;
                    // Colour is the battery colour blended toward black or white by up to 0.4;
                    // size runs 0.6 to 1.2 and lifetime 0.3 to 2.7 seconds.
                    level.Add(new BatteryDoorParticles(Position + new Vector2(a, b),
                                                       Calc.AngleToVector(ang, dir),
                                                       Methods.GetColorBetween(color_texture,
                                                       Calc.Random.Next(0, 2) == 0 ? Color.Black : Color.White,
                                                       Calc.NextFloat(Calc.Random, 0.4f)),
                                                       0.6f + 0.6f * Calc.NextFloat(Calc.Random),
                                                       0.3f + 2.4f * Calc.NextFloat(Calc.Random)));
                }
            }
            RemoveSelf();
        }
    }

    /// <summary>
    /// A spinning fragment thrown by the door: it falls under gravity, and once its lifetime runs
    /// out it fades over 0.4 s and removes itself.
    /// </summary>
    class BatteryDoorParticles : Entity
    {
        static MTexture texture = GFX.Game["Evidence02/objects_mitaro/battery_door/particle00"];
        Color color;
        Vector2 speed;
        float size, ttl;
        float alpha, angle, angle_del;
        public BatteryDoorParticles(Vector2 position, Vector2 speed, Color color, float size, float ttl) : base(position)
        {
            this.speed = speed;
            this.color = color;
            this.size = size;
            this.ttl = ttl;
            alpha = 1f;
            angle = Calc.NextAngle(Calc.Random);
            // Random spin rate, either direction, up to one full turn per second.
            angle_del = (Calc.Random.Next(0, 2) == 0 ? -1 : 1) * Calc.NextAngle(Calc.Random);
            // Very low depth so fragments draw in front of nearly everything.
            Depth = -9999999;
        }
        public override void Update()
        {
            base.Update();
            Position += speed * Engine.DeltaTime;
            // Gravity of 360 px/s², applied after the move, so the first frame uses the initial
            // speed.
            speed.Y += 360f * Engine.DeltaTime;
            angle += angle_del * Engine.DeltaTime;
            ttl -= Engine.DeltaTime;
            if (ttl < 0f)
            {
                alpha -= Engine.DeltaTime / 0.4f;
                if (alpha <= 0f) RemoveSelf();
            }
        }
        public override void Render()
        {
            texture.DrawCentered(Position, color * alpha, size, angle);
        }
    }
}
