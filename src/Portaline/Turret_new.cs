/*
 * A holdable enemy turret. While standing, it watches a cone of ±scatter within radius around its
 * facing; when the player enters, it sounds an alarm and points at the player for 0.25 s. It then
 * fires count_bullets_max + 1 damaging bullets spaced by bullet_delay, aimed at the locked angle,
 * or at the player's current angle with autoAim. If it loses sight for 0.4 s it returns to Normal.
 * When thrown or sent through a portal, it may land tilted more than 30° from upright; it then
 * waits 0.3 s, fires one last burst along its tilted facing, fades out and is counted in
 * DestroyedTurrets.
 */
using System;

using Celeste.Mod.Entities;
using Monocle;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BelveRel.Portaline {
    [CustomEntity("Portal/Turret_new")]
    class Turret_new : IHoldable {
        
        Player player;

        /// <summary>
        /// Besides the standing cycle, the states WaitAfterRelease, ShootBeforeDeactivating,
        /// Deactivating and AfterDeactivating make up the end-of-life path after a tilted landing.
        /// </summary>
        TurretState turret_state;

        /// <summary>
        /// Half-width of the view cone in radians, also the unit for the shot spread.
        /// </summary>
        float scatter;
        float radius;
        float state_timer;
        float alpha_pointer;
        /// <summary>
        /// Seconds between bullets in a burst.
        /// </summary>
        float bullet_delay;

        bool is_left;
        /// <summary>
        /// When set, each bullet is re-aimed at the player if the player is still visible.
        /// </summary>
        bool is_auto_aim;

        int count_bullets;
        int count_bullets_max;

        const float TURRET_BONK_SPEED = 36 * 4;



        /// <summary>
        /// Реальный угол оружия (от -PI до PI для overflow).
        /// +атан для предоставления вращения направления
        /// +угловой шум, добавленный при свободном полете (полете)
        /// </summary>
        float angle_direction;
        /// <summary>
        /// Угол направления, определяемый систолами. (Нивелирование операций наведения вентильная)
        /// </summary>
        float angle_direction_based;
        /// <summary>
        /// Угол последнего ограничительного прыжка
        /// </summary>
        float angle_rotation;
        /// <summary>
        /// Вращение скорости увеличения (уменьшения) -> угол_поворота.
        /// </summary>
        float angle_rotation_del;

        /// <summary>
        /// Реальный угол скрывшегося игрока.
        /// Обновляется только при проверке
        /// </summary>
        float angle_to_player;
        /// <summary>
        /// Реальный угол фактического действия.
        /// Сохраняется во время выстрела
        /// При наведении выстрела - угол_к_игроку
        /// </summary>
        float angle_shoot;

        /// <summary>
        /// Угол указателя на игрока. Не полностью - во избежание колебаний.
        /// </summary>
        float angle_pointer;

        /// <summary>
        /// The placed position is moved 6 px down, and Render draws the texture 6 px above
        /// Position.
        /// </summary>
        public Turret_new(EntityData data, Vector2 offset) : base(data, offset + new Vector2(0, 6)) {
            radius = data.Int("radius", 100);
            // The data value is a fraction of π; the default 0.145 gives about 0.4555 rad.
            scatter = data.Float("scatter", 0.145f) * (float)Math.PI;
            bullet_delay = data.Float("bulletDelay", 0.1f);
            is_auto_aim = data.Bool("autoAim", false);
            SetDirection(data.Bool("left", true));
            count_bullets_max = data.Int("bullets", 16);
            count_bullets = 0;
            // A faint pointer at 0.1 shows while the turret is idle; BackToNormal fades back to
            // this floor.
            alpha_pointer = 0.1f;
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            player = level.Tracker.GetEntity<Player>();
        }

        protected override MTexture CreateTexture(EntityData data) {
            return GFX.Game["Evidence02/objects_portal/ahorn/turret"];
        }

        public override void Update() {
            base.Update();

            if (state == HoldableState.Holding && is_left != (player.Facing == Facings.Left)) {
                SetDirection(player.Facing == Facings.Left);
            }
            // Spin is integrated the same way as in the companion: above 10 rad/s the rate loses
            // its own value times frame time.
            angle_rotation += angle_rotation_del * Engine.DeltaTime;
            if (Math.Abs(angle_rotation_del) > 10) {
                angle_rotation_del -= Engine.DeltaTime * angle_rotation_del;
            }

            angle_direction = angle_rotation + angle_direction_based;
            // While tumbling, the pointer and the stored shot angle follow the spinning body.
            if (turret_state == TurretState.OnRelease) {
                angle_pointer = angle_direction;
                angle_shoot = angle_direction;
            }


            // OnRelease and AfterDeactivating have no case, so a tumbling or deactivated turret
            // does not look for the player.
            switch (turret_state) {
                case TurretState.Normal:
                    // CheckPlayerVisible also stores angle_to_player, which IFoundYou reads next
                    // frame.
                    if (CheckPlayerVisible(player)) {
                        Audio.Play("event:/portal/turrets/alarm");
                        SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_ACTIVE);
                        SetState(TurretState.IFoundYou, 0.25f);
                        return;
                    }
                    break;
                case TurretState.IFoundYou:
                    if (!CheckPlayerVisible(player)) {
                        SetState(TurretState.IMissYou, 0.4f);
                        return;
                    }
                    // The pointer fades in over 0.2 s and tracks the player's last visible angle.
                    if (alpha_pointer < 1) { alpha_pointer += Engine.DeltaTime / 0.2f; }
                    angle_pointer = angle_to_player;

                    state_timer -= Engine.DeltaTime;
                    // After 0.25 s of sight, the current pointer angle is locked in as the shot
                    // angle and the magazine is refilled.
                    if (state_timer < 0) {
                        SetState(TurretState.Shot, 0);
                        angle_shoot = angle_pointer;
                        count_bullets = count_bullets_max;
                    }
                    break;
                case TurretState.IMissYou:
                    // Seeing the player again within 0.4 s restarts the full 0.25 s lock-on;
                    // otherwise the turret goes to BackToNormal.
                    if (CheckPlayerVisible(player)) {
                        SetState(TurretState.IFoundYou, 0.25f);
                        return;
                    }
                    state_timer -= Engine.DeltaTime;
                    if (state_timer < 0) {
                        SetState(TurretState.BackToNormal, 0.3f);
                    }
                    break;

                case TurretState.Shot:
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0) {
                        state_timer = bullet_delay;
                        // Auto-aim re-aims only while the player is visible; otherwise the last
                        // shot angle is kept.
                        if (is_auto_aim && CheckPlayerVisible(player)) { angle_shoot = angle_to_player; angle_pointer = angle_to_player; }

                        SoundController.PlaySound(SoundController.MASS_TURRET_SHOOT);
                        // The spread is −0.4 to +0.4 scatter around angle_shoot; with the default
                        // scatter that is about ±0.18 rad. These bullets can hurt the player.
                        level.Add(new TurretBullet(base.Center, Calc.AngleToVector(
                        angle_shoot - 0.4f * scatter + Calc.NextFloat(Methods.GetRandomizer(), 0.8f * scatter), 240), true)
                        );

                        // The check comes after the decrement, so 16 loaded means 17 bullets
                        // before BackToNormal.
                        if (--count_bullets < 0) {
                            SetState(TurretState.BackToNormal, 0.3f);
                        }
                    }
                    break;
                case TurretState.BackToNormal:
                    state_timer -= Engine.DeltaTime;
                    // The pointer moves 20% of the way back to the facing each frame and fades at
                    // 5 per second, stopping at 0.1.
                    angle_pointer += 0.2f * (angle_direction - angle_pointer);
                    if (alpha_pointer > 0.1f) {
                        alpha_pointer -= Engine.DeltaTime / 0.2f;
                        if (alpha_pointer < 0.1f) { alpha_pointer = 0.1f; }
                    }
                    if (state_timer <= 0) {
                        SetState(TurretState.Normal, 0.0f);
                        angle_pointer = angle_shoot;
                    }
                    break;


                case TurretState.WaitAfterRelease:
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0) {
                        // The final burst aims along the tilted facing at the moment of landing.
                        SetState(TurretState.ShootBeforeDeactivating, 0);
                        angle_shoot = angle_direction;
                        count_bullets = count_bullets_max;
                    }
                    break;


                case TurretState.ShootBeforeDeactivating:
                    state_timer -= Engine.DeltaTime;
                    // This fires like Shot, but without auto-aim and ending in Deactivating.
                    if (state_timer <= 0) {
                        state_timer = bullet_delay;

                        SoundController.PlaySound(SoundController.MASS_TURRET_SHOOT);
                        level.Add(new TurretBullet(base.Center, Calc.AngleToVector(
                        angle_shoot - 0.4f * scatter + Calc.NextFloat(Methods.GetRandomizer(), 0.8f * scatter), 240), true)
                        );

                        if (--count_bullets < 0) {
                            SetState(TurretState.Deactivating, 0.2f);
                        }
                    }
                    break;
                case TurretState.Deactivating:
                    state_timer -= Engine.DeltaTime;
                    // The pointer fades linearly from 1 to 0 over the 0.2 s timer.
                    alpha_pointer = state_timer / 0.2f;
                    if (state_timer <= 0) {
                        // Completing deactivation counts the turret once here; Die skips the count
                        // for turrets already in AfterDeactivating.
                        PortalStatisticController.ChallengesAddValue(level.Session, "DestroyedTurrets", 1);
                        SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_DISABLED);
                        SetState(TurretState.AfterDeactivating, 0);
                        alpha_pointer = 0;
                    }
                    break;

            }
        }
        private void SetState(TurretState state, float timer) {
            turret_state = state;
            state_timer = timer;
        }

        public override void Render() {
            texture.Draw(
                Position + new Vector2(0, -6),
                new Vector2(texture.Width / 2, texture.Height / 2),
                Color.White * alpha,
                new Vector2((is_left ? -1 : 1), 1),
                angle_direction + ((is_left) ? (float)Math.PI : 0)
                );

            base.Render();
            if (alpha_pointer > 0) {
                Draw.Line(Center, Center + Calc.AngleToVector(angle_pointer, radius), Color.Red * alpha_pointer);
            }

            Methods.DrawText(Position + new Vector2(-10, -36), turret_state.ToString(), Color.White);
        }

        public override bool Die() {
            bool die = base.Die();
            if (die) {
                if (turret_state != TurretState.AfterDeactivating) { PortalStatisticController.ChallengesAddValue(level.Session, "DestroyedTurrets", 1); }
                Audio.Play("event:/portal/turrets/voice/turret_fizzler_1");
            }
            return die;
        }
        /// <summary>
        /// A portal exit boosts the spin as in the companion, but turrets in end-of-life states
        /// keep their state.
        /// </summary>
        protected override void CheckMoveAfterPortal() {
            angle_rotation_del *= 0.8f;
            angle_rotation_del += (angle_rotation_del >= 0 ? 1 : -1) * (float)Math.PI;
            if (!isKindaDead) {
                turret_state = TurretState.OnRelease;
            }
        }

        private bool CheckPlayerVisible(Player player) {
            if (player == null) { return false; }

            Vector2 delta = player.Center - Center;
            if (delta.Length() > radius) { return false; }

            float angle_to_player = Calc.Angle(delta);
            // This shifts the player angle by whole turns toward the facing until the gap is under
            // 3.77. For example, a facing of 3.1416 and a player angle of −3.0 give 3.2832; the
            // gap of 0.14 is inside the default scatter, so the player is visible.
            for (int i = 0; Math.Abs(angle_direction - angle_to_player) >= 3.77 && i < 10; angle_to_player += Math.Sign(angle_direction - angle_to_player) * 6.2832f, i++) ;
            if (angle_to_player < angle_direction - scatter || angle_to_player > angle_direction + scatter) { return false; }
            // The angle is stored only on success, so the field keeps the last visible angle.
            this.angle_to_player = angle_to_player;
            return true;
        }
        private void SetDirection(bool is_left) {
            this.is_left = is_left;
            angle_direction_based = (is_left ? (float)Math.PI : 0f);
            angle_direction = angle_direction_based;
            angle_pointer = angle_direction_based;

            // Turning resets the turret to Normal unless it is firing a burst or in an end-of-life
            // state.
            if (!isKindaDead && turret_state != TurretState.Shot) { turret_state = TurretState.Normal; }
        }
        protected override void OnPickup() {
            base.OnPickup();
            angle_rotation = 0;
            angle_rotation_del = 0;
            // A turret in its final burst can still be rescued by a pickup. The thank-you line
            // plays once fewer than half the magazine remains, for example under 8 of 16. Either
            // way the burst is emptied and the turret returns to BackToNormal, which cancels
            // deactivation.
            if (!isKindaDead || turret_state == TurretState.ShootBeforeDeactivating) {
                if (turret_state == TurretState.ShootBeforeDeactivating && count_bullets < count_bullets_max / 2) {
                    Audio.Play("event:/portal/turrets/voice/turret_thankyou");
                } else {
                    SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_PICKUP);
                }
                SetDirection(player.Facing == Facings.Left);
                SetState(TurretState.BackToNormal, 0.2f);
                count_bullets = 0;
            }
        }
        protected override void OnRelease(Vector2 force) {
            base.OnRelease(force);
            if (!isKindaDead) {
                // Deactivated turrets neither spin nor re-enter OnRelease when thrown.
                angle_rotation_del = force.X * (float)Math.PI;
                turret_state = TurretState.OnRelease;
            }
        }
        protected override void onCollideV(CollisionData data) {
            if (state == HoldableState.Dead) { return; }
            base.onCollideV(data);
            if (Speed.Length() >= 20) {
                Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_side");
            }
            if (Speed.Length() >= 60) {
                angle_rotation_del = 0.5f * angle_rotation_del + 0.1f * Speed.Length();
            } else {
                angle_rotation_del = 0;
                if (turret_state == TurretState.OnRelease) {
                    // The tilt is |angle_rotation| mod 2π, and anything between 30° and 330°
                    // counts as tilted. For example, −4.0 gives 4.0, which is tilted, so the
                    // turret goes to WaitAfterRelease; 6.5 gives 0.217, which is upright, so it
                    // goes to BackToNormal.
                    double angle_rotation_temp = Math.Abs(angle_rotation) % (2 * (float)Math.PI);
                    if (angle_rotation_temp > (Math.PI / 6) && angle_rotation_temp < (2 * Math.PI - Math.PI / 6)) {
                        SetState(TurretState.WaitAfterRelease, 0.3f);
                    } else {
                        SetState(TurretState.BackToNormal, 0.3f);
                    }
                }
            }
            // The bonk voice plays only for turrets that are not in an end-of-life state.
            if (!isKindaDead && Speed.Length() >= TURRET_BONK_SPEED) {
                SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_FLOORBONK);
            }
        }
        protected override void onCollideH(CollisionData data) {
            if (state == HoldableState.Dead) { return; }
            base.onCollideH(data);
            if (Speed.Length() >= 20) {
                Audio.Play("event:/game/05_mirror_temple/crystaltheo_hit_ground");
            }
            if (!isKindaDead && Speed.Length() >= TURRET_BONK_SPEED) {
                SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_FLOORBONK);
            }
        }

        /// <summary>
        /// True for the three end-of-life states; this blocks returning to OnRelease or Normal and
        /// limits pickups to the final-burst rescue.
        /// </summary>
        public bool isKindaDead => turret_state == TurretState.Deactivating || turret_state == TurretState.ShootBeforeDeactivating || turret_state == TurretState.AfterDeactivating;
    }
}
