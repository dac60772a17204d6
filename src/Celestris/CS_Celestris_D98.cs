using Celeste.Mod.Helpers;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BelveRel.Celestris
{
    /// <summary>
    /// Cutscene shown when the room opens: a companion floats in, speaks and vanishes, and then a
    /// chaser boss is spawned at the player.
    /// </summary>
    internal class CS_Celestris_D98 : CutsceneEntity //This name must be unique in the whole code. 
    {
        public CS_Celestris_D98(Player player) : base(true, false)
        {
            this.player = player; //Pretty convinent to keep this value stored, as most cutscenes will involve the player.
        }


        Player player;
        BadelineDummy dummy;

        public override void OnBegin(Level level)
        {
            // The player is locked before the game state changes, so no input gets through during
            // the pause.
            Methods.PlayerLock(player, true);
            GameController.SetGameState(GameStateEnum.Paused);
            GameController.CancelOneFrame();

            Add(new Coroutine(Cutscene(level)));
        }

        private IEnumerator Cutscene(Level level)
        {
            //code you want to run in the cutscene goes below.

            yield return 0.2f;

            level.Add(dummy = new BadelineDummy(player.Center));

            // The float target is taken from the player's centre at this moment, 24 px right and
            // 10 px up.
            yield return dummy.FloatTo(player.Center + new Vector2(24.0f, -10f), -1);

            yield return 0.7f;

            yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_D98");

            yield return 0.5f;

            dummy.Vanish();

            yield return 0.3f;


            EndCutscene(level);
        }

        public override void OnEnd(Level level)
        {
            GameController.SetGameState(GameStateEnum.Normal);

            // Only spawned once the coroutine reaches the float-in, so a skip before that point
            // leaves it null.
            if (dummy != null)
            {
                level.Remove(dummy);
            }

            // The boss is spawned in OnEnd so it appears whether the scene played out or was
            // skipped.
            level.Add(new BadelineChaserBoss(player.Position + new Vector2(24.0f, 0.0f), 0.5f));

            Methods.PlayerLock(player, false);
        }
    }
}
