using System.Collections;

using Monocle;

namespace Celeste.Mod.BelveRel.Celestris
{
	/// <summary>
	/// Second tutorial scene, once three figures have landed: a line of dialogue, then the fourth
	/// figure, which the Intro1 generator leaves to this scene.
	/// </summary>
	class CS_Celestris_Intro1_Part2 : CutsceneEntity
	{
		private Player player;
		private CelestrisFigureGenerator generator;
		private bool is_figure_created;

		public CS_Celestris_Intro1_Part2(Player player) : base(true, false)
		{
			this.player = player;
		}

		public override void OnBegin(Level level)
		{
			Methods.PlayerLock(player, true);
			generator = level.Entities.FindFirst<CelestrisFigureGenerator>();

			Add(new Coroutine(Cutscene(level)));
		}

		private IEnumerator Cutscene(Level level)
		{
			GameController.SetGameState(GameStateEnum.Paused);
			yield return Textbox.Say("CC_EVIDENCE02_CELESTRIS_DIALOGUE_INTRO_PART2A");
			generator?.CreateFigure(0, 0);
			is_figure_created = true;
			EndCutscene(level);
		}

		public override void OnEnd(Level level)
		{
			if (!is_figure_created)
				generator?.CreateFigure(0, 0);
			GameController.SetGameState(GameStateEnum.Normal);
			Methods.PlayerLock(player, false);
		}
	}
}
