/*
 * Plays the boss death sequence. It freezes the player in the dummy state, stops the boss, then
 * runs a timed coroutine: camera pan, a ring of sparks, a particle wave, a white flash, a final
 * burst and the boss's removal. The flash is a full-screen white rectangle that Render draws at an
 * alpha the coroutine raises and lowers. OnEnd unlocks the player, stops the wave sound and
 * removes the boss if it is still in the scene.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    class HKBossMarmu_DieCutscene : CutsceneEntity
    {
        private Player player;

        private HKBossMarmu boss;

        private Vector2 camera_pos_old;

        private FMOD.Studio.EventInstance sound_eruption;

        private float zoom_koef = 0.75f;
        private float alpha_white_flashbang = 0f;

        public HKBossMarmu_DieCutscene(HKBossMarmu boss) : base(continueOneFrame: true, restoreTime: false)
        {
            // The HUD tag makes Render draw in screen space, so the flash rectangle covers the
            // view.
            base.Tag = Tags.HUD;

            this.boss = boss;
        }
        public override void OnBegin(Level level)
        {
            player = level.Tracker.GetEntity<Player>();
            // The player stays locked in the dummy state until OnEnd releases it.
            Add(new Coroutine(Cutscene(level), true));
            player.StateMachine.State = Player.StDummy;
            player.StateMachine.Locked = true;
        }

        #region COROUTINE

        private IEnumerator Cutscene(Level level)
        {
            boss.Stop();

            // Waits for the player to land before panning.
            while (!player.OnGround())
                yield return null;

            yield return 0.2f;

            #region ZOOM

            Camera camera = level.Camera;
            camera_pos_old = camera.Position;

            // The camera target is offset from the boss by (-160,-120)/0.75 ≈ (-213,-160), then
            // clamped to the level bounds on each side.
            Vector2 cam_res = boss.Center + new Vector2(-160f, -120f) / zoom_koef;
            if (cam_res.X < level.Bounds.Left)
            {
                cam_res.X = level.Bounds.Left;
            }
            if (cam_res.X > level.Bounds.Right - 160f / zoom_koef)
            {
                cam_res.X = level.Bounds.Right - 160f / zoom_koef;
            }
            if (cam_res.Y < level.Bounds.Top)
            {
                cam_res.Y = level.Bounds.Top;
            }
            if (cam_res.Y > level.Bounds.Bottom - 120f / zoom_koef)
            {
                cam_res.Y = level.Bounds.Bottom - 120f / zoom_koef;
            }

            float timer = 0f;
            // Each frame eases the camera 12% of the remaining distance, for 1.5 s.
            while (timer < 1.5f)
            {
                timer += Engine.DeltaTime;
                camera.Position += 0.12f * (cam_res - camera.Position);
                yield return null;
            }

            #endregion

            yield return 0.2f;

            #region SPARKS

            Audio.Play("event:/mitaro/radiance_hit");

            // Spawns 48 sparks at evenly spaced angles 2π/48 apart, starting 5 to 25 px out and
            // moving outward.
            for (int i = 0; i < 48; i++)
            {
                Vector2 pos = boss.Center + Calc.AngleToVector(i * 2 * (float)Math.PI / 48f, Calc.Random.Next(5, 25));
                Vector2 dir = Calc.AngleToVector(i * 2 * (float)Math.PI / 48f, Calc.Random.Next(60, 180));
                float particle_speed_koef = 0.5f + Calc.NextFloat(Calc.Random, 0.4f);
                float particle_time_koef = 0.5f + Calc.NextFloat(Calc.Random, 0.4f);

                level.Add(new HKRadianceParticle(pos, dir, Color.White, particle_speed_koef, particle_time_koef, 0.5f + Calc.NextFloat(Calc.Random, 0.6f), "Evidence02/objects_hk/particle")
                { Depth = -9999999 });
            }

            #endregion

            yield return 0.2f;

            #region WAVE

            sound_eruption = Audio.Play("event:/mitaro/radiance_wave");

            // 75 rounds of 4 random-direction particles, 0.02 s apart, give about 1.5 s and 300
            // particles of wave.
            for (int i = 0; i < 75; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    float dir_angle = Calc.NextAngle(Calc.Random);
                    Vector2 pos = boss.Center + Calc.AngleToVector(dir_angle, 24f);
                    Vector2 dir = Calc.AngleToVector(dir_angle, Calc.Random.Next(120, 270));

                    float particle_time_koef = 0.5f + Calc.NextFloat(Calc.Random, 0.4f);
                    float particle_speed_koef = 0.15f + Calc.NextFloat(Calc.Random, 0.5f);
                    level.Add(new HKRadianceParticle(pos, dir, Color.White, particle_time_koef, particle_speed_koef, 0.5f + Calc.NextFloat(Calc.Random, 0.6f), "Evidence02/objects_hk/particle")
                    { Depth = -9999999 });
                }
                yield return 0.02f;
            }

            sound_eruption.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            // Raises the alpha to 1 in about 0.06 s, so the burst and the boss's removal happen
            // under full white.
            while (alpha_white_flashbang < 1f)
            {
                alpha_white_flashbang += Engine.DeltaTime / 0.06f;
                yield return null;
            }

            #endregion

            #region PARTICLE EXPLOSION

            Audio.Play("event:/hk/marmu_end");
            Audio.Play("event:/mitaro/radiance_hit");

            for (int i = 0; i < 50; i++)
            {
                Vector2 pos = boss.Center + Calc.AngleToVector(Calc.NextAngle(Calc.Random), Calc.Random.Next(5, 25));
                Vector2 dir = Calc.AngleToVector(Calc.NextAngle(Calc.Random), Calc.Random.Next(240, 480));

                float particle_time_koef = 0.5f + Calc.NextFloat(Calc.Random, 0.4f);
                float particle_speed_koef = 0.5f + Calc.NextFloat(Calc.Random, 0.4f);
                level.Add(new HKRadianceParticle(pos, dir, Color.White, particle_time_koef, particle_speed_koef, 0.5f + Calc.NextFloat(Calc.Random, 0.6f), "Evidence02/objects_hk/particle")
                { Depth = -9999999 });
            }

            // The boss is removed while the screen is white; the burst particles stay behind.
            boss.RemoveSelf();

            #endregion

            #region FLASHBANG

            // Fades the white out over about 0.2 s.
            while (alpha_white_flashbang > 0f)
            {
                alpha_white_flashbang -= Engine.DeltaTime / 0.2f;
                yield return null;
            }

            yield return 0.7f;

            #endregion

            EndCutscene(level);
            yield break;
        }

        #endregion

        public override void OnEnd(Level level)
        {
            // Handles an early end: the wave sound may still be playing and the boss may still
            // exist.
            if (sound_eruption != null) sound_eruption.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            if (boss.Scene != null) boss.RemoveSelf();

            player.StateMachine.Locked = false;
            // Hands control back in state index 0.
            player.StateMachine.State = 0;
        }

        public override void Render()
        {
            base.Render();
            if (alpha_white_flashbang > 0f)
            {
                Draw.Rect(-1f, -1f, 1922f, 1082f, Color.White * alpha_white_flashbang);
            }
        }

    }
}
