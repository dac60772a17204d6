/*
 * Plays an alternative end of the final battle with the same four-slot array of BadelineDummy
 * entities: the player is locked, the MultiplyPlayer hidden, EyeTurrets deactivated, BossShots
 * removed and the sprite reset before waiting for the player to land. The PART4A line plays before
 * the first dummy appears, the other three split off and vanish in two groups, and a red challenge
 * popup is shown before a fade-out wipe. OnEnd records a completion flag in the mod's save data
 * and queues the reload into room b-00 with the WakeUp intro.
 */
using Celeste.Mod.Helpers;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class CS_Celestris_FinalBattleFinishB : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_FinalBattleFinishB(Player player) : base(true, false)
        {
            this.player = player; //Pretty convinent to keep this value stored, as most cutscenes will involve the player.
        }


        Player player;
        MultiplyPlayer entity_mult;

        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(player, true);

            /// Hide multiplier
            entity_mult = level.Entities.FindFirst<MultiplyPlayer>();
            if (entity_mult != null)
            {
                entity_mult.Visible = false;
            }

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            CelestrisGridEntity entity_grid = CelestrisGridEntity.Instance;

            // Fresh on every run, so each slot is filled below: slot 0 with a BadelineDummyCustom
            // that stays, and slots 1 to 3 with plain dummies that vanish.
            BadelineDummy[] mass_baddies = new BadelineDummy[4];

            ///code you want to run in the cutscene goes below.
            /// Remove eyes
            foreach (EyeTurret turret in level.Entities.FindAll<EyeTurret>())
            {
                turret.Deactivate();
            }

            foreach (BossShot shot in level.Entities.FindAll<BossShot>())
            {
                shot.RemoveSelf();
            }




            // A queued reset only applies through the player's update, so an inactive player is
            // reset at once instead.
            if (player.Active)
            {
                player.ResetSpriteNextFrame(PlayerSpriteMode.Madeline);
            }
            else
            {
                player.ResetSprite(PlayerSpriteMode.Madeline);
            }
            while (!(player).OnGround()) { yield return null; }

            player.Facing = Facings.Right;

            ///Dialogue
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART4A");

            /// Add dummy
            if (mass_baddies[0] == null)
            {
                Audio.Play("event:/char/badeline/maddy_split");
                // This dummy appears 32 pixels right of and 16 above the player's center, lower
                // than the 24 used in the other ending.
                Vector2 vector = player.Center + new Vector2(32f, -16f);
                level.Add(mass_baddies[0] = new BadelineDummyCustom(player, vector, "", 16f, false, true, ""));
                yield return mass_baddies[0].FloatTo(vector, -1);
            }

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART4B");
            // Slot 0 moves to 32 pixels left of and 24 above the player's center before the others
            // split off.
            yield return mass_baddies[0].FloatTo(player.Center + new Vector2(-32f, -24f), 1);
            
            /// Reorient player
            player.Facing = Facings.Right;
            /// Poof several times.
            for (int i = 1; i < mass_baddies.Length; i++)
            {
                if (mass_baddies[i] == null)
                {
                    yield return 0.1f;
                    Audio.Play("event:/char/badeline/maddy_split");
                    // From player.Position, slot i sits 16 * i + 16 pixels right and 16 up, so
                    // slots 1, 2 and 3 land 32, 48 and 64 pixels across.
                    Vector2 vector_i = player.Position + new Vector2(16 * i + 16, -16f);
                    level.Add(mass_baddies[i] = new BadelineDummy(vector_i));
                    yield return mass_baddies[i].FloatTo(vector_i, -1);
                }
            }

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART4C");

            // Slots 2 and 3 vanish after PART4C and slot 1 after PART4D, leaving only slot 0.
            for (int i = 2; i < mass_baddies.Length; i++)
            {
                mass_baddies[i].Vanish();
            }

            yield return 0.8f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART4D");

            if (mass_baddies.Length > 1)
            {
                mass_baddies[1].Vanish();
            }

            yield return 0.3f;

            player.Facing = Facings.Right;

            yield return 0.9f;

            yield return mass_baddies[0].FloatTo(player.Center + new Vector2(32.0f, -12f), -1);

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART4E");

            // The popup gets a 2.4 second wait before the closing line.
            level.Add(new ChallengePopupUI(Color.Red,
                "CC_EVIDENCE02_CELESTRIS_ACH_KEY1",
                "challengeTrophyBased", 0));

            yield return 2.4f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART4F");

            level.Add(new FadeWipe(level, false, delegate
            {
                EndCutscene(level);
            }));
        }

        public override void OnEnd(Level level)
        {
            // The flag is added as soon as OnEnd runs, before the queued reload, so a skipped
            // scene records it too.
            BelveRelModule.Instance.SaveData.CelestrisCompletionFlags.Add("FinalBattle_NoBaddyHelp");

            /// Bye bye.
            level.OnEndOfFrame += delegate
            {
                Leader.StoreStrawberries(player.Leader);

                level.Remove(player);
                level.UnloadLevel();
                level.Session.Dreaming = false;
                // Session.Level is set before GetSpawnPoint and LoadLevel so both target room
                // b-00.
                level.Session.Level = "b-00";
                Leader.RestoreStrawberries(player.Leader);
                Vector2 levelOffset = Vector2.Zero;

                level.Session.RespawnPoint = level.GetSpawnPoint(levelOffset);

                Methods.PlayerLock(player, false);

                /// Load next level
                level.LoadLevel(Player.IntroTypes.WakeUp);

                // The new player is fetched from the Tracker after LoadLevel so the stored
                // strawberries follow it.
                Leader.RestoreStrawberries(level.Tracker.GetEntity<Player>().Leader);
            };
        }
    }
}
