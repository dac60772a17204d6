/*
 * Runs scripted sequences around an HKRadianceBoss entity: an intro that reveals the boss, and a
 * final sequence in which the player must land a set number of hits. Each sequence gets its
 * settings from a loader entity placed in the map, which reads entity data and owns the sprites
 * the cutscene adds and removes. The intro loader checks the boss's activation flag in Awake: if
 * the flag is empty or already set it starts the music and removes itself, and otherwise it hides
 * the boss and adds a talk component whose callback spawns the intro cutscene, which sets that
 * flag in OnEnd. The final cutscene looks up its loader when it begins and reads every tunable
 * value from it. A second final-cutscene class runs a variant with a fixed hit count and fixed
 * timing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;
using Celeste.Mod.Entities;

namespace Celeste.Mod.BelveRel
{
    [CustomEntity("BelveRel/HKRadianceFinalCutsceneLoader")]
    class HKRadiance_FinalCutsceneLoader : Entity
    {
        /// <summary>
        /// Created only when backgroundSprite is non-empty; it is attached to the entity by
        /// StartAnimation and detached by StopAnimation.
        /// </summary>
        private Sprite sprite;

        /// <summary>
        /// Guards against adding the sprite twice or removing it when it was never added.
        /// </summary>
        private bool is_animation_started;

        public int count_hits;
        public string anim_player;
        public string anim_boss;
        public string flag_start;
        public string flag_on_hit;
        public string flag_final_hit;
        public string sound_start;
        public string anim_player_hit;
        public string anim_boss_hit;
        public string anim_boss_final_hit;
        public string sound_hit;
        public string sound_final_hit;
        public float player_dx;
        public float player_dy;
        public float blackout_on_hit;
        public float final_whiteout_period;
        public bool is_custom_explosion_on_hit;

        /// <summary>
        /// Every field falls back to a default when its attribute is absent; empty strings mean
        /// that cue is skipped by the cutscene.
        /// </summary>
        public HKRadiance_FinalCutsceneLoader(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            string sprite_id = data.Attr("backgroundSprite", "");
            if (sprite_id != "")
            {
                this.sprite = GFX.SpriteBank.Create(sprite_id);
                // The offset is added to the sprite's local position, so the sprite is drawn
                // relative to this entity.
                this.sprite.Position += new Vector2(data.Float("backSpriteDX", 0f), data.Float("backSpriteDY", 0f));
            }
            this.player_dx = data.Float("playerDX", -48f);
            this.player_dy = data.Float("playerDY", 0f);
            this.anim_player = data.Attr("animationPlayerStart", "");
            this.anim_boss = data.Attr("animationBossStart", "");
            this.flag_start = data.Attr("flagStart", "");
            this.sound_start = data.Attr("soundStart", "");
            // With the default of 18 hits and the 0.32 s cooldown between hits, the hit phase
            // lasts at least 17 × 0.32 = 5.44 s.
            this.count_hits = data.Int("countHits", 18);
            this.flag_on_hit = data.Attr("flagHit", "");
            this.sound_hit = data.Attr("soundHit", "");
            // Added to the cutscene's black overlay on each hit, so 18 hits at 0.03 give an
            // overlay alpha of 0.54.
            this.blackout_on_hit = data.Float("blackoutOnHit", 0.03f);
            this.anim_player_hit = data.Attr("animationPlayerHit", "");
            this.anim_boss_hit = data.Attr("animationBossHit", "");
            this.anim_boss_final_hit = data.Attr("animationBossFinalHit", "");
            this.sound_final_hit = data.Attr("soundFinalHit", "");
            this.flag_final_hit = data.Attr("flagFinalHit", "");
            this.final_whiteout_period = data.Float("finalWhiteoutPeriod", 2.4f);
            this.is_custom_explosion_on_hit = data.Bool("customExplosionOnHit", true);
        }

        /// <summary>
        /// Does nothing when the sprite is null or already added; the flag stays false in the null
        /// case, so StopAnimation also does nothing afterwards.
        /// </summary>
        public void StartAnimation()
        {
            if (!is_animation_started && sprite != null)
            {
                is_animation_started = true;
                Add(sprite);
            }
        }

        public void StopAnimation()
        {
            if (is_animation_started)
            {
                is_animation_started = false;
                Remove(sprite);
            }
        }
    }

    /// <summary>
    /// The interactive final sequence: it moves the player and camera into place, waits for a
    /// number of rising-edge presses of a swing button, then plays timed particle bursts and sets
    /// flags. All optional sounds, flags and animations come from the loader.
    /// </summary>
    class HKRadiance_FinalCutscene : CutsceneEntity
    {
        private Player player;
        private HKRadianceBoss boss;
        private HKRadiance_FinalCutsceneLoader loader;

        private PlayerAttacher player_attacher;
        private CameraAttacher camera_attacher;

        /// <summary>
        /// Kept as a field so OnEnd can stop the looping eruption sound if the cutscene ends before
        /// the coroutine stops it.
        /// </summary>
        private FMOD.Studio.EventInstance sound_eruption;

        /// <summary>
        /// Overlay strengths that Render draws over the whole HUD; alpha_blackout only grows, by
        /// blackout_on_hit per hit.
        /// </summary>
        private float alpha_blackout;
        private float alpha_whiteout;
        private float alpha_white_flashbang;

        public HKRadiance_FinalCutscene(Player player, HKRadianceBoss boss) : base(true, false)
        {
            // The HUD tag makes Render draw in the 1920×1080 HUD space, which the full-screen
            // rectangles assume.
            Tag = Tags.HUD;

            this.player = player;
            this.boss = boss;
        }

        public override void OnBegin(Level level)
        {
            // The iterator body does not run until the coroutine first advances, so the loader
            // assigned below is set before Cutscene reads it.
            Add(new Coroutine(Cutscene(level)));
            Methods.MakeCutsceneUnskippable(level);

            // A HKRadiance_FinalCutsceneLoader must exist in the level; Cutscene dereferences it
            // on its first line.
            loader = level.Entities.FindFirst<HKRadiance_FinalCutsceneLoader>();
            Methods.PlayerLock(player, true);
        }

        private IEnumerator Cutscene(Level level)
        {
            // With the default playerDX of -48 and playerDY of 0, the player is placed 48 px left
            // of the boss centre, which is why the hit loop forces the player to face right.
            Vector2 player_pos_final = boss.Center + new Vector2(loader.player_dx, loader.player_dy);
            level.Add(player_attacher = new PlayerAttacher(player, player_pos_final, 0.6f));
            // The camera aims at the midpoint between boss and player, shifted 20 px down.
            level.Add(camera_attacher = new CameraAttacher(level.Camera, (boss.Center + player_pos_final) / 2f + new Vector2(0f, 20f)));

            // Every beam entity is removed so none remain active during the sequence.
            foreach (var beam in level.Entities.FindAll<HKRadianceBeam>())
            {
                beam.RemoveSelf();
            }
            HKShadowLineEffect shadow_effect = level.Entities.FindFirst<HKShadowLineEffect>();
            if (shadow_effect != null)
            {
                shadow_effect.SetDestination(boss.Y + 64f, 2f * 60f);
            }

            yield return 1.6f;

            // Each start cue is optional; an empty string skips it.
            if (loader.sound_start != "")
            {
                Audio.Play(loader.sound_start);
            }
            if (loader.flag_start != "")
            {
                level.Session.SetFlag(loader.flag_start);
            }
            if (loader.anim_boss != "")
            {
                boss.PlayAnimationIfExists(loader.anim_boss);
            }
            if (loader.anim_player != "")
            {
                player.Sprite.Play(loader.anim_player);
            }

            yield return 4f;

            // The player is released into the normal state so they can act during the hit phase;
            // the loop below counts hits itself.
            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
            bool is_input_old = false;
            float attack_delay = 0f;
            // If count_hits is zero or negative the loop never runs and the sequence goes straight
            // to the final hit.
            for (int slaps = loader.count_hits; slaps > 0;)
            {
                // While the cooldown runs, input is not sampled and is_input_old keeps its value
                // from the hit frame.
                if (attack_delay > 0f)
                {
                    attack_delay -= Engine.DeltaTime;
                }
                else
                {
                    bool is_input_now = Kelper.KelperModule.SwingButton.Check;
                    // A hit counts only on the frame the button goes from released to pressed.
                    // Because is_input_old stays true through the cooldown, a button still held
                    // when the cooldown ends does not count until it is released and pressed
                    // again.
                    if (is_input_now && !is_input_old)
                    {
                        slaps--;
                        attack_delay = 0.32f;

                        alpha_blackout += loader.blackout_on_hit;
                        // The shake is applied on every hit, on top of the overlay getting darker.
                        camera_attacher.SetShakingTemp(2, 0.16f);
                        if (loader.flag_on_hit != "")
                        {
                            level.Session.SetFlag(loader.flag_on_hit);
                        }
                        if (loader.sound_hit != "")
                        {
                            Audio.Play(loader.sound_hit);
                        }
                        if (loader.anim_boss_hit != "")
                        {
                            boss.PlayAnimationIfExists(loader.anim_boss_hit);
                        }
                        if (loader.anim_player_hit != "")
                        {
                            player.Sprite.Play(loader.anim_player_hit);
                        }
                        // Spawns 30 particles around the boss centre, offset by x in [-6, 35] and
                        // y in [-36, 35], aimed within -20 to 19 degrees, with speed growing by
                        // index; for i = 29 the speed is 58.8 plus up to 189.6. Roughly one in
                        // five is yellow.
                        if (loader.is_custom_explosion_on_hit)
                        {
                            for (int i = 0; i < 30; i++)
                            {
                                level.Add(new HKRadianceParticle(boss.Center + new Vector2(Calc.Random.Next(-6, 36), Calc.Random.Next(-36, 36)), Calc.AngleToVector(Calc.Random.Next(-20, 20) * Calc.DegToRad, 24f + 1.2f * i + Calc.NextFloat(Calc.Random, 120f + 2.4f * i)), Calc.Random.Next(0, 5) == 0 ? Color.Yellow : Color.White, 0.3f + Calc.NextFloat(Calc.Random, 0.7f), 0.2f + Calc.NextFloat(Calc.Random, 0.4f), 0.6f + Calc.NextFloat(Calc.Random, 0.9f), "Evidence02/objects_hk/particle"));
                            }
                        }
                    }
                    // Updated only outside the cooldown; see the rising-edge rule above.
                    is_input_old = is_input_now;
                }
                // Forced every frame so the player keeps facing the boss while free to move.
                if (player != null && !player.Dead)
                {
                    player.Facing = Facings.Right;
                }
                // One iteration per frame; the cooldown is measured in Engine.DeltaTime.
                yield return null;
            }

            if (loader.anim_boss_final_hit != "")
            {
                boss.PlayAnimationIfExists(loader.anim_boss_final_hit);
            }
            if (loader.sound_hit != "")
            {
                // The hit sound is started twice at once, giving two overlapping instances for the
                // final hit.
                for (int i = 0; i < 2; i++)
                {
                    Audio.Play(loader.sound_hit);
                }
            }

            // 60 particles in random directions at speeds of 160 to 479; every tenth one (indices
            // 0, 10, …, 50) is yellow, so 6 of them.
            for (int i = 0; i < 60; i++)
            {
                level.Add(new HKRadianceParticle(boss.Center, Calc.AngleToVector(Calc.NextAngle(Calc.Random), Calc.Random.Next(160, 480)), i % 10 == 0 ? Color.Yellow : Color.White, 0.3f + Calc.NextFloat(Calc.Random, 0.7f), 0.7f + Calc.NextFloat(Calc.Random, 0.3f), 1.2f + Calc.NextFloat(Calc.Random, 1.3f), "Evidence02/objects_hk/particle"));
            }

            // The player is returned to the dummy state and locked for the rest of the sequence.
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;

            yield return 1.2f;
            // Adds the loader's background sprite 1.2 s after the final hit.
            loader.StartAnimation();

            yield return 2f;

            sound_eruption = Audio.Play("event:/mitaro/radiance_wave");

            // 40 waves of 18 particles, one wave every 0.04 s. Angles of 215 to 269 degrees point
            // up and to the left, since negative y is up.
            for (int i = 0; i < 40; i++)
            {
                for (int j = 0; j < 18; j++)
                {
                    level.Add(new HKRadianceParticle(boss.Center, Calc.AngleToVector(Calc.Random.Next(215, 270) * Calc.DegToRad, 36f + Calc.NextFloat(Calc.Random, 120f)), Color.White, 0.2f + Calc.NextFloat(Calc.Random, 0.5f), 0.2f + Calc.NextFloat(Calc.Random, 0.4f), 2f + Calc.NextFloat(Calc.Random, 2.4f), "Evidence02/objects_hk/particle"));
                }
                yield return 0.04f;
            }
            // The eruption sound lasts only as long as the particle waves.
            sound_eruption.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            if (loader.sound_final_hit != "")
            {
                Audio.Play(loader.sound_final_hit);
            }
            for (int i = 0; i < 30; i++)
            {
                // Angles 270 to 569 degrees cover every whole degree except 210 through 269.
                level.Add(new HKRadianceParticle(boss.Center, Calc.AngleToVector(Calc.Random.Next(270, 570) * Calc.DegToRad, 60f + Calc.NextFloat(Calc.Random, 120f)), Color.White, 0.3f + Calc.NextFloat(Calc.Random, 0.7f), 0.5f + Calc.NextFloat(Calc.Random, 0.4f), 1.2f + Calc.NextFloat(Calc.Random, 1.8f), "Evidence02/objects_hk/particle"));
            }

            if (loader.flag_final_hit != "")
            {
                level.Session.SetFlag(loader.flag_final_hit);
            }

            // The 9999999 s wait keeps the final state, with the player locked, before EndCutscene
            // runs.
            yield return 9999999f;
            EndCutscene(level);
        }

        /// <summary>
        /// Restores what the sequence changed: the boss is shown, any eruption sound is stopped,
        /// and the player is unlocked into the normal state.
        /// </summary>
        public override void OnEnd(Level level)
        {
            boss.Visible = true;
            if (sound_eruption != null)
            {
                sound_eruption.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            }
            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
        }

        /// <summary>
        /// The overlays are drawn in this order, so the white layers cover the black one.
        /// </summary>
        public override void Render()
        {
            base.Render();

            if (alpha_blackout > 0f)
            {
                // Starting at -1 with a size of 1922×1082 covers the 1920×1080 HUD with a 1 px
                // margin on each side.
                Monocle.Draw.Rect(-1f, -1f, 1922f, 1082f, Color.Black * alpha_blackout);
            }
            if (alpha_white_flashbang > 0f)
            {
                Monocle.Draw.Rect(-1f, -1f, 1922f, 1082f, Color.White * alpha_white_flashbang);
            }
            if (alpha_whiteout > 0f)
            {
                Monocle.Draw.Rect(-1f, -1f, 1922f, 1082f, Color.White * alpha_whiteout);
            }
        }
    }









    /// <summary>
    /// A variant of the final sequence with a fixed count of 24 hits, a 0.16 s cooldown and the
    /// Talk input. It fades a black background and runs a white flash before the hits, then sets
    /// the boss's activation flag in OnEnd.
    /// </summary>
    class HKRadiance_FinalCutscene_old : CutsceneEntity
    {
        private Player player;
        private HKRadianceBoss boss;
        private HKRadiance_FinalCutsceneLoader loader;

        private PlayerAttacher player_attacher;
        private CameraAttacher camera_attacher;

        /// <summary>
        /// alpha_background fades in to 0.4, and alpha_white_flashbang rises to 1 and falls back to
        /// 0; Render draws both over the whole HUD.
        /// </summary>
        private float alpha_background;
        private float alpha_white_flashbang;
        private bool show_background_debug_label;

        public HKRadiance_FinalCutscene_old(Player player, HKRadianceBoss boss) : base(true, false)
        {
            Tag = Tags.HUD;
            Depth = -99;

            this.player = player;
            this.boss = boss;
        }

        public override void OnBegin(Level level)
        {
            Add(new Coroutine(Cutscene(level)));

            loader = level.Entities.FindFirst<HKRadiance_FinalCutsceneLoader>();
            Methods.PlayerLock(player, true);
        }

        private IEnumerator Cutscene(Level level)
        {
            Vector2 player_pos_final = boss.Center + new Vector2(loader.player_dx, loader.player_dy);
            level.Add(player_attacher = new PlayerAttacher(player, player_pos_final, 0.6f));
            level.Add(camera_attacher = new CameraAttacher(level.Camera, (boss.Center + player_pos_final) / 2f));

            foreach (var beam in level.Entities.FindAll<HKRadianceBeam>())
            {
                beam.RemoveSelf();
            }
            HKShadowLineEffect shadow_effect = level.Entities.FindFirst<HKShadowLineEffect>();
            if (shadow_effect != null)
            {
                shadow_effect.SetDestination(boss.Y + 64f, 2f * 60f);
            }

            if (loader.flag_start != "")
            {
                level.Session.SetFlag(loader.flag_start);
            }
            // At dt/1.2 per frame the background reaches 0.4 after about 0.48 s.
            while (alpha_background < 0.4f)
            {
                alpha_background += Engine.DeltaTime / 1.2f;
                yield return null;
            }

            show_background_debug_label = true;
            // The loader sprite and the optional boss animation start once the background has
            // faded in.
            loader.StartAnimation();
            if (loader.anim_boss != "")
            {
                boss.PlayAnimationIfExists(loader.anim_boss);
            }

            yield return 1f;

            // Raises the camera target by 40 px before the flash.
            camera_attacher.SetDestination(camera_attacher.GetDestination() + new Vector2(0f, -40f));
            Audio.Play("event:/mitaro/radiance_appear");
            // The flash reaches full white in about 0.06 s and then fades out over about 0.42 s.
            while (alpha_white_flashbang < 1f)
            {
                alpha_white_flashbang += Engine.DeltaTime / 0.06f;
                yield return null;
            }
            show_background_debug_label = false;

            for (int i = 0; i < 30; i++)
            {
                level.Add(new HKRadianceParticle(boss.Center, Calc.AngleToVector(Calc.Random.Next(235, 270) * Calc.DegToRad, 18f + 1.2f * i + Calc.NextFloat(Calc.Random, 40f + 2.4f * i)), Color.White, 0.3f + Calc.NextFloat(Calc.Random, 0.7f), 0.2f + Calc.NextFloat(Calc.Random, 0.4f), 1f + Calc.NextFloat(Calc.Random, 1.2f), "Evidence02/objects_hk/particle"));
            }
            for (int i = 0; i < 20; i++)
            {
                // Angles 270 to 594 degrees span 325 degrees, so this burst spreads in most
                // directions.
                level.Add(new HKRadianceParticle(boss.Center, Calc.AngleToVector(Calc.Random.Next(270, 595) * Calc.DegToRad, 9f + Calc.NextFloat(Calc.Random, 20f)), Color.White, 0.3f + Calc.NextFloat(Calc.Random, 0.7f), 0.2f + Calc.NextFloat(Calc.Random, 0.4f), 0.4f + Calc.NextFloat(Calc.Random, 0.3f), "Evidence02/objects_hk/particle"));
            }
            while (alpha_white_flashbang > 0f)
            {
                alpha_white_flashbang -= Engine.DeltaTime / 0.42f;
                yield return null;
            }

            yield return 2f;

            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
            bool is_input_old = false;
            float attack_delay = 0f;
            int slaps = 24;
            while (slaps > 0)
            {
                if (attack_delay > 0f)
                {
                    attack_delay -= Engine.DeltaTime;
                }
                else
                {
                    // Uses the same rising-edge and cooldown scheme as HKRadiance_FinalCutscene,
                    // but with the Talk input.
                    bool is_input_now = Input.Talk.Check;
                    if (is_input_now && !is_input_old)
                    {
                        for (int i = 0; i < 30; i++)
                        {
                            int dx = Calc.Random.Next(-6, 36);
                            int dy = Calc.Random.Next(-36, 36);
                            float depth_temp = 0.2f + Calc.NextFloat(Calc.Random, 0.4f);
                            float angle = Calc.Random.Next(-20, 20);
                            // Next(0, 3) != 0 makes about two particles in three yellow.
                            bool is_yellow = Calc.Random.Next(0, 3) != 0;
                            level.Add(new HKRadianceParticle(boss.Center + new Vector2(dx, dy), Calc.AngleToVector(angle * Calc.DegToRad, 18f + 1.2f * i + Calc.NextFloat(Calc.Random, 80f + 2.4f * i)), is_yellow ? Color.Yellow : Color.White, 0.3f + Calc.NextFloat(Calc.Random, 0.7f), depth_temp, 0.2f + Calc.NextFloat(Calc.Random, 0.3f), "Evidence02/objects_hk/particle"));
                        }

                        slaps--;
                        attack_delay = 0.16f;
                    }
                    is_input_old = is_input_now;
                }
                if (player != null && !player.Dead)
                {
                    player.Facing = Facings.Right;
                }
                yield return null;
            }

            EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            boss.Visible = true;
            // Setting the activation flag lets the intro loader remove itself on later loads
            // instead of replaying the intro.
            level.Session.SetFlag(boss.GetActivationFlag);

            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
        }

        public override void Render()
        {
            base.Render();

            if (show_background_debug_label)
            {
                ActiveFont.Draw("some back animation idk", new Vector2(1440f, 320f), new Vector2(0.5f, 0.5f), new Vector2(1.44f, 1.44f), Color.Black);
            }
            if (alpha_background > 0f)
            {
                Monocle.Draw.Rect(-1f, -1f, 1922f, 1082f, Color.Black * alpha_background);
            }
            if (alpha_white_flashbang > 0f)
            {
                Monocle.Draw.Rect(-1f, -1f, 1922f, 1082f, Color.White * alpha_white_flashbang);
            }
        }
    }






    /// <summary>
    /// Decides in Awake whether the intro still has to play, and holds the two sprites the intro
    /// cutscene shows one after the other.
    /// </summary>
    [CustomEntity("BelveRel/HKRadianceIntroCutsceneLoader")]
    class HKRadiance_IntroCutsceneLoader : Entity
    {
        private HKRadiance_IntroCutsceneTalkComponent talk;
        private HKRadianceBoss boss;

        private Sprite sprite1;
        private Sprite sprite2;

        /// <summary>
        /// One flag covers both sprites, so only one of them can be attached at a time;
        /// StartAnimation2 does nothing while sprite1 is attached.
        /// </summary>
        private bool is_animation_started;

        private string flag_platforms;
        private string radiance_animation;
        private string music;

        public HKRadiance_IntroCutsceneLoader(EntityData data, Vector2 offset) : base(data.Position + offset)
        {
            string sprite_id = data.Attr("backgroundSprite", "");
            if (sprite_id != "")
            {
                this.sprite1 = GFX.SpriteBank.Create(sprite_id);
                this.sprite1.Position += new Vector2(data.Float("backSpriteDX", 0f), data.Float("backSpriteDY", 0f));
            }
            sprite_id = data.Attr("bossSprite", "");
            if (sprite_id != "")
            {
                this.sprite2 = GFX.SpriteBank.Create(sprite_id);
                this.sprite2.Position += new Vector2(data.Float("bossSpriteDX", 0f), data.Float("bossSpriteDY", 0f)); 
            }
            // flag_platforms defaults to radiance_intro and the music to a fixed event path; both
            // are passed on to the cutscene.
            this.flag_platforms = data.Attr("flagPlatforms", "radiance_intro");
            this.radiance_animation = data.Attr("bossAnimationID", "");
            this.music = data.Attr("startMusic", "event:/mitaro/radiance_music");
        }

        public override void Awake(Scene scene)
        {
            base.Awake(scene);

            Level level = scene as Level;
            // An HKRadianceBoss must exist in the level, because its activation flag is read right
            // away.
            boss = level.Entities.FindFirst<HKRadianceBoss>();

            // An empty activation flag, or one that is already set, means the intro is skipped:
            // the music starts, the platform flag is cleared and the loader removes itself.
            if (boss.GetActivationFlag == "" || level.Session.GetFlag(boss.GetActivationFlag))
            {
                Audio.SetMusic(music);
                level.Session.SetFlag(flag_platforms, false);
                RemoveSelf();
                return;
            }
            // While the intro is pending the boss is hidden and the platform flag is set; the
            // intro cutscene clears both.
            boss.Visible = false;
            level.Session.SetFlag(flag_platforms);
            // The talk area is 64×24 px, centred horizontally on the entity's left edge and
            // starting 8 px above its top; the callback adds the intro cutscene for the player it
            // receives.
            level.Add(talk = new HKRadiance_IntroCutsceneTalkComponent(new Rectangle((int)Left - 32, (int)Top - 8, 64, 24), Position + new Vector2(0f, -36f), delegate (Player player)
            {
                level.Add(new HKRadiance_IntroCutscene(this, player, boss, flag_platforms, radiance_animation, music));
            }));
        }

        public void StartAnimation1()
        {
            if (!is_animation_started && sprite1 != null)
            {
                is_animation_started = true;
                Add(sprite1);
            }
        }

        public void StopAnimation1()
        {
            if (is_animation_started)
            {
                is_animation_started = false;
                Remove(sprite1);
            }
        }

        public void StartAnimation2()
        {
            if (!is_animation_started && sprite2 != null)
            {
                is_animation_started = true;
                Add(sprite2);
            }
        }

        public void StopAnimation2()
        {
            if (is_animation_started)
            {
                is_animation_started = false;
                Remove(sprite2);
            }
        }
    }

    /// <summary>
    /// Plays the boss reveal: it lifts the camera, walks the player to the loader, shows two
    /// sprites with camera shakes and white flashes, starts the music and shows a title image. When
    /// it ends it sets the boss's activation flag.
    /// </summary>
    class HKRadiance_IntroCutscene : CutsceneEntity
    {
        private Player player;
        private HKRadianceBoss boss;
        private HKRadiance_IntroCutsceneLoader loader;
        private Vector2 camera_pos_old;
        private Vector2 player_pos_final;
        private float alpha_white_flashbang;
        /// <summary>
        /// show_THE_RADIANCE turns on the centred title image in Render for 2.4 s.
        /// </summary>
        private bool show_THE_RADIANCE;
        private bool show_background_debug_label;
        /// <summary>
        /// Lets OnEnd start the music only if the coroutine did not get that far.
        /// </summary>
        private bool is_music_started;
        private string start_music;
        private string flag_platforms;
        private string radiance_animation;

        public HKRadiance_IntroCutscene(HKRadiance_IntroCutsceneLoader loader, Player player, HKRadianceBoss boss, string flag_platforms, string radiance_animation, string start_music) : base(true, false)
        {
            Tag = Tags.HUD;

            this.player = player;
            // The position the player is moved to in OnEnd when the cutscene was skipped, 136 px
            // below where the player stood when it started.
            this.player_pos_final = player.Position + new Vector2(0f, 136f);
            this.boss = boss;
            this.loader = loader;
            this.flag_platforms = flag_platforms;
            this.radiance_animation = radiance_animation;
            this.start_music = start_music;
        }

        public override void OnBegin(Level level)
        {
            Add(new Coroutine(Cutscene(level)));
            Methods.MakeCutsceneUnskippable(level);

            // The player is locked in the dummy state so only DummyRunTo moves them.
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;
        }

        private IEnumerator Cutscene(Level level)
        {
            // The sequence waits for the player to land before anything moves.
            while (!player.OnGround())
            {
                yield return null;
            }

            Camera camera = level.Camera;
            // Saved so the camera can be restored after the title image.
            Vector2 cam_pos_old = camera.Position;
            float cam_dy = 0f;
            // cam_dy grows by 7×dt each frame, and each frame the camera rises by the current
            // cam_dy. At 60 fps that is about 35 frames and roughly 69 px in total, speeding up as
            // it goes.
            while (cam_dy < 4f)
            {
                camera.Position = new Vector2(camera.Position.X, camera.Position.Y - cam_dy);
                cam_dy += 7f * Engine.DeltaTime;
                yield return null;
            }

            if (player != null)
            {
                yield return player.DummyRunTo(loader.X, false);
                float player_x = player.X;
                // After reaching the loader, the player runs 8 px right, left, right and left of
                // that spot, then back to the loader.
                for (int i = 0; i < 4; i++)
                {
                    yield return player.DummyRunTo(player_x + 8 * (i % 2 == 0 ? 1 : -1), false);
                }
                yield return player.DummyRunTo(loader.X, false);
                yield return 0.1f;
            }

            yield return 0.6f;

            show_background_debug_label = true;
            loader.StartAnimation1();

            yield return 1.6f;

            Vector2 cam_pos = camera.Position;
            // 24 shakes 0.04 s apart; the offset range is ±1 px for i from 0 to 11 and ±2 px for i
            // from 12 to 23, because Next's upper bound is exclusive.
            for (int i = 0; i < 24; i++)
            {
                int add = 1 + i / 12;
                camera.Position = cam_pos + new Vector2(Calc.Random.Next(-add, add + 1), Calc.Random.Next(-add, add + 1));
                yield return 0.04f;
            }

            Audio.Play("event:/mitaro/radiance_appear");
            // The flash reaches full white in about 0.06 s; the first sprite is swapped for the
            // second under the flash.
            while (alpha_white_flashbang < 1f)
            {
                alpha_white_flashbang += Engine.DeltaTime / 0.06f;
                yield return null;
            }
            show_background_debug_label = false;
            loader.StopAnimation1();

            loader.StartAnimation2();
            while (alpha_white_flashbang > 0f)
            {
                alpha_white_flashbang -= Engine.DeltaTime / 0.42f;
                yield return null;
            }

            cam_pos = camera.Position;
            // 56 shakes (about 2.24 s) with a range of ±3 px for i from 0 to 23, ±4 px for i from
            // 24 to 47 and ±5 px for i from 48 to 55; the camera is then reset to the position
            // saved before the shake.
            for (int i = 0; i < 56; i++)
            {
                int add = 3 + i / 24;
                camera.Position = cam_pos + new Vector2(Calc.Random.Next(-add, add + 1), Calc.Random.Next(-add, add + 1));
                yield return 0.04f;
            }
            camera.Position = cam_pos;

            Audio.SetMusic(start_music);
            is_music_started = true;

            // The screen goes white over about 0.1 s, and the second sprite is removed under it.
            while (alpha_white_flashbang < 1f)
            {
                alpha_white_flashbang += Engine.DeltaTime / 0.10f;
                yield return null;
            }

            yield return 0.4f;
            loader.StopAnimation2();

            show_THE_RADIANCE = true;
            yield return 2.4f;
            show_THE_RADIANCE = false;

            // Restores the camera to where it was before the initial rise, while the screen is
            // still white.
            camera.Position = cam_pos_old;

            while (alpha_white_flashbang > 0f)
            {
                alpha_white_flashbang -= Engine.DeltaTime / 0.20f;
                yield return null;
            }

            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;

            yield return 0.2f;
            // The platform flag is cleared 0.2 s after the player is unlocked.
            level.Session.SetFlag(flag_platforms, false);
            yield return 0.4f;

            // The cutscene ends only once the player is back on the ground.
            while (!player.OnGround())
            {
                yield return null;
            }
            yield return 0.14f;

            EndCutscene(level);
        }

        /// <summary>
        /// Also runs when the cutscene is skipped, so it repeats the coroutine's visible changes:
        /// the boss is shown, both sprites are removed, the boss animation is played and the music
        /// is started if needed.
        /// </summary>
        public override void OnEnd(Level level)
        {
            boss.Visible = true;

            loader.StopAnimation1();
            loader.StopAnimation2();

            if (radiance_animation != "")
            {
                boss.PlayAnimationIfExists(radiance_animation);
            }

            if (!is_music_started)
            {
                Audio.SetMusic(start_music);
            }
            // Only a skipped cutscene moves the player; a completed one leaves them where they
            // are.
            if (WasSkipped)
            {
                player.Position = player_pos_final;
            }
            // With this flag set, the loader's Awake skips the intro on later loads.
            level.Session.SetFlag(boss.GetActivationFlag);

            player.StateMachine.Locked = false;
            player.StateMachine.State = Player.StNormal;
        }

        public override void Render()
        {
            base.Render();

            if (alpha_white_flashbang > 0f)
            {
                Monocle.Draw.Rect(-1f, -1f, 1922f, 1082f, Color.White * alpha_white_flashbang);
            }
            if (show_THE_RADIANCE)
            {
                // The title image is drawn at the centre of the 1920×1080 HUD.
                GFX.Game["Evidence02/objects_hk/radiance_label"].DrawCentered(new Vector2(960f, 540f));
            }
        }
    }

}
