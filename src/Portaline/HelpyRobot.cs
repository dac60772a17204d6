/*
 * Drives a battery-powered robot: a 16×16 Solid that slides horizontally inside the entity's
 * width. GotoPoint sets a target offset, and Update moves the Solid toward it while draining the
 * battery. Once the robot has been idle for the charge period, the battery recharges. While the
 * player is at or right of the robot, it fires a pellet at them every 0.1 s. A countdown set by
 * GotoPoint launches a Cube upward at one point. isVectorInside tests points against an area that
 * reaches above the robot. Die bursts the robot into particles, sends an optional signal and
 * removes both the Solid and itself.
 */
using System;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel;
using Celeste.Mod.BelveRel.Celestris;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Loaded from map entity data under this name.
    /// </summary>
    [CustomEntity(new string[]
    {
        "BelveRel/HelpyRobot"
    })]
    internal class HelpyRobot : Actor
    {
        private Level level;

        private Player player;

        private Solid solid;

        private MTexture texture_idle;

        private MTexture texture_battery;

        private Color color_border;

        private Color color_battery;

        private Rectangle rect;

        // Horizontal offset of the Solid from the entity's X, in pixels. It moves between 0 and
        // max_dx.
        private float dx;

        private float dest_dx;

        private float max_dx;

        private float speed_x;

        private float battery_dec_speed;

        private float battery_inc_speed;

        private float battery_period_charge;

        // Charge level. It starts at 1, falls while moving, and movement stops once it reaches 0.
        private float battery;

        private float battery_sin;

        // Seconds without movement since the last GotoPoint. Recharging waits until this reaches
        // battery_period_charge.
        private float timer_calm;

        // Frame countdown set by GotoPoint. The Cube spawns on the frame it reaches exactly 20.
        private int ticks;

        private string signal_send_on_finish;

        private bool is_dead;

        private bool is_battery_shining;

        public HelpyRobot(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            this.texture_idle = GFX.Game["Evidence02/objects_mitaro/helpy_robot/idle"];
            this.texture_battery = GFX.Game["Evidence02/objects_mitaro/helpy_robot/battery"];
            this.color_border = Methods.GetColorFromString(data.Attr("colorBorder", "Violet"));
            this.color_battery = Methods.GetColorFromString(data.Attr("colorBattery", "D884D4"));
            this.speed_x = data.Float("speedX", 160f);
            this.battery_dec_speed = data.Float("batterySpeedDecrease", 0.2f);
            this.battery_inc_speed = data.Float("batterySpeedIncrease", 0.3f);
            this.battery_period_charge = data.Float("batteryWaitChargePeriod", 4f);
            this.signal_send_on_finish = data.Attr("signalSendOnFinish", "");
            int check_dy = data.Int("ballCheckDY", 48);
            // Extends the check area ballCheckDY above the entity. For an entity at (100,200) that
            // is 64×16 with the default 48, the area is (100,152) sized 64×64.
            this.rect = new Rectangle((int)(data.Position.X + offset.X), (int)(data.Position.Y + offset.Y - check_dy), data.Width, data.Height + check_dy);
            // Starts centered, so a width of 64 gives an offset of 32.
            this.dest_dx = (this.dx = data.Width / 2);
            // The Solid is 16 wide, so this keeps its right edge inside the entity's width.
            this.max_dx = data.Width - 16;
            this.battery = 1f;
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            this.level = base.SceneAs<Level>();
            this.player = this.level.Tracker.GetEntity<Player>();
            // Created in Awake because it needs the level, and placed at the starting offset.
            this.level.Add(this.solid = new Solid(this.Position + new Vector2(this.dx, 0f), 16f, 16f, false));
        }

        public override void Update()
        {
            base.Update();
            // Stops within 2 px of the target. With the defaults it moves 160 px/s and drains
            // 0.2/s, so a full battery gives 5 s of travel.
            if (Math.Abs(this.dest_dx - this.dx) > 2f && this.battery > 0f)
            {
                this.dx += this.speed_x * Math.Sign(this.dest_dx - this.dx) * Engine.DeltaTime;
                // The offset is truncated to whole pixels for the Solid.
                this.solid.X = this.Position.X + (int)this.dx;
                this.battery -= this.battery_dec_speed * Engine.DeltaTime;
            }
            else
            {
                this.timer_calm += Engine.DeltaTime;
                // Recharging at 0.3/s starts only after 4 s of calm by default. From empty, that
                // takes about 3.3 s more.
                if (this.timer_calm >= this.battery_period_charge && this.battery < 1f)
                {
                    this.battery += this.battery_inc_speed * Engine.DeltaTime;
                    this.is_battery_shining = this.battery < 1f;
                    if (this.is_battery_shining)
                    {
                        this.battery_sin += 120f * Engine.DeltaTime;
                    }
                }
            }
            
            // Aims each shot from 8 px above the Solid's center at the player's center, at 480
            // px/s.
            if (this.player.X >= base.X && level.OnInterval(0.1f))
            {
                Vector2 pos = new Vector2(this.X + this.dx + 8f, this.Y - 8f);
                this.level.Add(new PelletShot(null, pos, 480f * Vector2.Normalize(this.player.Center - pos), 12f, "Yellow", true, true));
            }
            this.ticks--;
            // With GotoPoint(v, 50), the counter reaches 20 on the 30th update. The Cube then
            // launches upward at 150 px/s, but only if the battery is not empty.
            if (this.ticks == 20 && this.battery > 0f)
            {
                this.level.Add(new Cube(this.Position + new Vector2(this.dx + 8f, -16f), new Vector2(0f, -150f), "Violet"));
            }
        }

        public override void Render()
        {
            base.Render();
            Draw.Rect(this.solid.Position, 16f, 16f, Color.Black);
            this.texture_idle.Draw(this.solid.Position, Vector2.Zero, this.color_border);
            // Battery gauge: a 7 px wide column at x=5 in the sprite, up to 14 px tall, with its
            // base at y=15.
            int w = 7;
            int h = 14;
            int ay = 5;
            int dy = 1 + h;
            float battery_float = h * this.battery;
            int battery_int = (int)battery_float;
            // Battery 0.55 gives 7.7, so 7 full rows are drawn plus one row above them at 70%
            // opacity.
            float battery_part = battery_float - battery_int;
            Draw.Rect(this.solid.Position + new Vector2(ay, dy - battery_int), w, battery_int, this.color_battery);
            if (battery_part > 0f)
            {
                Draw.Rect(this.solid.Position + new Vector2(ay, dy - battery_int - 1), w, 1f, this.color_battery * battery_part);
            }
            if (this.is_battery_shining)
            {
                Draw.Rect(this.solid.Position + new Vector2(ay, dy - battery_int), w, battery_int, Color.White * (0.5f + 0.5f * (float)Math.Sin(battery_sin)));
            }
            if (this.timer_calm < this.battery_period_charge)
            {
                // The calm bar shrinks as the charge wait passes. One second into a 4 s wait gives
                // 15 × 0.75, truncated to 11 px.
                int calm_int = (int)(15f * (1f - this.timer_calm / this.battery_period_charge));
                Draw.Rect(this.solid.Position + new Vector2(1f, 15 - calm_int), 3f, calm_int, this.color_border * 0.5f);
            }
            this.texture_battery.Draw(this.solid.Position, Vector2.Zero, Color.White);
        }

        public bool isVectorInside(Vector2 v)
        {
            return this.rect.Contains(new Point((int)v.X, (int)v.Y));
        }

        public void GotoPoint(Vector2 v, int ticks)
        {
            this.ticks = ticks;
            this.timer_calm = 0f;
            this.is_battery_shining = false;
            // Converts a world X into an offset that centers the Solid 4 px right of the point.
            // With rect.X 100 and x 130, the offset is 26.
            this.dest_dx = v.X - rect.X - 8f + 4f;
            // Clamped to the range 0 to max_dx, so the target always keeps the Solid inside the
            // entity's width.
            if (this.dest_dx < 0f)
            {
                this.dest_dx = 0f;
            }
            if (this.dest_dx > this.max_dx)
            {
                this.dest_dx = this.max_dx;
            }
        }

        public void Die()
        {
            // The flag makes repeated calls do nothing after the first.
            if (this.is_dead)
            {
                return;
            }
            Audio.Play("event:/new_content/game/10_farewell/puffer_splode");
            // Offsets 0, 3, …, 15 on both axes give a 6×6 grid of 36 particles. Each is aimed
            // between 240° and 300°, which is mostly upward in screen space.
            for (int dx = 0; dx <= 16; dx += 3)
            {
                for (int dy = 0; dy <= 16; dy += 3)
                {
                    float speed = Calc.Random.Next(120, 360);
                    float angle = Calc.Random.Next(240, 300) * Calc.DegToRad;
                    this.level.Add(new BatteryDoorParticles(this.Position + new Vector2(dx + this.dx, dy), Calc.AngleToVector(angle, speed), Methods.GetColorBetween(this.color_border, (Calc.Random.Next(0, 2) == 0) ? Color.Black : Color.White, Calc.NextFloat(Calc.Random, 0.4f)), 0.4f + 0.5f * Calc.NextFloat(Calc.Random), 0.3f + 3.6f * Calc.NextFloat(Calc.Random)));
                }
            }
            if (this.signal_send_on_finish != "")
            {
                PortalController.SendSignal(this.level, this.signal_send_on_finish, true);
            }
            this.is_dead = true;
            this.solid.RemoveSelf();
            base.RemoveSelf();
        }
    }
}
