/*
 * A turret placed in the map that fires BossShots on a cooldown while it is active. With
 * activateType "Flag" or "Player distance", activation is re-evaluated each frame; with any other
 * value it stays as activeFromStart set it. While active, Update adds frame time to timer and
 * fires when timer reaches period. A named direction fixes the angle; otherwise each shot aims at
 * the player. An optional plate in the bullet color flashes on each shot and fades back to a faint
 * glow.
 */
using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework.Audio;
using FMOD;
using Celeste.Mod.BelveRel.Celestris;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/BadelineTurret")]
    class BadelineTurret : Entity
    {
        private Level level;
        private Rectangle rect;
        private Color rect_color;
        private BulletTypeEnum shot_type;
        private float timer;
        private float period;
        private float bullet_angle;
        private float bullet_speed;
        private float activate_distance;
        private string activate_type;
        private string flag;
        private bool is_active;
        private bool visuals;
        private string walls_behaviour;
        private bool is_destroy_spinners;
        private bool is_sound;
        private bool is_aim_player;
        private float rect_alpha;

        public BadelineTurret(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            // Enum.Parse throws if bulletType is not the name of a BulletTypeEnum member.
            shot_type = (BulletTypeEnum)Enum.Parse(typeof(BulletTypeEnum), data.Attr("bulletType", "Red"));
            bullet_speed = data.Float("bulletSpeed", 240f);
            activate_type = data.Attr("activateType", "");
            activate_distance = data.Float("activateDistance", 0);
            flag = data.Attr("activateFlag", "");
            period = data.Float("cooldown", 0f);
            // Starting at period minus startDelay delays the first shot by startDelay. Example:
            // cooldown 2 and startDelay 0.5 give timer 1.5, so the first shot comes after 0.5 s of
            // activity and then one every 2 s.
            timer = period - data.Float("startDelay", 0f);
            // collideWalls true makes shots die on walls. Otherwise the behaviour is empty,
            // BasedShot builds no wall collider, and shots pass through.
            walls_behaviour = data.Bool("collideWalls", true) ? "die" : "";
            is_destroy_spinners = data.Bool("collideSpinners", false);
            is_sound = data.Bool("sound", false);
            is_active = data.Bool("activeFromStart", false);
            var direction = data.Attr("direction", "");
            // Angles are in radians with y growing downward, so π/2 points down. Right uses 2π,
            // which is the same direction as 0. Any other value, including empty, makes the turret
            // aim at the player.
            switch (direction) {
                case "Down": bullet_angle = (float)Math.PI / 2; break;
                case "Left": bullet_angle = (float)Math.PI; break;
                case "Up": bullet_angle = (float)Math.PI / 2 * 3; break;
                case "Right": bullet_angle = (float)Math.PI / 2 * 4; break;
                case "DownRight": bullet_angle = (float)Math.PI / 4; break;
                case "DownLeft": bullet_angle = (float)Math.PI / 4 * 3; break;
                case "UpLeft": bullet_angle = (float)Math.PI / 4 * 5; break;
                case "UpRight": bullet_angle = (float)Math.PI / 4 * 7; break;
                default: is_aim_player = true; break;
            }

            visuals = data.Bool("visuals", true);
            if (visuals) {
                int w = 8;
                int h = 8;
                // Up/down turrets get a 16×8 plate and left/right turrets 8×16; diagonal and
                // aiming turrets keep 8×8.
                switch (direction) {
                    case "Down":
                    case "Up":
                        w = 16;
                        break;
                    case "Left":
                    case "Right":
                        h = 16;
                        break;
                }
                // Centered on Center. Example: Center (100,50) with Down gives a rectangle at
                // (92,46), 16 wide and 8 high.
                rect = new Rectangle((int)Center.X - w / 2, (int)Center.Y - h / 2, w, h);
                rect_color = Methods.GetColorFromBullet(shot_type);
                rect_alpha = 0.1f;
            }
        }

        public override void Awake(Scene scene)
        {            
            base.Awake(scene);
            // Update and Shot both read level, so they depend on Awake having run first.
            level = scene as Level;
        }

        public override void Update()
        {
            base.Update();
            switch (activate_type) {
                case "Flag":
                    // An empty flag keeps the turret off whatever the session holds.
                    is_active = (flag != "" && level.Session.GetFlag(flag));
                    break;
                case "Player distance":
                    var player = level.Tracker.GetEntity<Player>();
                    // With no living player, is_active keeps its last value instead of switching
                    // off.
                    if (player != null && !player.Dead) {
                        is_active = Vector2.Distance(Center, player.Center) <= activate_distance;
                    }
                    break;
            }

            if (is_active) {
                timer += Engine.DeltaTime;
                if (timer >= period) {
                    // Reset to zero, so any time past period is dropped.
                    timer = 0;
                    Shot();
                }
            }

            // Example: a 0.6 flash from 0.1 gives 0.7, which falls 0.8 per period, so it is back
            // at 0.1 after 0.75 of a period.
            if (visuals && rect_alpha > 0.1f) {
                // The flash fades over about one period, down to the 0.1 resting glow.
                rect_alpha = Math.Max(0.1f, rect_alpha - 0.8f * Engine.DeltaTime / period);
            }
        }

        private void Shot() {
            if (is_sound) {
                SoundController.PlaySoundIfInsideCamera(level, this, "event:/mitaro/baddy_shot_standart");
            }
            if (is_aim_player) {
                var player = level.Tracker.GetEntity<Player>();
                if (player != null && !player.Dead) {
                    // Re-aimed on every shot; with no living player, the last angle is reused.
                    bullet_angle = Calc.Angle(Center, player.Center);
                }
            }
            if (visuals) {
                // Flashes stack: a new shot adds 0.6 on top of whatever glow remains.
                rect_alpha += 0.6f;
            }
            // Always a plain BossShot, so turret shots can kill the player.
            level.Add(new BossShot(Center, Calc.AngleToVector(bullet_angle, bullet_speed), shot_type, walls_behaviour, is_destroy_spinners));
        }

        public override void Render()
        {
            base.Render();
            if (visuals) Draw.Rect(rect, rect_color * rect_alpha);
        }
    }
}
