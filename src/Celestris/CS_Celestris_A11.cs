/*
 * Uses the same phone-call flow as the A08 scene, with a 2 second ring and a 1.2 second pause
 * after the dialogue. The player stays locked and the game state paused until OnEnd.
 */
using System.Collections;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_A11 : CutsceneEntity
	{
		private Player player;
		private FMOD.Studio.EventInstance sound_phone;

		public CS_Celestris_A11(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			Methods.PlayerLock(player, true);
			GameController.SetGameState(GameStateEnum.Paused);
			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			sound_phone = Audio.Play("event:/game/02_old_site/sequence_phone_ring_loop");
			yield return 2.0f;
			sound_phone.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			Audio.Play("event:/game/02_old_site/sequence_phone_pickup");
			yield return 1.2f;
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A11");
			yield return 1.2f;
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			GameController.SetGameState(GameStateEnum.Normal);
			// Null until the coroutine's first step runs; a skip during the ring would leave the
			// loop playing, so it is stopped here.
			if (sound_phone != null)
				sound_phone.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			Methods.PlayerLock(player, false);
		}

	}
}
