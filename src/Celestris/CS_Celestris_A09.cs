/*
 * Shows one dialogue with the player locked and the game state paused, after making sure each
 * generator has a falling figure.
 */
using System.Collections;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	class CS_Celestris_A09 : CutsceneEntity
	{
		private Player player;

		public CS_Celestris_A09(Player player) : base(true, false)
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
			foreach (CelestrisFigureGenerator entity in level.Entities.FindAll<CelestrisFigureGenerator>())
			{
				// Only generators with no current figure get a new one, so a figure already in
				// play is left alone.
				if (entity.GetCurrentFigure == null)
				{
					entity.CreateFigure(0, 0);
				}
			}

			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_A09");
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			GameController.SetGameState(GameStateEnum.Normal);
			Methods.PlayerLock(player, false);
		}

	}
}
