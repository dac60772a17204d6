/*
 * Closes a stage: EyeTurrets are deactivated and BossShots removed, the player's sprite is reset,
 * and once the player is grounded they face right and the moon strawberry is moved onto them. A
 * BadelineDummyCustom appears beside the player, an achievement popup is added between dialogue
 * lines, and a fade-out wipe ends the scene. OnEnd makes the player lead the moon berry if nothing
 * does yet, then queues the move to room b-00d with the WakeUp intro, carrying strawberries across
 * the reload.
 */
using Celeste.Mod.Helpers;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class CS_Celestris_D99_Finish : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_D99_Finish(Player player) : base(true, false)
        {
            this.player = player; //Pretty convinent to keep this value stored, as most cutscenes will involve the player.
        }


        Player player;

        public override void OnBegin(Level level)
        {
            Methods.PlayerLock(player, true);

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            CelestrisGridEntity entity_grid = CelestrisGridEntity.Instance;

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




            // An active player gets the sprite reset queued for its next update, while an inactive
            // one, whose update would not apply it, is reset at once.
            if (player.Active)
            {
                player.ResetSpriteNextFrame(PlayerSpriteMode.Madeline);
            } 
            else
            {
                player.ResetSprite(PlayerSpriteMode.Madeline);
            }
            // Waits one frame at a time until the player stands on the ground before the dialogue
            // starts.
            while (!(player).OnGround()) { yield return null; }

            player.Facing = Facings.Right;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99_FINISHA");

            /// Orient strawberry
            yield return 0.4f;

            // Only a strawberry whose Moon flag is set is picked; if none exists, Find returns
            // null and the berry step is skipped.
            Strawberry strawberry = level.Entities.FindAll<Strawberry>().Find(t => { return t.Moon; });
            if (player != null && strawberry != null)
            {
                strawberry.Center = player.Center;
            }

            yield return 1.6f;

            /// Add dummy
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99_FINISHB");
            Audio.Play("event:/char/badeline/maddy_split");
            // The dummy appears 32 pixels right of and 24 above the player's center and floats to
            // that same point.
            Vector2 vector = player.Center + new Vector2(32f,-24f);
            BadelineDummy buddy;
            level.Add(buddy = new BadelineDummyCustom(player, vector, "", 16f, false, true, ""));
            yield return buddy.FloatTo(vector, -1);

            ///Dialogue
            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99_FINISHC");

            ///give achievement
            level.Add(new ChallengePopupUI(Color.RoyalBlue,
                "CC_EVIDENCE02_CELESTRIS_ACH_D99",
                "challengeTrophyBased", 0));

            ///Raise some hell
            yield return 1.8f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99_FINISHD");

            level.Add(new FadeWipe(level, false, delegate
            {
                EndCutscene(level);
            }));
        }

        public override void OnEnd(Level level)
        {
            // A scene skipped before the berry was moved still hands it to the player.
            Strawberry strawberry = level.Entities.FindAll<Strawberry>().Find(t => { return t.Moon; });
            if (strawberry != null && !strawberry.Follower.HasLeader)
            {
                // Making the player the berry's leader here lets StoreStrawberries below carry it
                // into the next room.
                player.Leader.GainFollower(strawberry.Follower);
            }
            /// Bye bye.
            level.OnEndOfFrame += delegate
            {
                Leader.StoreStrawberries(player.Leader);

                level.Remove(player);
                level.UnloadLevel();
                level.Session.Dreaming = false;
                // Session.Level is changed before GetSpawnPoint and LoadLevel so both work on room
                // b-00d.
                level.Session.Level = "b-00d";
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
