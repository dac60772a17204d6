/*
 * Interrupts a stage with a phone-call cutscene: the game is paused and the player locked, figure
 * generators and figures stop updating, and Lightning and BossShot entities are removed. New music
 * starts, and a ringing loop plays between dialogue lines until a pickup sound. OnEnd activates
 * every EyeTurret, stops the ring if it is still held and unlocks the player, so the turrets start
 * only once the call is over or skipped.
 */
using Celeste.Mod.Helpers;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    internal class CS_Celestris_D99 : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_D99(Player player) : base(true, false)
        {
            this.player = player; //Pretty convinent to keep this value stored, as most cutscenes will involve the player.
        }


        Player player;
        FMOD.Studio.EventInstance sound_phone;

        public override void OnBegin(Level level)
        {
            GameController.SetGameState(GameStateEnum.Paused);

            Methods.PlayerLock(player, true);
            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            //code you want to run in the cutscene goes below.

            foreach (CelestrisFigureGenerator celestrisFigureGenerator in level.Entities.FindAll<CelestrisFigureGenerator>()) {
                // Setting Active to false stops these entities from updating while leaving them in
                // the scene, unlike the lightning and shots, which are removed outright.
                celestrisFigureGenerator.Active = false;
            }

            foreach (TetrisFigure tetrisFigure in level.Entities.FindAll<TetrisFigure>())
            {
                tetrisFigure.Active = false;
            }

            foreach (Lightning lightning in level.Entities.FindAll<Lightning>())
            {
                lightning.RemoveSelf();
            }

            foreach (BossShot shot in level.Entities.FindAll<BossShot>())
            {
                shot.RemoveSelf();
            }

            Audio.SetMusic("event:/celestris/music/StarjumpOriginalRowan");
            yield return 1.3f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99A");

            // The ring is kept in a field because it loops: OnEnd must be able to stop it if the
            // scene is skipped during the 1.6 second wait.
            sound_phone = Audio.Play("event:/game/02_old_site/sequence_phone_ring_loop");
            /// << SFX - Phone ringing
            yield return 1.6f;

            sound_phone.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            Audio.Play("event:/game/02_old_site/sequence_phone_pickup");
            /// << SFX - Phone pickup



            /// DIalogue now!
            yield return 1.2f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99B");

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D99C");

            yield return 0.4f;

            EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            List<EyeTurret> turretList = level.Entities.FindAll<EyeTurret>();
            for (int i = 0; i < turretList.Count; i++) { turretList[i].Activate(true); }

            // The field stays null when the scene is skipped before the ring starts, hence the
            // check.
            if (sound_phone != null) sound_phone.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);

            Methods.PlayerLock(player, false);
            //what happens after the cutscene ends.
        }
    }
}
