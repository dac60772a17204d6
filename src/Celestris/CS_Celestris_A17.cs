/*
 * After a 0.6 second pause, shows one dialogue with the player locked and the game state paused.
 * OnEnd undoes both, whether the scene finishes or is skipped.
 */
using System.Collections;

using Microsoft.Xna.Framework;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_A17 : CutsceneEntity
	{
		private Player player;

		public CS_Celestris_A17(Player player) : base(true, false)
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
			yield return 0.6f;
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A17");
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			GameController.SetGameState(GameStateEnum.Normal);
			Methods.PlayerLock(player, false);
		}

	}
}
