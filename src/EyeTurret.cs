using System;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;

namespace Celeste.Mod.BelveRel
{
    /// <summary>
    /// An eye that fires BossShot patterns while active and sleeps with its lid shut otherwise.
    /// Breaker boxes and cutscenes find it by tag, switch it and give it a new pattern.
    /// </summary>
    [CustomEntity("BelveRel/EyeTurret")]
    class EyeTurret : Entity
    {
        private Level level;
        private Player player;
        private string tag;
        private string pattern;
        private int count;
        private int index;
        private int step;
        private BulletTypeEnum shot_type;
        private float bullet_speed;
        private float period;
        private float timer;
        private float angle;
        private bool is_active;
        private MTexture texture_eye = GFX.Game["Evidence02/objects_mitaro/eye_turret/fg_eye"];
        private MTexture texture_pupil = GFX.Game["Evidence02/objects_mitaro/eye_turret/fg_pupil"];
        private MTexture texture_lid = GFX.Game["Evidence02/objects_mitaro/eye_turret/fg_lid01"];

        public EyeTurret(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            tag = data.Attr("tag", "");
            // Enum.Parse throws if bulletType does not name a BulletTypeEnum member exactly.
            shot_type = (BulletTypeEnum)Enum.Parse(typeof(BulletTypeEnum), data.Attr("bulletType", "Red"));
            bullet_speed = data.Float("bulletSpeed", 120f);
            period = data.Float("cooldown", 1.5f);
            SetPattern(data.Attr("pattern", "Aim"), 0, true, 0);
            if (data.Bool("activeFromStart", false))
                Activate(true);
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            level = scene as Level;
        }

        /// <summary>
        /// A pattern is a kind (Aim, Ring or Spiral; anything else aims) with an optional two-digit
        /// count of turrets sharing it, e.g. "Ring03". Sharing turrets fire in turn, index giving
        /// this one's place: with 3 turrets, index 1 fires a third of a cooldown after index 0.
        /// step is the pattern step to start from.
        /// </summary>
        public void SetPattern(string pattern, int step, bool is_reset_timer, int index)
        {
            count = 1;
            if (pattern.Length > 2 && int.TryParse(pattern.Substring(pattern.Length - 2), out int n) && n > 0)
            {
                count = n;
                pattern = pattern.Substring(0, pattern.Length - 2);
            }
            this.pattern = pattern;
            this.step = step;
            this.index = index;
            if (is_reset_timer)
                ResetTimer();
        }

        public void Activate(bool is_reset_timer)
        {
            is_active = true;
            if (is_reset_timer)
                ResetTimer();
        }

        /// <summary>
        /// In a DestroyTurrets game each active turret switched off counts toward the goal.
        /// </summary>
        public void Deactivate()
        {
            if (is_active && GameController.GoalType() == GoalEnum.AlienTurrets)
                GameController.AddGoalCurrent(1, true);
            is_active = false;
        }

        // The first shot comes one cooldown after the reset, plus this turret's turn.
        private void ResetTimer() => timer = period * (1f + (float)(index % count) / count);

        public override void Update()
        {
            base.Update();
            if (player == null || player.Scene == null)
                player = level.Tracker.GetEntity<Player>();
            if (player != null)
                angle = Calc.Angle(player.Center - Center);
            if (!is_active || player == null || player.Dead)
                return;
            timer -= Engine.DeltaTime;
            if (timer <= 0f)
            {
                timer += period;
                Shoot();
            }
        }

        private void Shoot()
        {
            SoundController.PlaySoundIfInsideCamera(level, this, "event:/mitaro/baddy_shot_standart");
            switch (pattern)
            {
                case "Ring":
                    // Twelve shots around, the ring turned by 10 degrees each step.
                    for (int i = 0; i < 12; i++)
                        Fire(step * MathHelper.Pi / 18 + i * MathHelper.TwoPi / 12);
                    break;
                case "Spiral":
                    // One shot per step, 22.5 degrees further round each time.
                    Fire(step * MathHelper.Pi / 8);
                    break;
                default:
                    Fire(angle);
                    break;
            }
            step++;
        }

        private void Fire(float direction)
        {
            level.Add(new BossShot(Center, Calc.AngleToVector(direction, bullet_speed), shot_type));
        }

        public override void Render()
        {
            base.Render();
            texture_eye.DrawCentered(Center);
            if (is_active)
                texture_pupil.DrawCentered(Center + Calc.AngleToVector(angle, 3f));
            else
                texture_lid.DrawCentered(Center);
        }

        public string GetTag => tag;
        public bool isActive => is_active;
    }
}
