/*
 * A carriable sentry that watches a cone in front of it and fires bursts of bullets at the player,
 * built on the shared holdable physics. Each Update lets the base move it, mirrors the player's
 * facing while it is carried, advances the body spin and steps a timer-driven state machine.
 * Normal watches, IFoundYou locks on, Shot fires, and IMissYou and BackToNormal wind down. A throw
 * or portal trip puts it in OnRelease, and its landing decides whether it recovers or tips into a
 * final burst and deactivation, which counts toward the DestroyedTurrets statistic.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;
using System;
using Celeste.Mod.BelveRel;

namespace Celeste.Mod.BelveRel.Portaline
{
    [CustomEntity("Portal/Turret")]
    internal class Turret : IHoldable
    {
        /// <summary>
        /// Looked up once in Awake. It is null when the tracker has no player, which the visibility
        /// and aiming helpers accept.
        /// </summary>
        private Player player;
        private TurretState turret_state;
        private float scatter, scatter_bullets; // angle accuracy
        private float radius;                   // sight radius
        private float state_timer;
        private float alpha_pointer;
        private float bullet_delay;
        private bool is_auto_aim;
        private int count_bullets;              // current count of bullets in magazine
        private int count_bullets_max;          // max count of bullets in magazine

        /// <summary>
        /// A live turret plays its bonk voice at impact speeds of 144 px/s or more.
        /// </summary>
        private const float TURRET_BONK_SPEED = 6.0f * 24.0f;

        private bool is_left;
        /// <summary>
        /// Aim angle in radians. Its neutral value is 0 facing right and π facing left.
        /// </summary>
        private float angle;
        private float angle_del;
        /// <summary>
        /// Offset added to angle for both the aiming line and the bullets. It eases toward the
        /// player during lock-on.
        /// </summary>
        private float angle_pointer_del;


        // .ctor
        public Turret(EntityData data, Vector2 offset) : base(data, offset + new Vector2(0, 6))
        {
            // The map position is shifted down 6 px; Render draws the sprite 6 px above Position.
            radius = data.Int("radius", 100);
            // Scatter values are multiples of π, so the default 0.145 becomes about 0.4555 rad,
            // the value the other constructor hard-codes. A negative scatterBullets, including the
            // −1 default, reuses the sight scatter.
            scatter = data.Float("scatter", .145f) * (float)Math.PI;
            scatter_bullets = data.Float("scatterBullets", -1f) * (float)Math.PI;
            if (scatter_bullets < 0) scatter_bullets = scatter;
            bullet_delay = data.Float("bulletDelay", .1f);
            is_auto_aim = data.Bool("autoAim", false);

            SetDirection(data.Bool("left", true));
            count_bullets_max = data.Int("bullets", 16);
            count_bullets = 0;
            alpha_pointer = 0.1f;
        }
        public Turret(Vector2 position, bool is_left, int bullets = 16) : base(position)
        {
            radius = 100;
            scatter = 0.45553094f;
            scatter_bullets = scatter;
            bullet_delay = .1f;

            SetDirection(is_left);
            count_bullets_max = bullets;
            count_bullets = 0;
            alpha_pointer = 0.1f;
        }

        // Methods
        public override void Awake(Scene scene)
        {
            base.Awake(scene);
            player = level.Tracker.GetEntity<Player>();
            is_collide_pellets = true;
        }

        protected override MTexture CreateTexture(EntityData data = null)
        {
            return GFX.Game["Evidence02/objects_portal/ahorn/turret"];
        }

        public override void Update()
        {
            base.Update();

            if (state == HoldableState.Holding)
            {
                if (is_left != (player.Facing == Facings.Left))
                {
                    SetDirection(player.Facing == Facings.Left);
                }
            }

            angle += angle_del * Engine.DeltaTime;
            // Above 10 rad/s the spin loses DeltaTime times itself each frame, shrinking toward
            // zero in either direction. Slower spins continue unchanged.
            if (Math.Abs(angle_del) > 10)
            {
                angle_del -= Engine.DeltaTime * angle_del;
            }

            switch (turret_state)
            {
                case TurretState.Normal:
                    if (CheckPlayerVisible(player))
                    {
                        Audio.Play("event:/portal/turrets/alarm");
                        SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_ACTIVE);
                        SetState(TurretState.IFoundYou, 0.25f);
                    }
                    break;
                case TurretState.IFoundYou:
                    if (!CheckPlayerVisible(player))
                    {
                        SetState(TurretState.IMissYou, 0.4f);
                        angle_pointer_del = 0;
                        break;
                    }
                    if (alpha_pointer < 1)
                    {
                        alpha_pointer += Engine.DeltaTime / 0.2f;
                    }
                    // Each frame the aim offset moves 40% of the way toward the player's
                    // direction, measured relative to the current angle.
                    angle_pointer_del = 0.6f * angle_pointer_del + 0.4f * Methods.NormalizeAngle(GetAngleToPlayer(player) - angle);

                    state_timer -= Engine.DeltaTime;
                    if (state_timer < 0)
                    {
                        // The timer is zero, so firing starts on the next frame with a full
                        // magazine.
                        SetState(TurretState.Shot, 0.0f);
                        count_bullets = count_bullets_max;
                    }

                    break;
                case TurretState.IMissYou:
                    if (CheckPlayerVisible(player))
                    {
                        SetState(TurretState.IFoundYou, 0.25f);
                        break;
                    }
                    state_timer -= Engine.DeltaTime;
                    if (state_timer < 0)
                    {
                        SetState(TurretState.BackToNormal, 0.30f);
                    }
                    break;
                case TurretState.Shot:
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0)
                    {
                        state_timer = bullet_delay;
                        // With autoAim, the offset snaps to the player at each shot while the
                        // player stays visible. Otherwise the aim from lock-on is kept.
                        if (is_auto_aim && CheckPlayerVisible(player))
                        {
                            angle_pointer_del = Methods.NormalizeAngle(GetAngleToPlayer(player) - angle);
                        }
                        SoundController.PlaySound(SoundController.MASS_TURRET_SHOOT);
                        // Bullets leave the center at 240 px/s along the aim angle, shifted by a
                        // random amount in [−0.4, +0.4) times scatter_bullets.
                        level.Add(new TurretBullet(Center, Calc.AngleToVector(angle + angle_pointer_del - 0.4f * scatter_bullets + Calc.NextFloat(Methods.GetRandomizer(), 0.8f * scatter_bullets), 240f), true));
                        // The count drops after each shot and the burst ends only below zero, so a
                        // magazine of 16 fires 17 bullets.
                        if (--count_bullets < 0)
                        {
                            SetState(TurretState.BackToNormal, 0.3f);
                        }
                    }
                    break;
                case TurretState.BackToNormal:
                    state_timer -= Engine.DeltaTime;
                    // The aim offset shrinks by 20% per frame, and the line fades toward its 0.1
                    // idle opacity before the turret resumes watching.
                    angle_pointer_del *= 0.8f;
                    if (alpha_pointer > 0.1f)
                    {
                        alpha_pointer -= Engine.DeltaTime / 0.2f;
                    }

                    if (state_timer <= 0)
                    {
                        SetState(TurretState.Normal, 0.0f);
                        angle_pointer_del = 0f;
                    }
                    break;
                // A tipped-over turret waits out its timer, then empties a full magazine before
                // deactivating.
                case TurretState.WaitAfterRelease:
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0)
                    {
                        SetState(TurretState.ShootBeforeDeactivating, 0.0f);
                        count_bullets = count_bullets_max;
                    }
                    break;
                case TurretState.ShootBeforeDeactivating:
                    state_timer -= Engine.DeltaTime;

                    if (state_timer <= 0)
                    {
                        state_timer = bullet_delay;
                        SoundController.PlaySound(SoundController.MASS_TURRET_SHOOT);
                        // Unlike Shot, this burst never re-aims; it keeps the current angle and
                        // offset.
                        level.Add(new TurretBullet(Center, Calc.AngleToVector(angle + angle_pointer_del - 0.4f * scatter_bullets + Calc.NextFloat(Methods.GetRandomizer(), 0.8f * scatter_bullets), 240f), true));
                        if (--count_bullets < 0)
                        {
                            SetState(TurretState.Deactivating, 0.2f);
                        }
                    }
                    break;
                // A thrown turret idles here until onCollideV settles it on landing or it is
                // picked up.
                case TurretState.OnRelease:
                    break;
                case TurretState.Deactivating:

                    state_timer -= Engine.DeltaTime;
                    // The line's opacity follows the remaining time, fading linearly from 1 to 0
                    // over 0.2 s.
                    alpha_pointer = state_timer / 0.2f;

                    if (state_timer <= 0)
                    {
                        // Counts the turret as destroyed; Die does not count it again.
                        PortalStatisticController.ChallengesAddValue(level.Session, "DestroyedTurrets", 1);
                        SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_DISABLED);
                        SetState(TurretState.AfterDeactivating, 0.0f);
                        alpha_pointer = 0;
                    }
                    break;
                case TurretState.AfterDeactivating:
                    break;
            }
        }
        public void SetState(TurretState state, float timer)
        {
            turret_state = state;
            state_timer = timer;
        }
        /// <summary>
        /// Forces an immediate final burst of bullets + 1 shots along the current angle with no
        /// offset, followed by deactivation. The zero timer fires the first shot on the next
        /// Update.
        /// </summary>
        public void Explode(int bullets = 9)
        {
            turret_state = TurretState.ShootBeforeDeactivating;
            state_timer = 0;
            angle_pointer_del = 0;
            count_bullets_max = bullets;
            count_bullets = count_bullets_max;
        }
        public override void Render()
        {
            // The sprite is mirrored when facing left and rotated by angle plus the base angle, so
            // both facings at rest draw at an equivalent zero rotation (0 or 2π).
            texture.Draw(Position + new Vector2(0, -6), new Vector2(texture.Width / 2, texture.Height / 2), Color.White * alpha, new Vector2(is_left ? -1 : 1, 1), angle + GetBaseAngle);
            base.Render();
            if (alpha_pointer > 0)
            {
                float len = 1f;
                // The aiming line is stepped outward 3 px at a time and stops at the first solid
                // that is not FieldGlass, then is clamped to radius.
                while (len < radius)
                {
                    len += 3f;
                    if (level.CollideCheck<Solid>(Center + Calc.AngleToVector(angle + angle_pointer_del, len))
                        && !level.CollideCheck<FieldGlass>(Center + Calc.AngleToVector(angle + angle_pointer_del, len)))
                    {
                        break;
                    }
                }
                if (len > radius)
                {
                    len = radius;
                }
                Draw.Line(Center, Center + Calc.AngleToVector(angle + angle_pointer_del, len), Color.Red * alpha_pointer);
            }
        }

        public override bool Die()
        {
            // base.Die succeeds only on the first death, so the statistic and voice happen once.
            bool result = base.Die();
            if (result)
            {
                if (turret_state != TurretState.AfterDeactivating) PortalStatisticController.ChallengesAddValue(level.Session, "DestroyedTurrets", 1);
                Audio.Play("event:/portal/turrets/voice/turret_fizzler_1");
            }
            return result;
        }
        protected override void CheckMoveAfterPortal()
        {
            // After a portal the spin keeps 80% and gains π rad/s in its current direction, so 2
            // becomes 1.6 + π. A live turret then waits for its landing as if thrown.
            angle_del *= 0.8f;
            angle_del += (angle_del >= 0 ? 1 : -1) * (float)Math.PI;
            if (!isKindaDead) turret_state = TurretState.OnRelease;
        }

        private bool CheckPlayerVisible(Player player)
        {
            if (player == null)
            {
                return false;
            }
            Vector2 ab = player.Center - Center;
            // The player is visible only if within radius, inside ±scatter of the aim angle using
            // the unwrapped angle, and in a line of sight sampled every 3 px that only
            // non-FieldGlass solids block.
            if (ab.Length() > radius)
            {
                return false;
            }
            float angle_to_player = GetAngleToPlayer(player);
            if (!(this.angle - scatter <= angle_to_player && angle_to_player <= this.angle + scatter))
            {
                return false;
            }
            float len = ab.Length();
            for (int i = 0; i <= len; i += 3)
            {
                if (level.CollideCheck<Solid>(Center + Calc.AngleToVector(angle_to_player, i))
                    && !level.CollideCheck<FieldGlass>(Center + Calc.AngleToVector(angle_to_player, i)))
                {
                    return false;
                }
            }
            return true;
        }
        private float GetAngleToPlayer(Player player)
        {
            if (player == null) return 0f;

            float angle_to_player = Calc.Angle(player.Center - Center);
            // Calc.Angle returns a value in (−π, π]. While the gap to angle is at least 216°, it
            // is shifted by 2π toward angle, at most 10 times. Facing left with angle π, a raw
            // −3.0 is 6.14 away, so it becomes about 3.28, which is 0.14 away.
            for (int i = 0; Math.Abs(angle - angle_to_player) >= 216 * Math.PI / 180.0 && i < 10; angle_to_player += 360 * Math.Sign(angle - angle_to_player) * (float)Math.PI / 180, i++)
            {
                ;
            }
            return angle_to_player;
        }
        private void SetDirection(bool is_left)
        {
            this.is_left = is_left;
            angle = GetBaseAngle;
            // Changing facing resets the aim to the base angle and sends a live turret back to
            // watching, unless it is mid-burst.
            if (!isKindaDead && turret_state != TurretState.Shot)
            {
                turret_state = TurretState.Normal;
            }
        }

        protected override void OnPickup()
        {
            base.OnPickup();
            angle = GetBaseAngle;
            angle_del = 0;
            // Pickup calms a live turret, or one still firing its final burst. If a final burst
            // has under half the magazine left (below 8 of 16), a thank-you line plays instead of
            // the usual pickup voice.
            if (!isKindaDead || turret_state == TurretState.ShootBeforeDeactivating)
            {
                if (turret_state == TurretState.ShootBeforeDeactivating && count_bullets < count_bullets_max / 2)
                {
                    Audio.Play("event:/portal/turrets/voice/turret_thankyou");
                }
                else
                {
                    SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_PICKUP);
                }

                bool isLeft = player.Facing == Facings.Left;
                if (isLeft != is_left)
                {
                    SetDirection(isLeft);
                }
                SetState(TurretState.BackToNormal, 0.2f);
                // Emptying the magazine and switching to BackToNormal stops any burst, including
                // the final one, and leads back to Normal.
                count_bullets = 0;
            }
        }
        protected override void OnRelease(Vector2 force)
        {
            base.OnRelease(force);
            if (!isKindaDead)
            {
                // Release spin is π rad/s per unit of force.X, signed by the throw direction.
                angle_del = force.X * (float)Math.PI;
                turret_state = TurretState.OnRelease;
            }
        }

        protected override void onCollideV(CollisionData data)
        {
            base.onCollideV(data);
            if (state == HoldableState.Dead)
            {
                return;
            }
            // Speed is post-bounce. A hit sound plays from 20 px/s. From 60 px/s the spin becomes
            // half the old rate plus a tenth of the speed; below that it stops.
            if (Speed.Length() >= 20)
            {
                Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_side");
            }
            if (Speed.Length() >= 60)
            {
                angle_del = 0.50f * angle_del + 0.10f * this.Speed.Length();
            }
            else
            {
                angle_del = 0;
                if (turret_state == TurretState.OnRelease)
                {
                    // After a throw, a settling landing measures tilt as angle plus the base
                    // angle, modulo 2π. A tilt beyond 30° either side of upright, such as π/2
                    // facing right, tips the turret into WaitAfterRelease. A tilt of 0 (right at
                    // rest) or 2π (left at rest) lets it recover.
                    float angle_spring = Math.Abs(angle + GetBaseAngle) % (2*(float)Math.PI);
                    if (Math.PI / 6 < angle_spring && angle_spring < 11 * Math.PI / 6)
                    {
                        SetState(TurretState.WaitAfterRelease, 0.3f);
                    }
                    else
                    {
                        SetState(TurretState.BackToNormal, 0.3f);
                    }
                }
            }

            if (!isKindaDead && Speed.Length() >= TURRET_BONK_SPEED)
            {
                SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_FLOORBONK);
            }
        }
        protected override void onCollideH(CollisionData data)
        {
            base.onCollideH(data);
            if (state == HoldableState.Dead)
            {
                return;
            }
            if (Speed.Length() >= 20)
            {
                Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_ground");
            }
            if (!isKindaDead && Speed.Length() >= TURRET_BONK_SPEED)
            {
                SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_FLOORBONK);
            }
        }

        private float GetBaseAngle
        {
            get
            {
                return is_left ? (float)Math.PI : 0;
            }
        }

        public bool isKindaDead
        {
            // True for the three end-of-life states. Such turrets ignore facing changes and
            // release, and pickup rescues only one still in its final burst.
            get { return turret_state == TurretState.Deactivating || turret_state == TurretState.ShootBeforeDeactivating|| turret_state == TurretState.AfterDeactivating; }
        }
    }
}
