/*
 * Ends a fight with a victory sequence: enemy shots are cleared, each BadelineChaserBoss and then
 * each CelestrisParamLabel is burst away one at a time, and the player is locked once grounded
 * while a BadelineDummy talks. Twenty randomized challenge popups then flash before a last line of
 * dialogue. A fade-out wipe calls EndCutscene, and OnEnd queues the move to room b-00e, carrying
 * strawberries across the reload and waking the player there. The dummy field is set inside the
 * coroutine and read again near its end.
 */
using Celeste.Mod.Helpers;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class CS_Celestris_D98_Finish : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_D98_Finish(Player player) : base(true, false)
        {
            this.player = player; //Pretty convinent to keep this value stored, as most cutscenes will involve the player.
        }


        Player player;
        BadelineDummy dummy;

        public override void OnBegin(Level level)
        {
            // Switches the shared game state to Win before the first coroutine step runs.
            GameController.SetGameState(GameStateEnum.Win);

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            ////code you want to run in the cutscene goes below.

            /// Remove enemy projectiles
            foreach (BasedShot basedShot in level.Entities.FindAll<BasedShot>())
            {
                basedShot.RemoveSelf();
            }

            // Each null yield waits one frame, so this waits three frames before sweeping again;
            // shots added in the meantime are caught by the second pass.
            for (int i = 0; i < 3; i++)
            {
                yield return null;
                ///Empty frames to get rid of outstanding shots
            }

            /// Remove once more for sanity
            foreach (BasedShot basedShot in level.Entities.FindAll<BasedShot>())
            {
                basedShot.RemoveSelf();
            }

            Audio.Play("event:/game/07_summit/gem_get");

            /// Goodbye
            foreach (BadelineChaserBoss badelineChaserBoss in level.Entities.FindAll<BadelineChaserBoss>())
            {
                // Each boss gets a displacement burst and two AbsorbOrbs aimed at the player
                // before it is removed, and the 0.2 second yield makes two bosses vanish 0.2
                // seconds apart rather than together.
                level.Displacement.AddBurst(badelineChaserBoss.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
                for (int j = 0; j < 2; j++) { level.Add(new AbsorbOrb(badelineChaserBoss.Center, player)); }

                badelineChaserBoss.RemoveSelf();
                yield return 0.2f;
            }
            // Labels are collected once the bosses are gone and removed with the same burst, two
            // orbs and 0.2 second stagger, so three labels take 0.6 seconds.
            List<CelestrisParamLabel> params_list = level.Entities.FindAll<CelestrisParamLabel>();

            foreach (CelestrisParamLabel param in params_list)
            {
                level.Displacement.AddBurst(param.Center, 0.4f, 8f, 64f, 0.5f, Ease.QuadOut, Ease.QuadOut);
                for (int i = 0; i < 2; i++) { level.Add(new AbsorbOrb(param.Center, player)); }

                param.RemoveSelf();
                yield return 0.2f;
            }

            /// Regain control gradually
            if (player != null)
            {
                // Waits frame by frame until the player lands, so the lock and the facing change
                // start from the ground rather than midair.
                while (!player.OnGround())
                {
                    yield return null;
                }
                Methods.PlayerLock(player, true);
                player.Facing = Facings.Right;

                yield return 0.9f;

                /// Add dummy
                level.Add(dummy = new BadelineDummy(player.Center));

                yield return dummy.FloatTo(player.Center + new Vector2(24.0f, -10f), -1);

                yield return 0.7f;

                yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D98_FINISH00");

                yield return 0.5f;
            }

            // Parallel tables for the popups: the color is picked from all ten, the title suffix
            // only from the first five letters and the description suffix from all ten, so Next
            // returning 2 and 7 gives keys ending in TITLEC and DESCH.
            Color[] mass_colors = { Color.RoyalBlue, Color.Red, Color.OrangeRed, Color.Yellow, Color.ForestGreen, Color.Violet, Color.Pink, Color.CornflowerBlue, Color.White, Color.GreenYellow };
            string[] mass_variants = { "A", "B", "C", "D", "E", "F", "G", "H", "I", "J" };

            /// Flash some achievements
            for (int i = 0; i < 20; i++)
            {
                level.Add(new ChallengePopupUI(mass_colors[Methods.GetRandomizer().Next(0, mass_colors.Length)], 
                    "CC_EVIDENCE02_CELESTRIS_ACH_D98_TITLE"+ mass_variants[Calc.Random.Next(0, 5)],
                    "CC_EVIDENCE02_CELESTRIS_ACH_D98_DESC" + mass_variants[Calc.Random.Next(0, 10)]
                    , "challengeTrophyBased"));
                // Next(4, 24) returns 4 to 23, so each gap is 0.04 to 0.23 seconds and the twenty
                // popups take about 0.8 to 4.6 seconds in total.
                yield return Calc.Random.Next(4, 24) * 0.01f;
            }
            
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D98_FINISH01");

            yield return 0.5f;

            dummy.Vanish();

            // A FadeWipe built with false fades the screen out and runs the callback when the wipe
            // completes, so EndCutscene fires only once the screen is covered.
            level.Add(new FadeWipe(level, false, delegate
            {
                EndCutscene(level, true);
            }));
        }

        /// <summary>
        /// Runs whether the cutscene finished or was skipped; the room swap is queued for the end
        /// of the frame, so the player is removed and the level unloaded and reloaded after the
        /// current update rather than during it.
        /// </summary>
        public override void OnEnd(Level level)
        {
            /// Bye bye.
            level.OnEndOfFrame += delegate
            {
                // Strawberries following the old player are stored before it is removed, then
                // restored onto the player fetched from the Tracker once LoadLevel has run.
                Leader.StoreStrawberries(player.Leader);

                level.Remove(player);
                level.UnloadLevel();
                level.Session.Dreaming = false; /// Leaving it true will cause leaving the place to be fucky
                // Setting Session.Level first makes both GetSpawnPoint and LoadLevel work on room
                // b-00e.
                level.Session.Level = "b-00e";
                Leader.RestoreStrawberries(player.Leader);
                Vector2 levelOffset = Vector2.Zero;

                level.Session.RespawnPoint = level.GetSpawnPoint(levelOffset);

                Methods.PlayerLock(player, false);

                /// Load next level
                level.LoadLevel(Player.IntroTypes.WakeUp);

                Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
            };
        }
    }
}
