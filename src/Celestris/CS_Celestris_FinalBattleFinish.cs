/*
 * Plays the end of a final battle as a scripted exchange with four BadelineDummy entities held in
 * a local array. OnBegin locks the player and hides the MultiplyPlayer. The coroutine deactivates
 * EyeTurrets, removes BossShots, resets the sprite and waits for the player to land, then spawns a
 * BadelineDummyCustom in slot 0 and plain dummies in slots 1 to 3 between dialogue lines. Slots 2
 * and 3 vanish first, then slot 1, while slot 0 stays to the end. Music stops before a fade-out
 * wipe, and OnEnd queues the reload into room b-00 with the WakeUp intro.
 */
using Celeste.Mod.Helpers;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;
using static FMOD.Studio.PLAYBACK_STATE;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class CS_Celestris_FinalBattleFinish : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_FinalBattleFinish(Player player) : base(true, false)
        {
            this.player = player; //Pretty convinent to keep this value stored, as most cutscenes will involve the player.
        }


        Player player;
        /// <summary>
        /// The multiplier found in OnBegin, hidden for the whole cutscene.
        /// </summary>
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

            // The array is created empty on each run, so every null check below passes and each
            // slot gets a new dummy.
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




            // A queued reset only takes effect through the player's update, so an inactive player
            // is reset immediately instead.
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

            /// Add dummy
            if (mass_baddies[0] == null)
            {
                Audio.Play("event:/char/badeline/maddy_split");
                Vector2 vector = player.Center + new Vector2(32f, -24f);
                // Spawned 32 pixels right of and 24 above the player's center.
                level.Add(mass_baddies[0] = new BadelineDummyCustom(player, vector, "", 16f, false, true, ""));
                yield return mass_baddies[0].FloatTo(vector, -1);
            }

            ///Dialogue
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3A");
            // Moves slot 0 to the mirrored point 32 pixels left of the player's center, leaving
            // the right side for the other dummies.
            yield return mass_baddies[0].FloatTo(player.Center + new Vector2(-32f, -24f), 1);
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3B");
            /// Poof several times.
            player.Facing = Facings.Right;
            for (int i=1; i < mass_baddies.Length; i++)
            {
                if (mass_baddies[i] == null)
                {
                    yield return 0.1f;
                    Audio.Play("event:/char/badeline/maddy_split");
                    // Offsets grow by 16 pixels per slot from player.Position: slot 1 lands 32
                    // pixels right, slot 2 48 and slot 3 64, all 16 pixels up, with 0.1 seconds
                    // before each split sound.
                    Vector2 vector_i = player.Position + new Vector2(16 * i + 16, -16f);
                    level.Add(mass_baddies[i] = new BadelineDummy(vector_i));
                    yield return mass_baddies[i].FloatTo(vector_i, -1);
                }
            }

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3C");

            // Slots 2 and 3 vanish together after the PART3C line, and slot 1 waits for the next
            // line.
            for (int i=2; i < mass_baddies.Length; i++)
            {
                mass_baddies[i].Vanish();
            }

            yield return 0.8f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3D");

            if (mass_baddies.Length > 1)
            {
                mass_baddies[1].Vanish();
            }

            yield return 0.3f;

            player.Facing = Facings.Right;

            yield return 0.9f;

            // Slot 0 returns to the player's right, 32 pixels across and 12 up, for the closing
            // lines.
            yield return mass_baddies[0].FloatTo(player.Center + new Vector2(32.0f, -12f), -1);

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3E");

            yield return 1.2f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3F");

            ///Back to winter
            Audio.SetMusic(null);

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_FINAL_PART3G");

            level.Add(new FadeWipe(level, false, delegate
            {
                EndCutscene(level);
            }));
        }

        public override void OnEnd(Level level)
        {
            /// Bye bye.
            level.OnEndOfFrame += delegate
            {
                Leader.StoreStrawberries(player.Leader);

                level.Remove(player);
                level.UnloadLevel();
                level.Session.Dreaming = false;
                // Changing Session.Level before GetSpawnPoint and LoadLevel sends both to room
                // b-00 once the frame ends.
                level.Session.Level = "b-00";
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
