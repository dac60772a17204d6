/*
 * Runs a looping bullet-pattern fight for a Badeline chaser built on Celeste's BadelineOldsite.
 * Awake writes the configured delay into the base class's followBehindTime field through DynData
 * and puts GameController into the Paused state. Update watches the base class's following flag,
 * and the first time it turns true it starts the attack coroutine and switches the state back to
 * Normal. Removed restores Normal only if that switch never happened. The attack coroutine yields
 * float delays, which Monocle's Coroutine waits out in seconds, and loops its phases until the
 * entity leaves the scene.
 */
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;
using System.Collections;
using Celeste.Mod.Entities;
using Celeste.Mod.BelveRel.Celestris;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel {
    internal class BadelineChaserBoss : BadelineOldsite {

        /// <summary>
        /// Scene cast to Level in Awake; every bullet is added to it.
        /// </summary>
        private Level level;
        /// <summary>
        /// Captured once in Awake and read by the phases that aim at the player.
        /// </summary>
        private Player player;
        /// <summary>
        /// Reflection wrapper over this entity's BadelineOldsite fields, used to write
        /// followBehindTime and read following.
        /// </summary>
        private DynData<BadelineOldsite> dyn;
        /// <summary>
        /// Delay handed to the base class as followBehindTime in Awake.
        /// </summary>
        private float follow_time;
        /// <summary>
        /// Set once the base class starts following; it keeps the coroutine from being started
        /// twice and tells Removed whether the state was already restored.
        /// </summary>
        private bool is_following;


        /// <summary>
        /// Keeps follow_time until Awake writes it into the base class.
        /// </summary>
        public BadelineChaserBoss(Vector2 position, float follow_time) : base(position, 0) {

            this.follow_time = follow_time;
        }


        /// <summary>
        /// Calls base.Awake first, then replaces the base class's followBehindTime with the
        /// configured delay and holds GameController in the Paused state until following starts.
        /// </summary>
        public override void Awake(Scene scene) {
            base.Awake(scene);

            level = scene as Level;
            player = level.Tracker.GetEntity<Player>();
            dyn = new DynData<BadelineOldsite>(this);
            dyn.Set("followBehindTime", follow_time);
            GameController.SetGameState(GameStateEnum.Paused);
        }

        /// <summary>
        /// If the boss leaves before it ever started following, Update never set Normal, so it is
        /// set here; otherwise Update already did it.
        /// </summary>
        public override void Removed(Scene scene) {
            base.Removed(scene);
            if (!is_following) GameController.SetGameState(GameStateEnum.Normal);
        }


        /// <summary>
        /// Polls the base class's following flag every frame. On the first frame it is true, the
        /// attack coroutine is added as a component and the game state returns to Normal, and
        /// is_following stops this from running again.
        /// </summary>
        public override void Update() {
            base.Update();

            if (!is_following && dyn.Get<bool>("following")) {

                is_following = true;
                Add(new Coroutine(StartAttack()));
                GameController.SetGameState(GameStateEnum.Normal);

            }
        }


        /// <summary>
        /// Endless cycle of nine timed phases. Angles are in radians with y pointing down, so -π/2
        /// is straight up and π/2 is straight down.
        /// </summary>
        private IEnumerator StartAttack() {

            while (true) {

                // Phase 1: 20 volleys, each after a 0.2 s wait, of five shots along the current
                // direction to the player at speeds 240, 300, 360, 420 and 480, so each volley
                // strings out into a line.
                for (int i = 0; i < 20; i++) {

                    yield return 0.2f;

                    Vector2 vector = Vector2.Normalize(player.Center - Center);
                    for (int j = 0; j < 5; j++) {
                        level.Add(new BadelineShotEnemy(Center, (240f + 60f * j) * vector, BulletTypeEnum.Red, 0.5f));
                    }
                    Audio.Play("event:/mitaro/baddy_shot_standart");
                }


                yield return 1f;


                // The warning sound plays 0.5 s before the ring below fires.
                Audio.Play("event:/mitaro/th_warning");

                yield return 0.5f;

                Audio.Play("event:/mitaro/th_tan00");

                // Phase 2: one burst of 12 spokes 30° apart, each with eight stars at speeds 30 to
                // 660 in steps of 90, for 96 stars in all.
                for (int i = 0; i < 12; i++) {
                    for (int k = 0; k < 8; k++) {
                        level.Add(new BadelineShotEnemy(Center, Calc.AngleToVector(i * (float)Math.PI * 2f / 12f, 30 + 90 * k), BulletTypeEnum.StarViolet, 3f));
                    }
                }

                yield return 3.6f;

                var mass_bullets2 = new BulletTypeEnum[] { BulletTypeEnum.ArrowYellow, BulletTypeEnum.ArrowRed, BulletTypeEnum.ArrowViolet, BulletTypeEnum.ArrowBlue, BulletTypeEnum.ArrowGreen };

                // Phase 3: ten waves with i = 3 to 12 arms spread around the aim to the player.
                // The spacing uses integer division, so for i = 7 the arms sit at 0, 51, 102 …
                // degrees.
                for (int i = 3; i <= 12; i++) {

                    Audio.Play("event:/mitaro/th_tan00");

                    var angle_to_player = Calc.Angle(Center, player.Center);

                    for (int j = 0, count = i; j < count; j++) {
                        for (int k = 0; k < 5; k++) {
                            // Each arm has five arrows at -8, -4, 0, 4 and 8 degrees off the arm,
                            // and the start offset 5 * (2 - |k - 2|) gives 0, 5, 10, 5 and 0
                            // pixels, pushing the middle arrow ahead into a chevron.
                            var angle_fixed = angle_to_player + MathHelper.ToRadians(360 * j / count + 4 * (k - 2));
                            level.Add(new AlienShotAccel(Center + Calc.AngleToVector(angle_fixed, 5 * (2 - Math.Abs(k - 2))),
                                              Calc.AngleToVector(angle_fixed, 30), mass_bullets2[k], 1.03f, 600f));
                        }
                    }

                    yield return 0.9f;
                }

                yield return 2f;

                var mass_stars_volcano = new BulletTypeEnum[] { BulletTypeEnum.StarLightBlue,BulletTypeEnum.StarGreen, BulletTypeEnum.StarRed, BulletTypeEnum.StarYellow, BulletTypeEnum.StarViolet };

                // Phase 4: 40 bursts 0.04 s apart, each of two stars launched upward within ±10°
                // (NextFloat gives 0 to 2, minus 1) at a random speed from 30 to 399. Each star
                // gets a downward (0, 360) vector as AlienShotGrav's third argument and a random
                // color from the five.
                for (int i = 0; i < 40; i++) {

                    Audio.Play("event:/mitaro/th_tan00");

                    for (int j = 0; j < 2; j++) {

                        level.Add(new AlienShotGrav(Center, Calc.AngleToVector(-MathF.PI / 2 + MathHelper.ToRadians(10 * (-1 + Calc.NextFloat(Calc.Random, 2))), Calc.Random.Next(30, 400)), new Vector2(0, 360), mass_stars_volcano[Calc.Random.Next(0, mass_stars_volcano.Length)]));
                    }


                    yield return 0.04f;
                }


                yield return 1.6f;

                // Twelve entries, so index j gives one color to each of the 12 shots in a volley;
                // the six colors repeat once.
                var mass_bullet3 = new BulletTypeEnum[] { BulletTypeEnum.Red, BulletTypeEnum.Yellow, BulletTypeEnum.Green, BulletTypeEnum.Blue, BulletTypeEnum.Violet, BulletTypeEnum.White, BulletTypeEnum.Red, BulletTypeEnum.Yellow, BulletTypeEnum.Green, BulletTypeEnum.Blue, BulletTypeEnum.Violet, BulletTypeEnum.White };
                // Phase 5: nine volleys, each after 0.6 s. Both angles are the aim to the player
                // plus their own random offset within ±15°.
                for (int i = 0; i < 9; i++) {
                    yield return 0.6f;
                    Audio.Play("event:/mitaro/baddy_shot_standart");
                    var randomized_angle = Calc.Angle(Center, player.Center);
                    for (int j = 0; j < 12; j++) {
                        var new_angle = randomized_angle + 15f / 180f * MathF.PI * (float)((Calc.Random.NextDouble() - 0.5) * 2);
                        var final_angle_multiplier = randomized_angle + 15f / 180f * MathF.PI * (float)((Calc.Random.NextDouble() - 0.5) * 2);
                        // The first vector has negative length, so each shot starts moving away
                        // from the player at 60 to 148 (60 + 8j). The second vector, of length 500
                        // toward the player, fills the same argument slot as phase 4's downward
                        // (0, 360).
                        level.Add(new AlienShotGrav(Center,
                                                    Calc.AngleToVector(new_angle, -60 - 8 * j),
                                                    Calc.AngleToVector(final_angle_multiplier, 500),
                                                    mass_bullet3[j]));
                    }
                }

                yield return 2.8f;

                var mass_stars3 = new BulletTypeEnum[] { BulletTypeEnum.StarViolet, BulletTypeEnum.StarRed };

                // Phase 6: twelve rings of eight stars at speed 60, 0.5 s apart, alternating
                // violet and red by i % 2.
                for (int i = 0; i < 12; i++) {
                    Audio.Play("event:/mitaro/th_tan00");

                    for (int j = 0; j < 8; j++) {
                        level.Add(new BadelineShotEnemy(Center, Calc.AngleToVector(j * (float)Math.PI * 2f / 8f, 60), mass_stars3[i % mass_stars3.Length], 8f));
                    }

                    yield return 0.5f;
                }

                yield return 1.8f;

                var mass_bullet4 = new BulletTypeEnum[] { BulletTypeEnum.HeartRed, BulletTypeEnum.HeartOrange, BulletTypeEnum.HeartYellow, BulletTypeEnum.HeartGreen, BulletTypeEnum.HeartLightBlue, BulletTypeEnum.HeartBlue, BulletTypeEnum.HeartViolet, BulletTypeEnum.HeartWhite };

                // Phase 7: six waves 0.6 s apart. Each wave has four spokes at -24, -12, 0 and 12
                // degrees from the aim (12j - 24), each spoke with eight hearts at speeds 30 to
                // 44, plus a copy of every shot pointing the opposite way (+π).
                for (int i = 0; i < 6; i++) {

                    Audio.Play("event:/mitaro/th_tan00");


                    var angle_to_player = Calc.Angle(player.Center - Center);

                    for (int j = 0; j < 4; j++) {
                        for (int k = 0; k < mass_bullet4.Length; k++) {
                            level.Add(new AlienShotAccel(Center, Calc.AngleToVector(angle_to_player + MathF.PI / 180 * (12 * j - 24), 30 + 2 * k), mass_bullet4[k], 1.07f, 400f));
                            level.Add(new AlienShotAccel(Center, Calc.AngleToVector(angle_to_player + MathF.PI / 180 * (12 * j - 24) + MathF.PI, 30 + 2 * k), mass_bullet4[k], 1.07f, 400f));
                        }
                    }

                    yield return 0.6f;
                }

                yield return 1.2f;

                var mass_stars4 = new BulletTypeEnum[] { BulletTypeEnum.HeartRed, BulletTypeEnum.HeartOrange, BulletTypeEnum.HeartYellow, BulletTypeEnum.HeartGreen, BulletTypeEnum.HeartLightBlue, BulletTypeEnum.HeartViolet }; 

                // Phase 8: sixteen rings of eight, 0.05 s apart, each turned a further 15°
                // (2π/24), so the last ring is turned 225°. The colors cycle through six by i % 6.
                for (int i = 0; i < 16; i++) {
                    Audio.Play("event:/mitaro/th_tan00");

                    for (int j = 0; j < 8; j++) {
                        level.Add(new BadelineShotEnemy(Center, Calc.AngleToVector(j * (float)Math.PI * 2f / 8f + i * (float)Math.PI * 2f / 24f, 60), mass_stars4[i % mass_stars4.Length], 8f));
                    }

                    yield return 0.05f;
                }

                yield return 6f;

                var mass_bullets5 = new BulletTypeEnum[] { BulletTypeEnum.ArrowRed, BulletTypeEnum.ArrowViolet, BulletTypeEnum.ArrowBlue, BulletTypeEnum.ArrowGreen, BulletTypeEnum.ArrowYellow };

                // Number of shot pairs per sweep; each pair turns π/12 further, so 12 pairs cover
                // half a turn.
                int count_shots = 12;

                // Phase 9: 99 rounds before the whole cycle starts again. bullet_id grows by 2
                // each round so the colors shift along the five-entry array, and each round lasts
                // about 12 × 0.02 + 0.5 = 0.74 s.
                for (int i = 0, bullet_id = 0; i < 99;  i++, bullet_id += 2) {
                    // pos is taken once per round, so the whole round fires from the same point
                    // even if the boss moves during the waits.
                    var pos = Center;
                    // A quarter turn past the aim to the player; with no player the angle is π/2
                    // alone, which is straight down.
                    var angle = MathF.PI / 2 + (player == null ? 0f : Calc.Angle(player.Center - Center));

                    for (int j = 0; j < count_shots; j++) {
                        Audio.Play("event:/mitaro/baddy_shot_standart");
                        for (int k = 0;k < 2; k++) {
                            // The k = 1 shot points opposite the k = 0 shot (+π), so together the
                            // two sweeps trace a full circle.
                            level.Add(new AlienShotSlowdownRetarget(mass_bullets5[(bullet_id + k) % mass_bullets5.Length], pos, Calc.AngleToVector(angle + j * MathF.PI / count_shots + k * MathF.PI, 80), 1.2f, 0.15f, 360));
                        }

                        yield return 0.02f;
                    }

                    Audio.Play("event:/mitaro/th_tan02");

                    // Closing ring of six at 60° spacing and speed 40, colored two steps ahead.
                    // The fourth argument grows by 0.02 per shot (4.8 to 4.9), and the last one is
                    // -360 where the sweep used 360.
                    for (int j = 0; j < 6; j++) {
                        level.Add(new AlienShotSlowdownRetarget(mass_bullets5[(bullet_id + 2) % mass_bullets5.Length], pos, Calc.AngleToVector(angle + j * MathF.PI * 2 / 6, 40), 4.8f + 0.02f * j, 0.02f, -360));
                    }

                    yield return 0.5f;
                }
            }
        }

        /// <summary>
        /// Follows StartAttack's phase order; the comments below note where counts, speeds or
        /// delays differ.
        /// </summary>
        private IEnumerator StartAttack_Hard() {

            while (true) {

                for (int i = 0; i < 20; i++) {

                    yield return 0.2f;

                    Vector2 vector = Vector2.Normalize(player.Center - Center);
                    for (int j = 0; j < 5; j++) {
                        level.Add(new BadelineShotEnemy(Center, (240f + 60f * j) * vector, BulletTypeEnum.Red, 0.5f));
                    }
                    Audio.Play("event:/mitaro/baddy_shot_standart");
                }


                yield return 1f;


                Audio.Play("event:/mitaro/th_warning");

                yield return 0.5f;

                Audio.Play("event:/mitaro/th_tan00");

                for (int i = 0; i < 12; i++) {
                    for (int k = 0; k < 8; k++) {
                        level.Add(new BadelineShotEnemy(Center, Calc.AngleToVector(i * (float)Math.PI * 2f / 12f, 30 + 90 * k), BulletTypeEnum.StarViolet, 3f));
                    }
                }

                yield return 3.6f;

                var mass_bullets2 = new BulletTypeEnum[] { BulletTypeEnum.ArrowYellow, BulletTypeEnum.ArrowRed, BulletTypeEnum.ArrowViolet, BulletTypeEnum.ArrowBlue, BulletTypeEnum.ArrowGreen };

                // Eight waves (3 to 10 arms) instead of ten, with a start speed of 70 and 1.04f.
                for (int i = 3; i <= 10; i++) {

                    Audio.Play("event:/mitaro/th_tan00");

                    var angle_to_player = Calc.Angle(Center, player.Center);

                    for (int j = 0, count = i; j < count; j++) {
                        for (int k = 0; k < 5; k++) {
                            var angle_fixed = angle_to_player + MathHelper.ToRadians(360 * j / count + 4 * (k - 2));
                            level.Add(new AlienShotAccel(Center + Calc.AngleToVector(angle_fixed, 5 * (2 - Math.Abs(k - 2))),
                                              Calc.AngleToVector(angle_fixed, 70), mass_bullets2[k], 1.04f, 600f));
                        }
                    }

                    yield return 0.9f;
                }


                yield return 2f;

                var mass_stars_volcano = new BulletTypeEnum[] { BulletTypeEnum.StarLightBlue, BulletTypeEnum.StarGreen, BulletTypeEnum.StarRed, BulletTypeEnum.StarYellow, BulletTypeEnum.StarViolet };

                for (int i = 0; i < 40; i++) {

                    Audio.Play("event:/mitaro/th_tan00");

                    for (int j = 0; j < 2; j++) {

                        level.Add(new AlienShotGrav(Center, Calc.AngleToVector(-MathF.PI / 2 + MathHelper.ToRadians(10 * (-1 + Calc.NextFloat(Calc.Random, 2))), Calc.Random.Next(30, 400)), new Vector2(0, 360), mass_stars_volcano[Calc.Random.Next(0, mass_stars_volcano.Length)]));
                    }


                    yield return 0.04f;
                }


                yield return 1.6f;

                var mass_bullet3 = new BulletTypeEnum[] { BulletTypeEnum.Red, BulletTypeEnum.Yellow, BulletTypeEnum.Green, BulletTypeEnum.Blue, BulletTypeEnum.Violet, BulletTypeEnum.White, BulletTypeEnum.Red, BulletTypeEnum.Yellow, BulletTypeEnum.Green, BulletTypeEnum.Blue, BulletTypeEnum.Violet, BulletTypeEnum.White };

                // 24 volleys, each followed by 0.24 s; π/12 gives the same ±15° spread as in
                // StartAttack.
                for (int i = 0; i < 24; i++) {
                    Audio.Play("event:/mitaro/baddy_shot_standart");

                    var randomized_angle = Calc.Angle(Center, player.Center);
                    for (int j = 0; j < 12; j++) {

                        var new_angle = randomized_angle + MathF.PI / 12 * (float)((Calc.Random.NextDouble() - 0.5) * 2);
                        var final_angle_multiplier = randomized_angle + MathF.PI / 12 * (float)((Calc.Random.NextDouble() - 0.5) * 2);
                        level.Add(new AlienShotGrav(Center,
                                                    Calc.AngleToVector(new_angle, -60 - 8 * j),
                                                    Calc.AngleToVector(final_angle_multiplier, 500),
                                                    mass_bullet3[j]));
                    }

                    yield return 0.24f;

                }

                yield return 2.8f;

                var mass_stars3 = new BulletTypeEnum[] { BulletTypeEnum.StarViolet, BulletTypeEnum.StarRed };

                // 24 double rings 0.3 s apart, at speeds 60 and 120.
                for (int i = 0; i < 24; i++) {
                    Audio.Play("event:/mitaro/th_tan00");

                    for (int k = 0; k < 2; k++) {
                        for (int j = 0; j < 8; j++) {
                            level.Add(new BadelineShotEnemy(Center, Calc.AngleToVector(j * (float)Math.PI * 2f / 8f, 60 + 60 * k), mass_stars3[i % mass_stars3.Length], 8f));
                        }
                    }

                    yield return 0.3f;
                }

                yield return 3.2f;

                var mass_bullet4 = new BulletTypeEnum[] { BulletTypeEnum.HeartRed, BulletTypeEnum.HeartOrange, BulletTypeEnum.HeartYellow, BulletTypeEnum.HeartGreen, BulletTypeEnum.HeartLightBlue, BulletTypeEnum.HeartBlue, BulletTypeEnum.HeartViolet, BulletTypeEnum.HeartWhite };

                // Eleven waves 0.12 s apart. The spoke angles j · 60° are turned a further 6°
                // (2π/60) each wave, 60° by the last, with eight hearts per spoke at speeds 30 to
                // 44.
                for (int i = 0; i < 11; i++) {
                    Audio.Play("event:/mitaro/th_tan00");

                    for (int j = 0; j < 12; j++) {
                        for (int k = 0; k < 8; k++) {
                            level.Add(new AlienShotAccel(Center, Calc.AngleToVector(j * (float)Math.PI * 2f / 6f + i * MathF.PI * 2 / 60 , 30 + 2 * k), mass_bullet4[k], 1.07f, 400f));
                        }
                    }

                    yield return 0.12f;
                }

                yield return 1.2f;

                var mass_stars4 = new BulletTypeEnum[] { BulletTypeEnum.HeartRed, BulletTypeEnum.HeartOrange, BulletTypeEnum.HeartYellow, BulletTypeEnum.HeartGreen, BulletTypeEnum.HeartLightBlue, BulletTypeEnum.HeartViolet };

                for (int i = 0; i < 16; i++) {
                    Audio.Play("event:/mitaro/th_tan00");

                    for (int j = 0; j < 8; j++) {
                        level.Add(new BadelineShotEnemy(Center, Calc.AngleToVector(j * (float)Math.PI * 2f / 8f + i * (float)Math.PI * 2f / 24f, 60), mass_stars4[i % mass_stars4.Length], 8f));
                    }

                    yield return 0.05f;
                }

                yield return 8f;

                var mass_bullets5 = new BulletTypeEnum[] { BulletTypeEnum.ArrowRed, BulletTypeEnum.ArrowGreen, BulletTypeEnum.ArrowViolet, BulletTypeEnum.ArrowBlue, BulletTypeEnum.ArrowYellow };

                // Rotation carried from round to round. It grows 10° per round, so the cross makes
                // a full turn every 36 rounds.
                var angle = 0f;

                // 999 rounds 0.1 s apart of a four-armed cross. Each arm fires three shots at
                // speeds 120, 240 and 360, starting 4 pixels out along the arm, colored by i % 5.
                for (int i = 0; i < 999; i++) {
                    Audio.Play("event:/mitaro/baddy_shot_standart");

                    for (int k = 0; k < 4; k++) {
                        var v = Calc.AngleToVector(angle + k * MathF.PI * 2 / 4, 1);
                        for (int attempt = 120; attempt <= 360; attempt += 120) {
                            level.Add(new BadelineShotEnemy(Center + 4 * v, (attempt * 1f) * v, mass_bullets5[i % mass_bullets5.Length], 1.2f));
                        }

                    }

                    angle += 10f / 180 * MathF.PI;

                    yield return 0.1f;
                }
            }
        }
    }
}
