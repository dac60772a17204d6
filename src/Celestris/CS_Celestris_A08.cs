/*
 * Plays a short phone call: a ring loop for 1.6 seconds, the pickup sound and one dialogue, with
 * the player locked and the game state paused until OnEnd.
 */
using System.Collections;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_A08 : CutsceneEntity
	{
		private Player player;
		private FMOD.Studio.EventInstance sound_phone;

		public CS_Celestris_A08(Player player) : base(true, false)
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
			yield return 1.6f;
			sound_phone.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			Audio.Play("event:/game/02_old_site/sequence_phone_pickup");
			yield return 1.2f;
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A08");
			yield return 0.4f;
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			GameController.SetGameState(GameStateEnum.Normal);
			// Stops the ring if the scene is skipped while it is still playing; the null check
			// covers a skip before the coroutine has started it.
			if (sound_phone != null)
				sound_phone.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
			Methods.PlayerLock(player, false);
		}

	}
}
