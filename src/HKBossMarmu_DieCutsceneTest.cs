/*
 * Plays a shorter death cutscene for the boss. It uses the same landing wait, camera pan and spark
 * ring, then sets two session flags 1.6 s apart instead of spawning the wave and burst itself,
 * then ends. The boss is only stopped here, not removed, and OnEnd just releases the player.
 */
using System;
using System.Collections;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BelveRel
{
    class HKBossMarmu_DieCutsceneTest : CutsceneEntity
    {
        private Player player;

        private HKBossMarmu boss;

        private Vector2 camera_pos_old;

        private FMOD.Studio.EventInstance sound_eruption;

        private float zoom_koef = 0.75f;
        private float alpha_white_flashbang = 0f;

        public HKBossMarmu_DieCutsceneTest(HKBossMarmu boss) : base(continueOneFrame: true, restoreTime: false)
        {
            // The HUD tag makes Render draw in screen space.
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

            // The camera target is offset from the boss by about (-213,-160), then clamped to the
            // level bounds.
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

            // Spawns 48 sparks at evenly spaced angles, starting 5 to 25 px out and moving
            // outward.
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

            // Sets the wave flag, then the explosion flag 1.6 s later. The wave and explosion
            // visuals are left to anything that responds to these session flags.
            level.Session.SetFlag("MarmuCutscene_ParticleWave", true);

            yield return 1.6f;

            level.Session.SetFlag("MarmuCutscene_ParticleExplosion", true);

            #endregion

            yield return 0.7f;

            EndCutscene(level);
            yield break;
        }

        #endregion

        public override void OnEnd(Level level)
        {
            // Stops the eruption sound only if it was assigned, then returns the player to state
            // index 0.
            if (sound_eruption != null) sound_eruption.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            player.StateMachine.Locked = false;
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
