/*
 * A holdable companion turret that fires at glass rather than at the player. While carried and
 * facing a FieldGlass within its radius, it sounds an alarm, waits 0.25 s, then fires a harmless
 * burst in a cone around its facing and returns to Normal. It also tracks the player's distance:
 * it plays "lost" lines from 160 px away and repeats them until the player comes back into view.
 * Throws and portal exits spin the sprite through angle_rotation. Hard impacts "bonk" it and lower
 * a loyalty statistic, and its death lowers loyalty further and makes the player die 0.3 s later.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BelveRel.Portaline {
    [CustomEntity("Portal/TurretCompanion")]
    class TurretCompanion : IHoldable {

        Player player;

        /// <summary>
        /// The firing cycle runs Normal, IFoundYou (0.25 s), Shot, BackToNormal (0.3 s), then
        /// Normal again; throws and portal exits set OnRelease, which ends at a slow vertical
        /// landing.
        /// </summary>
        TurretState turret_state;

        /// <summary>
        /// Half-width in radians of the view cone in CheckPlayerVisible, and the unit for the
        /// random shot spread.
        /// </summary>
        float scatter;
        /// <summary>
        /// Sets the length of the glass-detection strip, the range of the player-visibility check
        /// and the length of the drawn pointer line.
        /// </summary>
        float radius;
        /// <summary>
        /// Countdown for the current state; in Shot it is the time left until the next bullet.
        /// </summary>
        float state_timer;

        float player_distance;
        float timer_player_lost;
        /// <summary>
        /// Random interval before the next "lost" voice line, reset each time it plays.
        /// </summary>
        float period_player_lost;

        /// <summary>
        /// Seconds since the last throw; side hits within 0.4 s of a throw at 40 px/s or more count
        /// as bonks.
        /// </summary>
        float time_release;

        bool is_left;
        /// <summary>
        /// is_found stops the repeated "lost" lines until a pickup clears is_lost and the cycle can
        /// start again.
        /// </summary>
        bool is_lost;
        bool is_found;
        bool is_bonked;

        bool is_silent;
        /// <summary>
        /// When set, the first vertical collision stops the spin and goes to BackToNormal with no
        /// voice, then clears the flag.
        /// </summary>
        bool is_after_cube_gen;

        /// <summary>
        /// Bullets left in the current burst; it is refilled from count_bullets_max when Shot
        /// starts.
        /// </summary>
        int count_bullets;
        int count_bullets_max;
        /// <summary>
        /// Counts bonks so that every seventh one plays a different line.
        /// </summary>
        int counter_collide;


        // Рисуем указатель на игрока
        float alpha_pointer;

        // Реальный угол оружия (от -PI до PI для overflow).
        // +атан для предоставления вращения направления
        // +угловой шум, добавленный при свободном полете (полете)
        float angle_direction;
        // Угол направления, определяемый систолами.
        float angle_direction_based;
        // Угол последнего ограничительного прыжка
        float angle_rotation;
        /// <summary>
        /// Скорость увеличения (уменьшения) угол_поворота.
        /// </summary>
        float angle_rotation_del;

        // Угол указателя на игрока.
        // Не уменьшается во избежание бесполезных флуктуаций.
        float angle_pointer;
        // Продолжаем улучшать угол указателя игрока.
        // Также легче для интерполяции
        float angle_pointer_dest;

        /// <summary>
        /// Set to 0.2 in Awake; it counts down while the player is missing or dead, and Die sets it
        /// to 0.
        /// </summary>
        float timer_die;
        /// <summary>
        /// A speed of 144 px/s or more makes a collision count as a bonk.
        /// </summary>
        const float TURRET_BONK_SPEED = 36 * 4;
        /// <summary>
        /// The map constructor reads radius and burst size from data, while scatter is fixed.
        /// </summary>
        public TurretCompanion(EntityData data, Vector2 offset) : base(data, offset) {
            radius = data.Int("radius", 100);
            scatter = 0.45814896f;
            SetDirection(data.Bool("left", true));
            count_bullets_max = data.Int("bullets", 16);
            count_bullets = 0;
        }

        /// <summary>
        /// Constructor for turrets spawned in code, with radius 100 and 16 bullets;
        /// is_after_cube_gen makes the first landing quiet.
        /// </summary>
        public TurretCompanion(Vector2 position, bool is_left, bool is_after_cube_gen) : base(position, "") {
            radius = 100;
            scatter = 0.45814896f;
            this.is_after_cube_gen = is_after_cube_gen;
            SetDirection(is_left);
            count_bullets_max = 16;
            count_bullets = 0;
        }

        public override void Awake(Scene scene) {
            base.Awake(scene);
            // The player is looked up once; if none is found, Update counts timer_die down to the
            // turret's death.
            player = level.Tracker.GetEntity<Player>();

            is_collide_pellets = true;
            is_collide_buttons = true;
            timer_die = 0.2f;
        }

        protected override MTexture CreateTexture(EntityData data) {
            return GFX.Game["Evidence02/objects_portal/ahorn/turret_companion"];
        }

        public override void Update() {
            base.Update();
            if (state == HoldableState.Dead) {
                return;
            }
            // While the player is gone or dead, each frame subtracts frame time from timer_die and
            // returns early; when it reaches zero the turret dies.
            if (player == null || player.Dead) {
                if (timer_die > 0) {
                    timer_die -= Engine.DeltaTime;
                    if (timer_die <= 0) {
                        Die();
                    }
                    return;
                }
            }
            // While held, the turret turns to match the player's facing, and SetDirection resets
            // its base angles.
            if (state == HoldableState.Holding && is_left != (player.Facing == Facings.Left)) {
                SetDirection(player.Facing == Facings.Left);
            }

            // Spin is integrated into angle_rotation; above 10 rad/s the rate loses its own value
            // times frame time (about 1/60 per frame at 60 fps), so fast spins slow down and
            // slower ones keep their rate.
            angle_rotation += angle_rotation_del * Engine.DeltaTime;
            if (Math.Abs(angle_rotation_del) > 10) {
                angle_rotation_del -= Engine.DeltaTime * angle_rotation_del;
            }

            // The final angle is the spin added to the base of π (left) or 0 (right).
            angle_direction = angle_rotation + angle_direction_based;


            // Обработка появления игрока при переносе пистолета.
            if (state == HoldableState.Holding && turret_state != TurretState.IFoundYou && turret_state != TurretState.Shot && CheckGlassVisible() && !is_silent) {
                Audio.Play("event:/portal/turrets/alarm");
                SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_GLASSSHOOT);
                SetState(TurretState.IFoundYou, 0.25f);
            }


            // The collision hooks bonk if either this flag or their own speed check reaches 144.
            is_bonked = Speed.Length() >= TURRET_BONK_SPEED;

            time_release += Engine.DeltaTime;

            if (player != null) {
                player_distance = Vector2.Distance(player.Center, Center);
                // The lost state begins once the player is 160 px or more away; the next repeat
                // period is 3.2 s plus a random amount up to 1.6 s.
                if (!is_lost && player_distance >= 160) {
                    is_lost = true;
                    is_found = false;
                    timer_player_lost = 0;
                    period_player_lost = 3.2f + Calc.NextFloat(Methods.GetRandomizer(), 1.6f);

                    if (!is_silent) {
                        SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_PLAYERLOST);
                    }
                }
                if (is_lost && !is_found) {
                    // The player counts as found within 72 px, or anywhere inside the view cone
                    // within radius.
                    if (player_distance <= 72 || CheckPlayerVisible(player)) {
                        is_found = true;
                        if (!is_silent) {
                            SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_PLAYERFOUND);
                        }
                    }
                }
                if (is_lost && !is_found && !is_silent) {
                    timer_player_lost += Engine.DeltaTime;
                    // Repeats come every 3.2 to 4.8 seconds.
                    if (timer_player_lost >= period_player_lost) {
                        timer_player_lost = 0;
                        period_player_lost = 3.2f + Calc.NextFloat(Methods.GetRandomizer(), 1.6f);
                        if (!is_silent) {
                            SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_PLAYERLOST);
                        }
                    }
                }

            }


            switch (turret_state) {
                case TurretState.Normal:

                    // Normal repeats the glass check and returns at once when it triggers,
                    // skipping the rest of the frame.
                    if (state == HoldableState.Holding && CheckGlassVisible() && !is_silent) {
                        Audio.Play("event:/portal/turrets/alarm");
                        SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_GLASSSHOOT);
                        SetState(TurretState.IFoundYou, 0.25f);
                        return;
                    }
                    break;
                case TurretState.IFoundYou:
                    // Letting go, or losing sight of glass, cancels back to Normal; Normal does
                    // not read the 0.4 s timer.
                    if (state != HoldableState.Holding || !CheckGlassVisible()) {
                        SetState(TurretState.Normal, 0.4f);
                        return;
                    }
                    state_timer -= Engine.DeltaTime;
                    // After 0.25 s the burst starts, with the pointer placed at the current facing
                    // and the magazine refilled.
                    if (state_timer < 0) {
                        SetState(TurretState.Shot, 0);
                        angle_pointer = angle_direction;
                        angle_pointer_dest = angle_direction;
                        count_bullets = count_bullets_max;
                    }
                    break;
                case TurretState.Shot:
                    // The pointer fades in at 3 per second up to 0.7 and moves 20% of the way to
                    // the last shot angle each frame.
                    if (alpha_pointer < 0.7f) { alpha_pointer += 3 * Engine.DeltaTime; }
                    angle_pointer += 0.2f * (angle_pointer_dest - angle_pointer);
                    state_timer -= Engine.DeltaTime;
                    if (state_timer <= 0) {
                        state_timer = 0.1f;

                        SoundController.PlaySound(SoundController.MASS_TURRET_SHOOT);

                        // The shot angle starts from the flat facing (π or 0, ignoring spin),
                        // minus 0.4·scatter, plus a random value up to 0.8·scatter, so shots
                        // spread evenly from −0.4 to +0.4 scatter around it.
                        float angle_temp = ((is_left) ? (float)Math.PI : 0) - 0.4f * scatter + Calc.NextFloat(Methods.GetRandomizer(), 0.8f * scatter);
                        angle_pointer_dest = angle_temp;
                        // Passing false makes these bullets harmless to the player; they fly at
                        // 240 px/s.
                        level.Add(new TurretBullet(Center, Calc.AngleToVector(angle_temp, 240f), false));

                        // The check comes after the decrement, so with 16 loaded, shots fire at
                        // counts 16 down to 0: 17 bullets, then BackToNormal.
                        if (--count_bullets < 0) {
                            SetState(TurretState.BackToNormal, 0.3f);
                        }
                    }
                    break;
                case TurretState.BackToNormal:
                    state_timer -= Engine.DeltaTime;
                    alpha_pointer = 0;
                    if (state_timer <= 0) {
                        SetState(TurretState.Normal, 0.0f);
                    }
                    break;
            }
        }

        private void SetState(TurretState state, float timer) {
            turret_state = state;
            state_timer = timer;
        }

        public override void Render() {
            if (state != HoldableState.Dead) {
                // The sprite is drawn 6 px above Position and mirrored when facing left; adding π
                // cancels the left base angle, so an unspun left-facing sprite is just mirrored,
                // not rotated.
                texture.Draw(
                    Position + new Vector2(0, -6),
                    new Vector2(texture.Width / 2, texture.Height / 2),
                    Color.White * alpha,
                    new Vector2((is_left ? -1 : 1), 1),
                    angle_direction + ((is_left) ? (float)Math.PI : 0)
                );

            }
            base.Render();
            if (state != HoldableState.Dead && alpha_pointer > 0) {
                // In silent mode the pointer shakes by up to ±0.1 rad on about 10% of frames.
                Draw.Line(Center, Center + Calc.AngleToVector(angle_pointer + ((is_silent && Calc.Random.NextDouble() < 0.1f) ? (Calc.NextFloat(Calc.Random, 0.2f) - 0.1f) : 0), radius), Color.Red * alpha_pointer);
            }
        }

        /// <summary>
        /// A portal exit keeps 80% of the spin and adds π rad/s in its direction, with zero
        /// counting as positive; for example 2 becomes 1.6 + 3.14 = 4.74. The turret then enters
        /// OnRelease.
        /// </summary>
        protected override void CheckMoveAfterPortal() {
            angle_rotation_del *= 0.8f;
            angle_rotation_del += (angle_rotation_del >= 0 ? 1 : -1) * (float)Math.PI;
            turret_state = TurretState.OnRelease;
        }

        public void SetSilent() {
            is_silent = true;
        }
        public void SetCheckBounds(bool value) {
            is_check_bounds = value;
        }
        private bool CheckGlassVisible() {
            // The strip is radius wide and 10 px tall, starting at Center and reaching toward the
            // facing side; only rectangle overlap with FieldGlass is tested.
            Rectangle rect = new Rectangle((int)(Center.X + (is_left ? -radius : 0)), (int)Center.Y, (int)radius, 10);
            return level.Entities.FindAll<FieldGlass>().Exists(t => t.CollideRect(rect));
        }
        private bool CheckPlayerVisible(Player player) {
            if (player == null) { return false; }

            Vector2 delta = player.Center - Center;
            if (delta.Length() > radius) { return false; }

            float angle_to_player = Calc.Angle(delta);
            // This shifts the player angle by whole turns (6.2832) toward angle_direction, at most
            // 10 times, until the gap is under 3.77, so a spun turret compares angles within the
            // same turn. For example, a direction of 7.0 and a player angle of 0.5 give 6.7832.
            for (int i = 0; Math.Abs(angle_direction - angle_to_player) >= 3.77 && i < 10; angle_to_player += Math.Sign(angle_direction - angle_to_player) * 6.2832f, i++) ;
            if (angle_to_player < angle_direction - scatter || angle_to_player > angle_direction + scatter) { return false; }
            return true;
        }
        /// <summary>
        /// Resets the base, current and pointer angles to the new side, but leaves the spin in
        /// angle_rotation untouched.
        /// </summary>
        private void SetDirection(bool is_left) {
            this.is_left = is_left;
            angle_direction_based = (is_left ? (float)Math.PI : 0f);
            angle_direction = angle_direction_based;
            angle_pointer = angle_direction_based;
        }
        /// <summary>
        /// Picking up stops the spin. The pickup line always plays after a lost state and with a
        /// 40% chance otherwise, unless the turret is silent.
        /// </summary>
        protected override void OnPickup() {
            base.OnPickup();
            angle_rotation = 0;
            angle_rotation_del = 0;
            is_bonked = false;
            if (is_lost) {
                is_lost = false;

                if (!is_silent) {
                    SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_PICKUP);
                }
            } else {
                if (!is_silent && Methods.GetRandomizer().NextDouble() < 0.4f) {
                    SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_PICKUP);
                }
            }
            SetDirection(player.Facing == Facings.Left);
        }

        protected override void OnRelease(Vector2 force) {
            base.OnRelease(force);
            // The throw spin is force.X·π rad/s; for example, force.X of 1 gives about 3.14 rad/s.
            angle_rotation_del = force.X * (float)Math.PI;
            turret_state = TurretState.OnRelease;
            time_release = 0;
        }

        /// <summary>
        /// On the first landing after cube generation, the turret settles quietly and skips the
        /// bounce and bonk logic.
        /// </summary>
        protected override void onCollideV(CollisionData data) {
            base.onCollideV(data);
            if (is_after_cube_gen) {
                angle_rotation = 0;
                angle_rotation_del = 0;
                SetState(TurretState.BackToNormal, 0.3f);
                is_after_cube_gen = false;
                return;
            }
            if (!is_silent && Speed.Length() >= 60) {
                // A bounce at 60 px/s or more keeps half the spin and adds 0.1·speed; for example,
                // a spin of 2 at speed 100 becomes 1 + 10 = 11. Silent turrets always take the
                // stopping branch.
                angle_rotation_del = 0.5f * angle_rotation_del + 0.1f * Speed.Length();
            } else {
                angle_rotation_del = 0;
                if (turret_state == TurretState.OnRelease) {
                    SetState(TurretState.BackToNormal, 0.3f);

                }
            }
            if (!is_silent) {
                if (is_bonked || Speed.Length() >= TURRET_BONK_SPEED) {
                    Bonk();
                }
            }
        }
        protected override void onCollideH(CollisionData data) {
            base.onCollideH(data);
            if (!is_silent) {
                // A side hit bonks when it comes soon after a throw at modest speed, or at bonk
                // speed by either check.
                if ((time_release <= 0.4f && Speed.Length() >= 40) || is_bonked || Speed.Length() >= TURRET_BONK_SPEED) {
                    Bonk();
                }
            }
        }

        /// <summary>
        /// Each bonk costs 2 loyalty; every seventh one plays the laser line instead of the
        /// floor-bonk voice.
        /// </summary>
        private void Bonk() {
            is_bonked = false;

            PortalStatisticController.ChallengesAddValue(level.Session, "TurretCompanionLoyalty", -2);
            if (++counter_collide % 7 == 0) {
                Audio.Play("event:/portal/turrets/voice/turret_shotbylaser07");
                return;
            }
            SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_FLOORBONK);
        }

        protected override void OnSquish(CollisionData data) {
            Die();
        }

        
        /// <summary>
        /// Effects run only when base.Die reports that the turret actually died.
        /// </summary>
        public override bool Die() {
            bool die = base.Die();

            if (die) {
                Speed = Vector2.Zero;
                // The very low depth draws the dying turret in front of nearly everything else.
                Depth = -9999999;

                Add(new DeathEffect(Color.Pink, null));
                
                // Only a death before the player-death grace time runs out, such as a squish,
                // costs loyalty and plays the death line; the grace-time death itself is silent.
                if (timer_die > 0) {
                    SoundController.PlaySound(SoundController.MASS_VOICE_TURRET_COMPANION_DIE);
                    PortalStatisticController.ChallengesAddValue(level.Session, "TurretCompanionLoyalty", -10);
                }
                timer_die = 0;

                // The player is looked up again here rather than taken from the stored field.
                Player player = level.Tracker.GetEntity<Player>();
                if (player != null) {
                    player.Add(new Coroutine(PlayerDieCoroutine(player)));
                }
            }
            return die;
        }
        /// <summary>
        /// Runs on the player: after 0.3 s the player dies from the turret's center.
        /// </summary>
        private System.Collections.IEnumerator PlayerDieCoroutine(Player player) {
            yield return 0.3f;
            Methods.PlayerDieFromPoint(player, Center);
        }
    }
}
