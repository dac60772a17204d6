/*
 * Plays a HUD-space warp cutscene and then reloads the level into room "x-00". The coroutine waits
 * for the player to land, puts them to sleep, darkens the screen and then launches a timed series
 * of portraits. The portraits fly outward from the screen centre while colored streaks are
 * spawned. Update for both the portraits and the streaks is driven from the coroutine loop, not by
 * the engine. Render reads the same lists and the alpha field, and the room change is deferred to
 * the end of the frame in OnEnd.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Portaline
{
    /// <summary>
    /// Being on the HUD tag, the class draws in 1920×1080 screen space, so 960,540 is the screen
    /// centre.
    /// </summary>
    class CS_X00_MoonberryStart_Part1 : CutsceneEntity
    {
        private Player player;
        /// <summary>
        /// Opacity of the full-screen black overlay. It rises to 0.7 before the portraits start and
        /// then keeps rising toward 1 while they fly.
        /// </summary>
        private float rect_alpha;

        private List<MoonberryPortrait> list_portraits;
        private bool is_show_portraits;

        /// <summary>
        /// Streaks are only ever added to this list, never removed. Finished streaks stay in it and
        /// simply stop drawing.
        /// </summary>
        private List<MoonberryWarpLine> list_lines;
        private float line_timer;
        private bool is_create_lines;

        public CS_X00_MoonberryStart_Part1(Player player) : base(true, false)
        {
            this.player = player;

            Tag = Tags.HUD;

            list_lines = new List<MoonberryWarpLine>();
        }

        public override void OnBegin(Level level)
        {
            // Clears the flag read by the second part, so that part sees the dialogue as not yet
            // shown.
            level.Session.SetFlag("Portal_X00_Moon_DialoguePart2", false);

            Methods.PlayerLock(player, true);

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            // The coroutine does not move on until the player is standing. Otherwise the sleep
            // animation would play in mid-air.
            while (player != null && !player.OnGround())
            {
                yield return null;
            }

            Audio.SetMusic(null);
            // Every aim entity in the level is removed before the sleep pose is set.
            foreach (PortalAimEntity aim in level.Entities.FindAll<PortalAimEntity>())
            {
                aim.RemoveSelf();
            }
            player.Facing = Facings.Right;
            player.DummyAutoAnimate = false;
            player.Sprite.Play("sleep");
            Audio.Play("event:/char/madeline/campfire_sit", player.Position);
            yield return 1.5f;
            Audio.Play("event:/mitaro/warp");
            // Fading to 0.7 at one full unit per 1.8 s takes about 0.7 × 1.8 = 1.26 s.
            while (rect_alpha < 0.7f)
            {
                rect_alpha += Engine.DeltaTime / 1.8f;
                yield return null;
            }

            // 22.5° is one sixteenth of a full turn, so the multipliers 0 to 15 pick one of 16
            // evenly spaced directions from the centre.
            float angle = 22.5f * Calc.DegToRad;
            // The gap, in seconds, between one wave of portraits and the next. Each wave's delay
            // is high × highCount, and highCount is raised before every wave.
            float high = 0.24f;
            float highCount = 0f;
            list_portraits = new List<MoonberryPortrait>();

            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miZzz", 8f * angle, high * highCount));
            // Portraits in the same wave are staggered by 0.4 × high and 0.8 × high. Here that
            // gives delays of 0.24, 0.336 and 0.432 s.
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miZzz", 2f * angle, high * highCount + 0.4f * high));
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miZzz", 11f * angle, high * highCount + 0.8f * high));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/portraitCaveJohnson", 0f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/portraitCaroline", 7f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miLemon", 12f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/moonberryCabin", 5f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/apertureLabsLogoWhite", 2f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miGLaDOS", 9f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miBlackMesaLogo", 11f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miTurret", 4f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/statueBird", 1f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miCanada", 7f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miWheatley", 14f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miSpaceCore", 9f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miMoonbaseAlphaAstronaut", 2f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miZzz", 5f * angle, high * highCount));
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miZzz", 12f * angle, high * highCount + 0.4f * high));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miLemon", 8f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miBaddy", 15f * angle, high * highCount));
            ++highCount;
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miCreature", 1f * angle, high * highCount));
            ++highCount;
            // This is the 19th wave, so its two portraits start at 19 × 0.24 = 4.56 s. They share
            // a delay and leave together in different directions.
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miZzz", 7f * angle, high * highCount));
            list_portraits.Add(new MoonberryPortrait("decals/CC/Evidence02/miBaddy", 9f * angle, high * highCount));

            is_show_portraits = true;
            is_create_lines = true;
            // Each portrait needs about (1440 − 10) / 800 ≈ 1.79 s to fly out once it appears. So
            // the loop ends about 4.56 + 1.79 ≈ 6.35 s after it starts.
            while (list_portraits.Exists(t => !t.isFinished))
            {
                foreach (MoonberryPortrait portrait in list_portraits)
                {
                    portrait.Update();
                }
                foreach (MoonberryWarpLine line in list_lines)
                {
                    line.Update();
                }

                // The check happens before the increase, so the overlay can end up slightly above
                // 1. Color.Black * alpha just draws it fully opaque.
                if (rect_alpha <= 1f)
                {
                    rect_alpha += Engine.DeltaTime / 1.8f;
                }

                if (is_create_lines)
                {
                    line_timer += Engine.DeltaTime;
                    // A new streak appears about every 0.06 s, in a random direction with a random
                    // hue mixed 30% toward white.
                    if (line_timer >= 0.06f)
                    {
                        line_timer = 0f;

                        Color color = Methods.GetColorBetween(Color.White, Methods.GetColorHSV(Calc.Random.Next(0, 360)), 0.3f);
                        list_lines.Add(new MoonberryWarpLine(color, Calc.NextAngle(Calc.Random)));

                        // This is checked only when a streak is spawned. Streaks stop once no
                        // portrait is still waiting to appear, though those already launched keep
                        // flying until the loop ends.
                        is_create_lines = list_portraits.Exists(t => t.isDelayed);
                    }
                }

                yield return null;
            }
            is_show_portraits = false;

            // OnEnd is called from here, which queues the room change.
            EndCutscene(level);
            yield break;
        }

        public override void OnEnd(Level level)
        {
            // The room swap runs after the current frame's updates. Followers are stored from the
            // old player and restored onto the new player found through the Tracker after
            // LoadLevel. Without that step, carried berries would stay with the removed player.
            level.OnEndOfFrame += () =>
            {
                Leader.StoreStrawberries(player.Leader);
                level.Remove(player);
                level.UnloadLevel();
                level.Session.Dreaming = false;
                level.Session.Level = "x-00";
                // The respawn point is the spawn in "x-00" that lies nearest to the origin.
                level.Session.RespawnPoint = new Vector2?(level.GetSpawnPoint(Vector2.Zero));
                level.LoadLevel(Player.IntroTypes.None, false);
                Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
            };
        }

        public override void Render()
        {
            base.Render();

            if (rect_alpha > 0)
            {
                // The rectangle is 2 px larger than the 1920×1080 HUD, so it covers the whole
                // screen.
                Draw.Rect(0, 0, 1922f, 1082f, Color.Black * rect_alpha);
            }

            // Streaks are drawn before the portraits, so the portraits appear on top.
            foreach (MoonberryWarpLine line in list_lines)
            {
                line.Render();
            }

            if (is_show_portraits)
            {
                foreach (MoonberryPortrait portrait in list_portraits)
                {
                    portrait.Render();
                }
            }
        }

        #region 内部クラス
        /// <summary>
        /// Images flying out from the screen centre. Each one waits its delay, then grows, spins
        /// and moves outward until it is 1440 px from the centre.
        /// </summary>
        class MoonberryPortrait
        {
            private MTexture texture;
            private float delay;
            private float scale;
            private float rotation;
            private float angle;
            private float length;

            private bool is_visible;
            private bool is_finished;

            public MoonberryPortrait(string path, float angle, float delay)
            {
                texture = GFX.Game[path];
                rotation = 0f;
                scale = 0.2f;
                length = 10f;
                this.angle = angle;
                this.delay = delay;

                // A portrait built with no delay is visible at once. Every portrait built here has
                // a positive delay, so each starts hidden.
                is_visible = delay <= 0f;
            }

            public void Update()
            {
                if (delay > 0f)
                {
                    delay -= Engine.DeltaTime;
                    // On the frame the delay runs out, the portrait only becomes visible. Movement
                    // starts on the next frame.
                    if (delay <= 0f)
                    {
                        is_visible = true;
                        return;
                    }
                }
                else if(is_visible)
                {
                    // Per second, the portrait moves 800 px outward, turns 0.4 of a full circle
                    // and grows its scale by 3. By the time it reaches 1440 px, its scale is about
                    // 0.2 + 3 × 1.79 ≈ 5.6.
                    length += 800f * Engine.DeltaTime;
                    rotation += 0.4f * MathF.Tau * Engine.DeltaTime;
                    scale += 3f * Engine.DeltaTime;
                    if (length >= 320 * 4.5f)
                    {
                        is_visible = false;
                        // A finished portrait is hidden and counts as done for the loop in
                        // Cutscene.
                        is_finished = true;
                    }
                }
            }

            public void Render()
            {
                if (is_visible)
                {
                    texture.DrawCentered(new Vector2(960f, 540f) + Calc.AngleToVector(angle, length), Color.White, scale, rotation);
                }
            }

            public bool isFinished => is_finished;
            /// <summary>
            /// This is true while the portrait has not yet appeared. The coroutine uses it to
            /// decide whether to keep spawning streaks.
            /// </summary>
            public bool isDelayed => delay > 0f;
        }

        /// <summary>
        /// Radial streaks that travel outward from the screen centre at 400 px/s. Each one finishes
        /// after (1440 − 10) / 400 ≈ 3.6 s.
        /// </summary>
        class MoonberryWarpLine
        {
            private Color color;
            private float angle;
            private float length;
            private bool is_finished;

            public MoonberryWarpLine(Color color, float angle)
            {
                this.color = color;
                length = 10f;
                this.angle = angle;
            }

            public void Update()
            {
                length += 400f * Engine.DeltaTime;
                if (length >= 320 * 4.5f)
                {
                    is_finished = true;
                }
            }

            public void Render()
            {
                if (!is_finished)
                {
                    // The streak runs from length to 1.5 × length along its angle, so it gets
                    // longer as it moves outward.
                    Draw.Line(new Vector2(960f, 540f) + Calc.AngleToVector(angle, length), new Vector2(960f, 540f) + Calc.AngleToVector(angle, length * 1.5f), color);
                }
            }

            public bool isFinished => is_finished;
        }
        #endregion
    }
}
